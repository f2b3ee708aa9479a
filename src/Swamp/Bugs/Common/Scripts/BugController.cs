/*
 * Moves a bug's transform and keeps it turned toward its motion. Auto-facing is a per-frame
 * coroutine gated by isAutoFacing: the IsAutoFacing setter starts it, clearing the flag ends its
 * loop, and OnEnable starts it again if the flag was set. MoveTo and MovePath are coroutines the
 * caller runs with StartCoroutine. MovePath samples interpolatePath each frame until it finishes,
 * the component is disabled or MovePathCancel is called.
 */
using UnityEngine;
using System.Collections;

public class BugController : MonoBehaviour {
    
    public bool EnableAutoFacing;

    // Protected

    protected bool isAutoFacing;
    protected bool isMoving;
    protected float lastSpeed;

    protected Vector3 lastPosition = Vector3.zero;
    protected Vector3 lastEulerAngles = Vector3.zero;
    /// <summary>
    /// Degrees added to the direction of travel to get the z rotation, both in Face and in
    /// auto-facing.
    /// </summary>
    protected float facingAngle = -90;

    protected Vector2 wanderBoxOrigin;
    protected Vector2 wanderBoxSize;

    protected float wanderSpeed = 0;

    /// <summary>
    /// This is compared with the squared distance moved in one frame, so the default 0.5 means
    /// about 0.71 units per frame.
    /// </summary>
    protected float autoFaceSpeedThreshold = 0.5f;

    protected Transform transformREF;
    protected float autoFaceRate = 0;

    protected bool isActive;
    protected int state;
    
    protected Vector3 homePosition = Vector3.zero;
    protected Vector3 homeRotation = Vector3.zero;
    
    public int State {
        get {
            return state;
        }
        
        set {
            state = value;
        }
    }
    
    public Vector3 HomePosition {
        get {
            return homePosition;
        }
        
        set {
            homePosition = value;
        }
    }
    
    public Vector3 HomeRotation {
        get {
            return homeRotation;
        }
        
        set {
            homeRotation = value;
        }
    }

    protected void OnEnable() {

        isActive = true;

        // The flag can still be true from a loop that is no longer running, and the setter ignores
        // a true-to-true change. Clearing it first lets AutoFace start a fresh coroutine.
        if (isAutoFacing) {

            isAutoFacing = false;
            AutoFace();
        }
    }

    protected void OnDisable() {

        isActive = false;
    }



    protected void Awake() {
        
        transformREF = transform;
        // Going through the property starts the auto-face coroutine at once when EnableAutoFacing
        // is set.
        IsAutoFacing = EnableAutoFacing;

        lastPosition = transformREF.position;
        lastEulerAngles = transformREF.localEulerAngles;
    }

    public float FacingAngle {

        get {
            return transform.eulerAngles.z + facingAngle;
        }
    }


    public void Face(float angle) {
        
        transformREF.eulerAngles = new Vector3(0, 0, angle + facingAngle);
    }

    protected virtual IEnumerator performAutoFace() {
        
        // Returns at once if a loop already holds the flag.
        if (isAutoFacing) {
            yield break;
        }

        isAutoFacing = true;
        lastPosition = transformREF.position;
        lastEulerAngles = transformREF.eulerAngles;
        
        while (isAutoFacing) {
            
            // While time is paused nothing is updated, lastPosition included, so after unpausing
            // the movement is measured from the last unpaused frame.
            if (Time.timeScale > 0) {
                
                Vector3 position = transformREF.position;
                Vector3 movement = position - lastPosition;
                
                lastSpeed = movement.sqrMagnitude;
                
                isMoving = lastSpeed > autoFaceSpeedThreshold;
                if (isMoving) {
                    
                    // A rate of 0 sets the angle directly. Otherwise, with a rate of 180 and a
                    // 0.02 s frame, the bug turns at most 3.6 degrees toward the target, and
                    // DeltaAngle makes it take the shorter way round.
                    if (autoFaceRate == 0) {
                        
                        lastEulerAngles.z = Mathf.Atan2(movement.y, movement.x) * Mathf.Rad2Deg + facingAngle;
                        transformREF.eulerAngles = lastEulerAngles;
                        
                    } else {
                        
                        float desiredAngle = Mathf.Atan2(movement.y, movement.x) * Mathf.Rad2Deg + facingAngle;
                        float delta = Mathf.DeltaAngle(lastEulerAngles.z, desiredAngle);
                        float maxChange = Time.deltaTime * autoFaceRate;
                        delta = Mathf.Clamp(delta, -maxChange, maxChange);
                        
                        lastEulerAngles.z += delta;
                        transformREF.eulerAngles = lastEulerAngles;
                    }
                }
                
                lastPosition = position;
            }
            
            yield return null;
        }
    }

