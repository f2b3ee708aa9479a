using UnityEngine;
using System.Collections;

public class AdventureSwitchRotaryHandleController : MonoBehaviour {

	public event System.Action OnTurning;
	public event System.Action OnTurned;
	
	const       float kRequiredAngle = 10f;			// Angle in degrees required to turn
	float		snapThreshold = 0.9f;				// If over 90%, will snap to 100%
	float		requiredAngle = kRequiredAngle;		// Angle in degrees required to turn
	protected 	bool		isClockWise = true;		// Requires clockwise turning to activate
	bool		isCompleted = false;
	bool		isPushing = false;
	float		totalAngle = 0f;					// Total angle (degrees) turned
	float		percent = 0f;						// Percentage turned (0...1)

	void OnCollisionEnter(Collision collision){
		StartCoroutine(monitorPushing());
	}

	void OnCollisionExit(Collision collision){
		isPushing = false;
	}

	public float RequiredAngle{
		get { return requiredAngle; }
		set { requiredAngle = value; }
	}

	public bool IsClockwise{
		get { return isClockWise; }
		set { isClockWise = value; }
	}

	IEnumerator monitorPushing(){
		// Each collision starts a coroutine, so this keeps only one monitor running.
		if (isPushing || isCompleted) yield break;
		isPushing = true;

		//	Find the initial angle, then monitor for any new angle
		//	and add/subtract change in angle from totalAngle to monitor progress
		float lastAngle = transform.eulerAngles.z;
		while (isPushing && !isCompleted){
			float angle = transform.eulerAngles.z;
			// DeltaAngle(angle, lastAngle) is positive when z went down since last frame and wraps
			// across 0/360, e.g. last 5, now 355 gives +10, not -350.
			float deltaAngle = Mathf.DeltaAngle(angle, lastAngle);
			lastAngle = angle;
			if (deltaAngle > 0 && isClockWise){
				totalAngle += deltaAngle;
			}
			else if (deltaAngle < 0 && !isClockWise){
				totalAngle -= deltaAngle;
			}
			Percent = Mathf.Clamp01(totalAngle / requiredAngle);
			if (!isCompleted && percent >= snapThreshold){
				// If 90%, auto-snap to 100%
				float v = percent;
				// Once past the threshold the snap keeps going even after contact ends, adding 0.2
				// per second, so 0.9 reaches 1 in about half a second.
				while (!isCompleted){
					v = Mathf.Clamp01(v + Time.deltaTime * 0.2f);
					Percent = v;
					yield return null;
				}
			}
			yield return null;
		}
}

	public float Percent{
		get { return percent; }
		protected set {
			if (percent == value || isCompleted) return;
			// Comparing values rounded to hundredths means OnTurning fires only when the second
			// decimal changes, e.g. 0.501 to 0.504 raises nothing.
			float newValue = (float)System.Math.Round(value, 2);
			float oldValue = (float)System.Math.Round(percent, 2);
			bool somethingChanged = (newValue != oldValue);
			percent = value;
			if (OnTurning != null && somethingChanged){
				OnTurning();
			}
			if (percent >= 1){
				isCompleted = true;
				if (OnTurned != null){
					OnTurned ();
				}
			}
		}
	}

	public void Reset(){
		isCompleted = false;
		isPushing = false;
		totalAngle = 0f;
		percent = 0f;
	}

}
