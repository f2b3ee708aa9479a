/*
 * Sets the RedBugWalk clip name and a walk speed factor of 3.5 before base.Awake. While sensing is
 * on, it swings the left antenna to a random angle near zero every 0.3 seconds, with the right
 * antenna mirrored. Sensing starts from OnEnable and not from Awake. Awake seeds isSensing so the
 * setter ignores it, and OnEnable clears and re-sets a true flag because deactivating the object
 * stops its coroutines.
 */
using UnityEngine;
using System.Collections;

public class RedBugController : WalkingBugController {
    
    private const string kSenseActionName = "Sense";
    
    public bool EnableSensing;
    
    public GameObject AntennaLeft;
    public GameObject AntennaRight;
    
    
    private bool isSensing;

    public void Awake() {
        
        walkAnimationName = "RedBugWalk";
        walkSpeedFactor = 3.5f;

        base.Awake();
        
        isSensing = EnableSensing;
        IsSensing = EnableSensing;
    }
    
    
    private void OnEnable() {
        base.OnEnable();
        
        if (isSensing) {
            isSensing = false;
            IsSensing = true;
        }
    }
    
    public bool IsSensing {
        
        get {
            return isSensing;
        }
        
        set {
            
            if (isSensing == value) {
                return;
            }
            
            isSensing = value;
            
            if (isSensing) {
                StartCoroutine(_sense());
            }
        }
    }
    
    public void Sense() {
        IsSensing = true;
    }
    
    public void StopSensing() {
        IsSensing = false;
    }
    
    private IEnumerator _sense() {
        
        Transform leftAntenna = AntennaLeft.transform;
        Transform rightAntenna = AntennaRight.transform;
        
        Vector3 leftAngle = leftAntenna.localEulerAngles;
        Vector3 rightAngle = rightAntenna.localEulerAngles;
        
        while (isSensing) {
            float startAngle = leftAntenna.localEulerAngles.z;
            // This is the integer overload, giving a whole degree from -25 to 24.
            float endAngle = Random.Range(-25, 25);
            float duration = 0.3f;
            float time = 0;
            // time reaches 1 after about 0.3 s, which is about 18 frames at 60 fps, and LerpAngle
            // clamps the last overshoot onto the end angle.
            while (time < 1 && isSensing) {
                time += Time.deltaTime / duration;

                leftAngle.z = Mathf.LerpAngle(startAngle, endAngle, time);
                leftAntenna.localEulerAngles = leftAngle;

                rightAngle.z = -leftAngle.z;
                rightAntenna.localEulerAngles = rightAngle;
                
                yield return null;
            }
            
            
        }
    }
}
