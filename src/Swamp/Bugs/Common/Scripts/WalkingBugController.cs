/*
 * Drives a legacy walk animation from the bug's own motion. The auto-walk coroutine turns the
 * distance moved each frame, or turning on the spot, into WalkingSpeed. WalkingSpeed is scaled by
 * walkSpeedFactor into the clip's playback speed, and IsWalking plays or stops the clip. A counter
 * lets a newer auto-walk coroutine retire older ones, and OnEnable restarts both walking and
 * auto-walking.
 */
using UnityEngine;
using System.Collections;

public class WalkingBugController : SwarmingBugController {

    public bool EnableAutoWalk;

    protected Transform transomREF;

    protected string walkAnimationName;
    protected bool isWalking;
    
    protected int autoWalkingIndex;
    protected bool isAutoWalking;
    protected float autoWalkLastDistance;
    protected Vector3 autoWalkLastPosition = Vector3.zero;
    protected float walkSpeedFactor = 1;
    
    protected float walkingSpeed = 1;

    protected void Awake() {

        base.Awake();
        
        transomREF = transform;
        
        // Only the flag is set here; OnEnable sees it and starts the coroutine.
        if (EnableAutoWalk) {
            isAutoWalking = true;
        }
    }


    protected void OnEnable() {

        base.OnEnable();


        // Switching off and then on gets past the setter's no-change check, so the clip is played
        // again.
        if (isWalking) {
            IsWalking = false;
            IsWalking = true;
        }

        if (isAutoWalking) {
            isAutoWalking = false;
            IsAutoWalking = true;
        }
    }



    public IEnumerator _autowalk() {
        
        isAutoWalking = true;
        // Each start takes a new index. An older loop sees the mismatch, exits and leaves
        // WalkingSpeed to the newer one.
        int currentIndex = ++autoWalkingIndex;
        autoWalkLastPosition = transomREF.position;
        autoWalkLastDistance = 0;
        
        float autoWalkLastAngle = transformREF.eulerAngles.z;

        WalkWithSpeed(0);
        
        while (isAutoWalking && currentIndex == autoWalkingIndex) {
            
			Vector3 position = transomREF.position;
			float distance = (position - autoWalkLastPosition).magnitude;
			
            // This equals the distance times 0.004 divided by deltaTime: 0.5 units in a 0.02 s
            // frame gives 0.1. A zero deltaTime yields Infinity or NaN, which the setter turns
            // into 0.
            WalkingSpeed = distance / (Time.deltaTime / 0.004f);
            
            // Handle case in which bug isn't moving, but changing direction
            float angle = transformREF.eulerAngles.z;
            if (distance == 0 && autoWalkLastAngle != angle) {
                float changeInAngle = Mathf.Abs(Mathf.DeltaAngle(angle, autoWalkLastAngle)); 
                // For example, turning 10 degrees in place during a 0.02 s frame gives a speed of
                // 3.
                WalkingSpeed = changeInAngle * Time.deltaTime * 15;
            }
            
            autoWalkLastAngle = angle;
            autoWalkLastPosition = position;
            autoWalkLastDistance = distance;
            
            // Not yielding on the last pass lets the loop exit in the same frame it was stopped.
            if (isAutoWalking && currentIndex == autoWalkingIndex) {
                yield return null;
            }
        }
        
        if (currentIndex == autoWalkingIndex) {
            WalkingSpeed = 0;
        }
    }


    public bool IsAutoWalking {

        get {
            return isAutoWalking;
        }

        set {
            
            if (isAutoWalking == value) {
                return;
            }

            if (value) {
                StartAutoWalking();
            } else {
                isAutoWalking = value;
            }
        }
    }

    public virtual void StartAutoWalking() {

        StartCoroutine(_autowalk());
    }

    public void AutoWalk() {
        IsAutoWalking = true;
    }

    public void StopAutoWalking() {
        IsAutoWalking = false;
    }

    public virtual bool IsWalking {

        get {
            return isWalking;
        }

        set {
            
			if (isWalking == value) {
                return;
            }
            
            isWalking = value;

			// With no clip name, only the flag changes.
			if (walkAnimationName == null) {
				return;
			}
			
            if (isWalking) {

				if (walkAnimationName == null) {
					return;
				}
				
                animation.Play(walkAnimationName);
                
                // Refresh walking speed since it may have been changed while not walking
                float temp = walkingSpeed;
                walkingSpeed = 0;
                WalkingSpeed = temp;
                
            } else {
                animation.Stop(walkAnimationName);
            }
        }
    }

    public void Walk() {

        IsWalking = true;
    }

    public virtual float WalkingSpeed {
        
        get {
            return walkingSpeed;
        }
        
        set {

            if (walkingSpeed == value) {
                return;
            }

			// Without a clip name, the value is not stored either.
			if (walkAnimationName == null) {
				return;
			}
			
            walkingSpeed = value;
            // A walking speed of 0.1 with a factor of 25 plays the clip at 2.5 times normal speed.
            float speed = walkingSpeed * walkSpeedFactor;
            
            if (float.IsNaN(speed)) {
                speed = 0;
            }
            
            if (float.IsInfinity(speed)) {
                speed = 0;
            }
            
            animation[walkAnimationName].speed = speed;
        }
    }

    public void WalkWithSpeed(float speed) {

        WalkingSpeed = speed;
        IsWalking = true;
    }

    public void StopWalking() {

        IsWalking = false;
    }


    /// <summary>
    /// Drives the clip directly and leaves isWalking and walkingSpeed untouched.
    /// </summary>
    public void PlayWalkAnimation(float speed) {

        animation[walkAnimationName].speed = speed;
        animation.Play(walkAnimationName);
    }

    
    public void StopWalkAnimation() {

        animation.Stop(walkAnimationName);
    }
}