    public float AutoFaceSpeedThreshold {
        
        get {
            return autoFaceSpeedThreshold;
        }
        
        set {
            autoFaceSpeedThreshold = value;
        }
    }

    public float AutoFaceRate {
        
        get {
            return autoFaceRate;
        }
        
        set {
            autoFaceRate = value;
        }
    }


    public bool IsAutoFacing {

        get {
            return isAutoFacing;
        }

        set {
            
            if (isAutoFacing == value) {
                return;
            }

            if (value) {
                StartCoroutine(performAutoFace());
            } else {
                isAutoFacing = false;
            }
        }
    }

    public void AutoFace() {
        IsAutoFacing = true;
    }

    public void StopAutoFacing() {
        IsAutoFacing = false;
    }

    public void AutoFaceReset() {

        IsAutoFacing = true;

        lastPosition = transformREF.position;
        lastEulerAngles = transformREF.eulerAngles;
    }

    
    /// <summary>
    /// Moves in a straight line at the given units per second: for example, 4 units at speed 2
    /// takes 2 seconds. Vector3.Lerp clamps time, so the final frame lands exactly on the target.
    /// </summary>
    public IEnumerator MoveTo(Vector3 position, float speed) {
        
        Vector3 startPosition = transform.position;
        
        float distance = Vector3.Distance(transformREF.position, position);
        float duration = distance / speed;
        
        float time = 0;
        while (time < 1) {
            time += Time.deltaTime / duration;
            transform.position = Vector3.Lerp(startPosition, position, time);
            yield return null;
        }
    }

    /// <summary>
    /// This is a Catmull-Rom spline over pts and needs at least four points. The curve runs from
    /// pts[1] to pts[Length - 2], and the end points only shape it. With 6 points there are 3
    /// sections: t 0.5 gives section 1 at u 0.5 using pts[1..4], and t 1 is clamped to section 2 at
    /// u 1, which returns pts[4].
    /// </summary>
    public Vector3 interpolatePath(Vector3[] pts, float t) {
        
        int numSections = pts.Length - 3;
        int currPt = Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1);
        float u = t * numSections - currPt;
        
        Vector3 a = pts[currPt];
        Vector3 b = pts[currPt + 1];
        Vector3 c = pts[currPt + 2];
        Vector3 d = pts[currPt + 3];
        
        return .5f * (                 
                      (-a + 3f * b - 3f * c + d) * (u * u * u) + 
                      (2f * a - 5f * b + 4f * c - d) * (u * u) + 
                      (-a + c) * u + 
                      2f * b);
    }
    
    private bool isMovePath;
    
    /// <summary>
    /// Follows the spline over duration seconds, with time running from 0 to 1 as interpolatePath's
    /// t. It ends early when the object is disabled or MovePathCancel clears isMovePath.
    /// </summary>
    public IEnumerator MovePath(Vector3[] path, float duration) {
        
        isMovePath = true;
        
        float time = 0;
        while (time < 1 && isActive && isMovePath) {
            time += Time.deltaTime / duration;
            
            if (isActive) {
                transformREF.position = interpolatePath(path, time);
            }
            
            yield return null;
        }

        isMovePath = false;
    }
    
    public void MovePathCancel() {
        isMovePath = false;
    }


}
