/*
 * Spins a rolling bug's body in proportion to how far it travels. The inherited walking properties
 * are replaced with plain stores, so no walk clip is driven. Its own auto-walk coroutine rotates
 * BodyTransform about z each frame.
 */
using UnityEngine;
using System.Collections;

public class RollieBallController : WalkingBugController {

    // Private
    private Transform shineTransform;

    // Inspector
    public Transform BodyTransform;

    public void Awake() {

        shineTransform = transform.FindChild("Shine");
        walkAnimationName = "RollieRoll";
        walkSpeedFactor = 25;

        base.Awake();
    }

    
    public override float WalkingSpeed {
        
        get {
            return walkingSpeed;
        }
        
        set {
            walkingSpeed = value;
        }
    }

    public override bool IsWalking {

        get {
            return isWalking;
        }

        set {
            isWalking = value;
        }
    }

    /// <summary>
    /// Calling _autowalk from here binds to this class's method, which hides the base method rather
    /// than overriding it.
    /// </summary>
    public override void StartAutoWalking() {

        StartCoroutine(_autowalk());
    }

    public IEnumerator _autowalk() {

        // If auto-walking is already on, another loop is running, so this one does nothing.
        if (!isAutoWalking) {

            isAutoWalking = true;
            autoWalkLastPosition = transomREF.position;
            autoWalkLastDistance = 0;
            
            while (isAutoWalking) {
                
                Vector3 position = transomREF.position;
				
				float speed = (position - autoWalkLastPosition).magnitude;
                
                autoWalkLastPosition = position;
                autoWalkLastDistance = speed;

				// The per-frame distance is multiplied by 25 and by deltaTime: 0.1 units in a 0.02
				// s frame adds 0.05 degrees.
				float rotationAngle = speed * walkSpeedFactor * Time.deltaTime;

                Vector3 angles = BodyTransform.localEulerAngles;
                angles.z += rotationAngle;
                // Fixing x and y every frame keeps the spin on one axis.
                angles.x = 0;
                angles.y = 90;
                BodyTransform.localEulerAngles = angles;

                // Counter affect the parent's rotation on the shine
                shineTransform.eulerAngles = Vector3.zero;
                
                if (isAutoWalking) {
                    yield return null;
                }
            }
        }
    }
}
