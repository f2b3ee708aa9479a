/*
 * Orients one mine cart track piece from its entry and exit sides and hands out the cart's path
 * across it. Setting EntrySide or ExitSide re-runs rotateOrientation. Once both sides are set, it
 * rotates the piece, picks the straight or curved sprites through IsCurve, and records whether the
 * curve's stored path runs against the direction of travel. Path then takes the matching
 * PathController's points, converts them into the parent's local space and reverses them when
 * needed, so it relies on both sides having been set first.
 */
using UnityEngine;

public class MineCartTrackController : MonoBehaviour
{
    public PathController StraightPathController;
    public PathController CurvePathController;

    public tk2dSprite OpaqueSprite;
    public tk2dSprite AlphaSprite;

    private TileSideEnum entrySide;
    public TileSideEnum EntrySide
    {
        get
        {
            return entrySide;
        }
        set
        {
            entrySide = value;
            rotateOrientation();
        }
    }

    private TileSideEnum exitSide;
    public TileSideEnum ExitSide
    {
        get
        {
            return exitSide;
        }
        set
        {
            exitSide = value;
            rotateOrientation();
        }
    }

    /// <summary>
    /// A plain flag that nothing in this class reads.
    /// </summary>
    private bool isCompleted;
    public bool IsCompleted
    {
        get
        {
            return isCompleted;
        }
        set
        {
            isCompleted = value;
        }
    }

    private bool isCurve;
    public bool IsCurve
    {
        get
        {
            return isCurve;
        }

        // Setting IsCurve swaps both the opaque and the alpha sprite between the straight image
        // and the right-turn image.
        private set
        {
            isCurve = value;
            OpaqueSprite.SetSprite(!isCurve ? "track-straight" : "track-turn-right");
            AlphaSprite.SetSprite(!isCurve ? "track-straight-alpha" : "track-turn-right-alpha");
        }
    }


    /// <summary>
    /// True when the curve's stored points run from exit to entry at the current rotation; Path
    /// flips its direction when this is set.
    /// </summary>
    private bool isPathReversed = false;

    void Awake()
    {

    }

    private void rotateOrientation()
    {
        // This runs on every side change, so it does nothing until both sides are known.
        if (EntrySide == TileSideEnum.None || ExitSide == TileSideEnum.None)
        {
            return;
        }

        // Opposite sides make a straight piece, rotated by exit side: West 0, East 180, North -90
        // and South 90 degrees.
        if (entrySide == TileSideEnumExtensions.OppositeSide(exitSide))
        {
            switch (exitSide)
            {
                case TileSideEnum.WestSide:
                    transform.localEulerAngles = Vector3.zero;
                    break;
                case TileSideEnum.EastSide:
                    transform.localEulerAngles = new Vector3(0, 0, 180);
                    break;
                case TileSideEnum.NorthSide:
                    transform.localEulerAngles = new Vector3(0, 0, -90);
                    break;
                case TileSideEnum.SouthSide:
                    transform.localEulerAngles = new Vector3(0, 0, 90);
                    break;
            }
            isPathReversed = false;
            IsCurve = false;
        }
        else
        {
            // The eight corner combinations share four rotations in pairs. The two cases in a pair
            // are the same corner travelled both ways, told apart by isPathReversed. Equal entry
            // and exit sides match no branch, so they keep the previous rotation and flag while
            // IsCurve still becomes true.
            if (entrySide == TileSideEnum.EastSide && exitSide == TileSideEnum.NorthSide)
            {
                transform.localEulerAngles = Vector3.zero;
                isPathReversed = false;
            }
            else if (entrySide == TileSideEnum.NorthSide && exitSide == TileSideEnum.EastSide)
            {
                transform.localEulerAngles = Vector3.zero;
                isPathReversed = true;
            }
            else if (entrySide == TileSideEnum.NorthSide && exitSide == TileSideEnum.WestSide)
            {
                transform.localEulerAngles = new Vector3(0, 0, 90);
                isPathReversed = false;
            }
            else if (entrySide == TileSideEnum.WestSide && exitSide == TileSideEnum.NorthSide)
            {
                transform.localEulerAngles = new Vector3(0, 0, 90);
                isPathReversed = true;
            }
            else if (entrySide == TileSideEnum.SouthSide && exitSide == TileSideEnum.EastSide)
            {
                transform.localEulerAngles = new Vector3(0, 0, -90);
                isPathReversed = false;
            }
            else if (entrySide == TileSideEnum.EastSide && exitSide == TileSideEnum.SouthSide)
            {
                transform.localEulerAngles = new Vector3(0, 0, -90);
                isPathReversed = true;
            }
            else if (entrySide == TileSideEnum.SouthSide && exitSide == TileSideEnum.WestSide)
            {
                transform.localEulerAngles = new Vector3(0, 0, 180f);
                isPathReversed = true;
            }
            else if (entrySide == TileSideEnum.WestSide && exitSide == TileSideEnum.SouthSide)
            {
                transform.localEulerAngles = new Vector3(0, 0, 180f);
                isPathReversed = false;
            }

            IsCurve = true;
        }

    }

    public Vector3[] Path(bool isForward, float z)
    {
        Vector3[] path;
        if (EntrySide.Equals(ExitSide.OppositeSide()))
        {
            path = StraightPathController.Points(z);
            for (int index = 0; index < path.Length; index++)
            {
                // InverseTransformPoint treats each point as a world position and converts it into
                // the parent's local space.
                path[index] = transform.parent.InverseTransformPoint(path[index]);
            }
        }
        else
        {
            path = CurvePathController.Path(z);
            for (int index = 0; index < path.Length; index++)
            {
                path[index] = transform.parent.InverseTransformPoint(path[index]);
            }
        }

        // The path is reversed when exactly one of !isForward and isPathReversed holds, that is,
        // forward on a reversed curve or backward on an unreversed piece. Backward on a reversed
        // curve keeps the stored order.
        var isReversing = !isForward;
        if (isPathReversed)
        {
            isReversing = !isReversing;
        }

        if (isReversing)
        {
            path = PathController.Reverse(path);
        }

        return path;
    }
}
