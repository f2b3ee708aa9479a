/*
 * Builds a maze's walls out of crack segment prefabs parented to this object. AddBoundary passes
 * each wall to placeSegment. That lays one rotated segment for a short wall, or a row of evenly
 * spaced segments for a longer one. initialize and Build defer to MazeController, and initialize
 * skips repeat calls.
 */
using UnityEngine;

public class DesertCrackMazeController : MazeController
{
    /// <summary>
    /// Longest wall covered by a single segment, and the spacing target for longer walls.
    /// </summary>
    private const float kCrackWidth = 422;
    
    public GameObject SegmentPrefab;
    public GameObject JointPrefab;
    
    protected override void initialize () {
        if (isInitialized) {
            return;
        }
        base.initialize ();
    }

    private void placeSegment(Vector3 fromPosition, Vector3 toPosition) {
        Vector3 toAngleVector = (toPosition - fromPosition);
        toAngleVector.z = 0;
        // Wall angle in degrees about Z, shared by every segment placed for this wall.
        float angle = Mathf.Atan2(toAngleVector.y, toAngleVector.x) * Mathf.Rad2Deg;
        if (toAngleVector.magnitude <= kCrackWidth) {
            GameObject instance = Instantiate(SegmentPrefab) as GameObject;
            instance.transform.parent = transform;
            // A short wall gets a single segment centred on its midpoint.
            instance.transform.localPosition = (fromPosition + toPosition) * 0.5f;
            instance.transform.eulerAngles = new Vector3(0f, 0f, angle);
        } else {
            // Both ends are pulled in by half a width, so the first and last segment centres sit
            // inside the wall ends.
            fromPosition += toAngleVector.normalized * kCrackWidth * 0.5f;
            toPosition -= toAngleVector.normalized * kCrackWidth * 0.5f;
            toAngleVector = (toPosition - fromPosition);
            toAngleVector.z = 0;
            float length = toAngleVector.magnitude;
            // The count is the rounded-up length divided by the width, plus 1. A 1300 wall shrinks
            // to 878, which gives 3 plus 1, so 4 segments about 293 apart.
            int joints = (int)(length / kCrackWidth);
            if (joints * kCrackWidth < length) {
                joints++;
            }
            joints++;
            for (int i = 0; i < joints; i++) {
                // joints is at least 2 here, so joints - 1 is never zero.
                float percent = i / (joints - 1f);
                Vector3 position = Vector3.Lerp(fromPosition, toPosition, percent);
                GameObject instance = Instantiate(SegmentPrefab) as GameObject;
                instance.transform.parent = transform;
                instance.transform.localPosition = position;
                instance.transform.eulerAngles = new Vector3(0f, 0f, angle);
            }
        }
    }
    
    public override void AddBoundary(Vector3 fromPosition, Vector3 toPosition) {
        placeSegment(fromPosition, toPosition);
    }

    public override void Build (Vector2 size, MazeGenerator.Maze maze) {
        base.Build (size, maze);
    }
}
