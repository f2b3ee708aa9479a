/*
 * Pie-shaped collection goal. CreatePieces spawns 4, 6 or 8 wedge pieces parented here, each
 * rotated to its slice. AddPiece flies a collected piece into the goal through the property bag
 * and raises OnCompleted when the count reaches the total. Size decides both counts, Color is
 * fixed on its first read, and PropertyBag must be assigned before AddPiece runs. Show and Hide
 * are scale-bounce coroutines.
 */
using System;
using System.Collections;
using UnityEngine;

public class CollectionGoalController : MonoBehaviour
{
    public const string kPropertyBagItemName = "CollectionGoal";
    
    public GameObject CollectionPiecePrefab;
    
    [HideInInspector]
    public AdventurePropertyBagController PropertyBag;
    
    private int pieceCount;
    
    private SizeEnum size;
    private ColorEnum color = ColorEnum.RandomColor;
    
    
    [HideInInspector]
    public event Action OnCompleted;
    
    
    public SizeEnum Size
    {
        get { return size; }
        set
        {
            if (value == size)
                return;
            
            size = value;
        }
    }
    
    /// <summary>
    /// A RandomColor value is replaced on first read by one of the six real colours; Range with
    /// integers excludes the upper bound 6. Every later read, including each piece in CreatePieces,
    /// then gets that same colour.
    /// </summary>
    public ColorEnum Color
    {
        get
        {
            if (color == ColorEnum.RandomColor)
                color = (ColorEnum)UnityEngine.Random.Range(0, 6);
            return color;
        }
        set
        {
            color = value;
        }
    }
    
    
    /// <summary>
    /// Maps the size to 4, 6 or 8 pieces, the same counts that CreatePieces uses.
    /// </summary>
    private int TotalPieceCount
    {
        get
        {
            if (size == SizeEnum.QuarterSize)
                return 4;
            if (size == SizeEnum.OneSixthSize)
                return 6;
            if (size == SizeEnum.OneEighthSzie)
                return 8;
            return 0;
        }
    }
    
    public bool IsDone
    {
        get { return (pieceCount == TotalPieceCount); }
    }
    
    
    /// <summary>
    /// The count goes up before the angle is computed, so the nth collected piece takes the nth
    /// slot at -360/total*n degrees, whichever piece it is. For example, the second of 6 goes to
    /// -120 degrees, the rotation CreatePieces gave to index 1.
    /// </summary>
    public IEnumerator AddPiece(CollectionGoalPieceController pieceController)
    {
        pieceCount++;
        
        pieceController.Collected();
        
        float sliceAngle = 360f / TotalPieceCount;
        float angle = -sliceAngle * pieceCount;
        Vector3 eulerAngles = new Vector3(0, 0, angle);
        yield return StartCoroutine(PropertyBag.SendToItem(kPropertyBagItemName,
            pieceController.gameObject,
            new Vector3(1, 1, 1),
            eulerAngles));
        
        // After the fly-in the piece is reparented and snapped to local zero at the goal's centre.
        pieceController.transform.parent = transform;
        pieceController.transform.localPosition = Vector3.zero;
        
        // This follows the yield, so OnCompleted fires only after the last piece's animation ends.
        if (IsDone && OnCompleted != null)
            OnCompleted();
    }
    
    /// <summary>
    /// Pieces start 50 units in front of the goal (negative z) at scale 1, and piece i is rotated
    /// by -(i+1)*360/count degrees. For example, with 4 pieces the angles are -90, -180, -270 and
    /// -360.
    /// </summary>
    public Transform[] CreatePieces()
    {
        int count = 0;
        switch (size)
        {
        case SizeEnum.OneEighthSzie:
            count = 8;
            break;
        case SizeEnum.OneSixthSize:
            count = 6;
            break;
        case SizeEnum.QuarterSize:
            count = 4;
            break;
        }
        
        Transform[] pieces = new Transform[count];
        
        for (int i = 0; i < count; i++)
        {
            float sliceAngle = 360f / count;
            float angle = -sliceAngle * (i + 1);
            Vector3 eulerAngles = new Vector3(0, 0, angle);
            
            GameObject pieceObject = Instantiate(CollectionPiecePrefab) as GameObject;
            pieceObject.transform.parent = transform;
            pieceObject.transform.localPosition = new Vector3(0, 0, -50);
            pieceObject.transform.localScale = new Vector3(1, 1, 1);
            pieceObject.transform.localEulerAngles = eulerAngles;
            
            CollectionGoalPieceController controller = pieceObject.GetComponent<CollectionGoalPieceController>();
            // Color is read through the property, so the first call fixes one random colour for
            // all pieces.
            controller.CollectionGoal = this;
            controller.Color = Color;
            controller.Size = size;
            
            pieces[i] = pieceObject.transform;
        }
        
        return pieces;
    }
    
    /// <summary>
    /// Scales to 1.2 in 0.25 s, then to 0.9 and back to 1 in 0.15 s each, a bounce of 0.55 s in
    /// total.
    /// </summary>
    public IEnumerator Show()
    {
        yield return StartCoroutine(Vector3Easing.ScaleTo(transform,
            new Vector3(1.2f, 1.2f, 1.2f),
            0.25f,
            Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Vector3Easing.ScaleTo(transform,
            new Vector3(0.9f, 0.9f, 0.9f),
            0.15f,
            Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        yield return StartCoroutine(Vector3Easing.ScaleTo(transform,
            new Vector3(1, 1, 1),
            0.15f,
            Vector3Easing.EaseTypeEnum.EaseInOutQuad));
    }
    
    /// <summary>
    /// Swells to 1.2, then shrinks to zero, taking 0.4 s in total.
    /// </summary>
    public IEnumerator Hide()
    {
        yield return StartCoroutine(Vector3Easing.ScaleTo(transform,
            new Vector3(1.2f, 1.2f, 1.2f),
            0.15f,
            Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Vector3Easing.ScaleTo(transform,
            new Vector3(0, 0, 0),
            0.25f,
            Vector3Easing.EaseTypeEnum.EaseInQuad));
    }
    
    
    public enum SizeEnum
    {
        QuarterSize = 0,
        OneSixthSize,
        OneEighthSzie
    };
    
    public enum ColorEnum
    {
        BlueColor = 0,
        DiamondColor,
        GreenColor,
        PurpleColor,
        RedColor,
        YellowColor,
        RandomColor
    };
}
