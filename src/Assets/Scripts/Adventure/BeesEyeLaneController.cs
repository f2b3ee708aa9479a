/*
 * Runs a scrolling lane of traffic. The Flow coroutine slides the lane's own transform along x
 * every frame. Each time the lane has moved the next spacing distance, it places a traffic child
 * at a fixed world start point. Because children ride with the lane, they drift from that point
 * toward the end point. Children that leave a margin box around both points are pooled for reuse
 * or destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeesEyeLaneController : MonoBehaviour {

    // Prefab
    [HideInInspector]
    public GameObject TrafficPrefab;

    //
    // Variables
    //

    private bool hasStarted;

    // Path
    public bool DirectionIsLeftToRight = true;
    /// <summary>
    /// Lane movement in local units per second; with the default 1024 spacing, 200 spawns one
    /// object every 5.12 seconds.
    /// </summary>
    public float Speed = 200f;
    [HideInInspector]
    public float[] SpacingPattern = new float[] { 1024f };
    /// <summary>
    /// World-space spawn and despawn points, fixed on the first Flow call.
    /// </summary>
    private Vector3 startPosition = Vector3.zero;
    private Vector3 endPosition = Vector3.zero;
    /// <summary>
    /// Position in SpacingPattern, kept across Flow calls so the pattern continues where it left
    /// off.
    /// </summary>
    private int spacingIndex;

    // Pooling
    private List<GameObject> cache = new List<GameObject>();
    private Transform transformRef;
    /// <summary>
    /// World x/y box outside which recycleAsNeeded removes children.
    /// </summary>
    private Vector2 boundsLower = Vector2.zero, boundsUpper = Vector2.zero;

    //
    // Flow
    //

    public IEnumerator Flow(AdventureBeesEyeTileController tileController) {
        transformRef = transform;

        // Endpoints are computed only once because the lane transform itself moves; recomputing on
        // a later call would place them relative to the shifted lane.
        if (!hasStarted) {

            hasStarted = true;
            startPosition = new Vector3(200f, 0f, 0f);
            startPosition = transformRef.TransformPoint(startPosition);
            // Both points share z -1200, so every spawned object sits at that world depth.
            startPosition.z = -1200f;
            endPosition = new Vector3(-5320f, 0f, 0f);
            endPosition = transformRef.TransformPoint(endPosition);
            endPosition.z = -1200f;

            // Default geometry runs from x 200 to -5320; swapping reverses it to match the
            // positive direction used below.
            if (DirectionIsLeftToRight) {
                var temp = startPosition;
                startPosition = endPosition;
                endPosition = temp;
            }
        }

        // A 500 margin on each side means objects are removed only after passing well beyond the
        // endpoints.
        boundsLower = new Vector2(
            endPosition.x < startPosition.x ? endPosition.x : startPosition.x,
            endPosition.y < startPosition.y ? endPosition.y : startPosition.y)
            + new Vector2(-500f, -500f);

        boundsUpper = new Vector2(
            endPosition.x > startPosition.x ? endPosition.x : startPosition.x,
            endPosition.y > startPosition.y ? endPosition.y : startPosition.y)
            + new Vector2(500f, 500f);

        var direction = DirectionIsLeftToRight ? 1 : -1;
        var distanceSinceLast = 0f;

        // Prepopulate
        var prepopulateDistance = 0f;
        // Steps the lane by whole spacings and spawns each time, spreading objects along the path
        // as if the lane had already run; with spacing 1024 this spawns five objects (1024 up to
        // 5120).
        while (prepopulateDistance < 5120f) {
            var distance = SpacingPattern[spacingIndex];
            spacingIndex = (spacingIndex + 1) % SpacingPattern.Length;
            prepopulateDistance += distance;
            var laneLocalPosition = transformRef.localPosition;
            laneLocalPosition.x += direction * distance;
            transformRef.localPosition = laneLocalPosition;
            add(tileController);
        }
        
        while (true) {
            // Spawning is checked at most once per frame, and any distance past the spacing is
            // dropped when the counter resets.
            var distance = Time.deltaTime * Speed;
            distanceSinceLast += distance;
            var laneLocalPosition = transformRef.localPosition;
            laneLocalPosition.x += direction * distance;
            transformRef.localPosition = laneLocalPosition;
            // Keeps the index valid if SpacingPattern was replaced by a shorter array between
            // frames.
            if (spacingIndex >= SpacingPattern.Length) {
                spacingIndex = 0;
            }
            if (distanceSinceLast >= SpacingPattern[spacingIndex]) {
                spacingIndex = (spacingIndex + 1) % SpacingPattern.Length;
                distanceSinceLast = 0f;
                add(tileController);
            }
            recycleAsNeeded();
            yield return null;
        }
    }

    //
    // Add/Recycle
    //

    private void recycleAsNeeded() {
        // Walks backwards so destroying a child doesn't shift indices still to visit; inactive
        // pooled children are skipped.
        for (var i = transformRef.childCount - 1; i >= 0; i--) {
            var child = transformRef.GetChild(i);
            if (child.gameObject.activeInHierarchy) {
                var childPosition = transformRef.TransformPoint(child.localPosition);
                if (childPosition.x < boundsLower.x || childPosition.x > boundsUpper.x || childPosition.y < boundsLower.y || childPosition.y > boundsUpper.y) {
                    var removed = false;
                    if (TrafficPrefab != null) {
                        // Only children named like the current prefab are pooled; anything else
                        // leaving the box is destroyed.
                        if (child.gameObject.name == TrafficPrefab.name) {
                            cache.Add(child.gameObject);
                            child.gameObject.SetActive(false);
                            removed = true;
                        }
                    }
                    if (!removed) {
                        Destroy(child.gameObject);
                    }
                }
            }
        }
    }

    private void add(AdventureBeesEyeTileController tileController) {

        if (TrafficPrefab == null) {
            return;
        }

        if (cache.Count > 0) {
            // If the prefab was changed, pooled objects of the old kind are destroyed rather than
            // reused.
            if (cache[0].name != TrafficPrefab.name) {
                for (var i = cache.Count - 1; i >= 0; i--) {
                    Destroy(cache[i]);
                }
                cache.Clear();
            }
        }

        GameObject trafficObject = null;
        if (cache.Count > 0) {
            trafficObject = cache[0];
            cache.RemoveAt(0);
        } else {
            trafficObject = Instantiate(TrafficPrefab) as GameObject;
            // Naming after the prefab drops Unity's clone suffix, so the name checks here and in
            // recycleAsNeeded match.
            trafficObject.name = TrafficPrefab.name;
            trafficObject.GetComponent<BeesEyeTrafficController>().TileController = tileController;
            // Pooled objects stay parented to the lane, so only new ones need parenting and the
            // tile controller set.
            trafficObject.transform.parent = transformRef;
        }
        trafficObject.SetActive(true);
        // World position is set after parenting, so the lane's current offset doesn't matter.
        trafficObject.transform.position = startPosition;
        // Rotated 90 degrees about z, or 270 for left-to-right lanes.
        trafficObject.transform.localEulerAngles = new Vector3(0f, 0f, 90 + (DirectionIsLeftToRight ? 180 : 0));
    }

}
