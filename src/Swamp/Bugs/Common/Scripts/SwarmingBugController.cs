/*
 * Moves a bug at constant speed toward a fixed point, toward a followed object plus an offset, or
 * between random points inside a box. Each Swarm overload writes the shared swarm fields and then
 * sets IsSwarming, whose setter starts or stops the _swarm coroutine. That coroutine rereads the
 * fields every frame. A repeat Swarm call while already swarming therefore retargets the running
 * loop instead of starting a second one. SwarmInBox runs its own coroutine but keeps it in the
 * same swarmRoutine slot and raises isSwarming directly, so IsSwarming = false and StopSwarming
 * end either kind of movement.
 */
using UnityEngine;
using System.Collections;

public class SwarmingBugController : BugController {


    // Protected

    protected bool isSwarming;
    protected float swarmSpeed;
    protected float swarmForce;
    
    protected GameObject swarmObject;
    protected Coroutine swarmRoutine;

    protected Vector3 swarmVelocity = Vector3.zero;
    protected Vector3 swarmPosition = Vector3.zero;
    protected Vector3 swarmOffset = Vector3.zero;
    
    public SwarmingBugController() {
        
    }
    
    public bool IsSwarming {
        
        get {
            return isSwarming;
        }
        
        // Only a real change does anything, so setting true while already swarming does not stack
        // coroutines, and setting false stops the running routine at once.
        set {
            
            if (isSwarming == value) {
                return;
            }
            
            isSwarming = value;
            
            if (isSwarming) {
                swarmRoutine = StartCoroutine(_swarm());
            } else if (swarmRoutine != null) {
                StopCoroutine(swarmRoutine);
                swarmRoutine = null;
            }
        }
    }
    
    public bool IsSwarmingObject(GameObject o) {
        
        if (isSwarming && swarmObject != null) {
            return swarmObject.Equals(o);
        }
        
        return false;
    }
    
    /// <summary>
    /// Seeds a zero velocity along the bug's current facing, the inverse of the heading formula in
    /// _swarm, so the first frames turn away from where the bug points instead of snapping at the
    /// target. Example: z 90 and facingAngle 90 give angle 0 and velocity (swarmSpeed, 0).
    /// </summary>
    private void swarmInitializeDirection() {
        
        if (swarmVelocity.magnitude == 0) {
            float faceAngle = (transformREF.localEulerAngles.z - facingAngle) * Mathf.Deg2Rad;
            swarmVelocity.x = Mathf.Cos(faceAngle) * swarmSpeed;
            swarmVelocity.y = Mathf.Sin(faceAngle) * swarmSpeed;
        }
    }
    
    public void Swarm(Vector3 position, float speed, float force) {
        
        swarmSpeed = speed;
        swarmObject = null;
        swarmForce = force;
        swarmPosition = position;
        swarmOffset = Vector3.zero;
        
        swarmInitializeDirection();
        IsSwarming = true;
    }
    
    public void Swarm(GameObject obj, float speed, float force, Vector3 offset) {
        
        swarmSpeed = speed;
        swarmObject = obj;
        swarmForce = force;
        swarmPosition = Vector3.zero;
        swarmOffset = offset;
        
        swarmInitializeDirection();
        IsSwarming = true;
    }

    public void Swarm(GameObject obj, float speed, float force) {

        Swarm(obj, speed, force, Vector3.zero);
    }
    
    public void StopSwarming() {
        IsSwarming = false;
        swarmSpeed = 0;
        swarmObject = null;
        swarmPosition = Vector3.zero;
        // Zeroing the velocity makes the next Swarm call reseed its direction from the facing.
        swarmVelocity = Vector3.zero;
    }
    
    private IEnumerator _swarm() {
        
        while (isSwarming) {
            
            Vector3 targetPosition = (swarmObject != null) ? swarmObject.transform.position + swarmOffset : swarmPosition;
            // Flattening the target to the bug's own z keeps steering in the XY plane.
            targetPosition.z = transformREF.position.z;

            // A unit pull toward the target, scaled by swarmForce, is added, then the result is
            // rescaled to swarmSpeed, so force sets how sharply the bug turns and speed never
            // changes. Example: speed 2, force 1, velocity (2,0) and a target straight up give
            // (2,1), rescaled to about (1.79, 0.89). The bug never halts on the target; it
            // overshoots and turns back.
            Vector3 flockForce = targetPosition - transformREF.position;
            flockForce.Normalize();
            flockForce *= swarmForce;
            
            swarmVelocity += flockForce;
            swarmVelocity.Normalize();
            swarmVelocity *= swarmSpeed;
    
            float headingAngle = Mathf.Atan2(swarmVelocity.y, swarmVelocity.x) * Mathf.Rad2Deg + facingAngle;
            transformREF.localEulerAngles = new Vector3(0, 0, headingAngle);
    
            Vector3 position = transformREF.position;
            position += swarmVelocity * Time.deltaTime;
            transformREF.position = position;
    
            if (isSwarming) {
                yield return null;
            }
        }
    }
    
    public void SwarmInBox(Vector3 bottomLeft, Vector3 topRight, float changeDuration, float changeMinDistance, float speed, float force) {
        
        // Unity cannot start a coroutine on an inactive object, so this returns with no state
        // changed.
        if (!gameObject.activeInHierarchy) {
            return;
        }

        if (isSwarming) {
            StopSwarming();
        }

        swarmRoutine = StartCoroutine(_swarmInBox(bottomLeft, topRight, changeDuration, changeMinDistance, speed, force));
    }
    
    private IEnumerator _swarmInBox(Vector3 bottomLeft, Vector3 topRight, float changeDuration, float changeMinDistance, float speed, float force) {
        
        isSwarming = true;

        Vector3 targetPoint = Vector3.zero;
        // The local velocity starts at zero, so unlike _swarm the first frame heads straight for
        // the first target.
        Vector3 velocity = Vector3.zero;
        float changeMinDistanceSqr = changeMinDistance * changeMinDistance;
        // Starts past changeDuration so a target is picked on the first frame.
        float elapsedTime = 9999f;

        while (isSwarming) {

            if (elapsedTime > changeDuration) {

                Vector3 positionCurrent = transform.position;

                Vector3 positionCurrent2D;
                Vector3 changePositionDiff;
                // Redraws until the point is at least changeMinDistance from the bug, so the box
                // must contain such a point for this loop to end.
                do {

                    targetPoint.x = Random.Range(bottomLeft.x, topRight.x);
                    targetPoint.y = Random.Range(bottomLeft.y, topRight.y);

                    positionCurrent2D = transformREF.position;
                    targetPoint.z = positionCurrent2D.z;
                    
                    changePositionDiff = positionCurrent - targetPoint;
                } while (changePositionDiff.sqrMagnitude < changeMinDistanceSqr);

                elapsedTime = 0f;
            }
            elapsedTime += Time.deltaTime;

            Vector3 flockForce = targetPoint - transformREF.position;
            flockForce.Normalize();
            flockForce *= force;
            
            velocity += flockForce;
            velocity.Normalize();
            velocity *= speed;

            float headingAngle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg + facingAngle;
            transformREF.localEulerAngles = new Vector3(0, 0, headingAngle);

            Vector3 position = transformREF.position;
            position += velocity * Time.deltaTime;
            transformREF.position = position;

            if (isSwarming) {
                yield return null;
            }
        }
    }
}
