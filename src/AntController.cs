/*
 * Gives a walking bug twitching antennae. Awake sets the walk animation and speed, zeroes both
 * antennae, and turns sensing on when EnableSensing is set. Turning IsSensing on starts a
 * coroutine that keeps swinging the left antenna to a random angle over about 0.3 seconds, with
 * the right antenna mirroring it. OnEnable restarts that coroutine, because Unity stops coroutines
 * when the game object is deactivated.
 */
using System;
using System.Collections;
using UnityEngine;

public class AntController : WalkingBugController {
	
	public Transform AntennaLeft;
	public Transform AntennaRight;
	
	public bool EnableSensing = true;
	
	bool isSensing = false;
	
	Coroutine senseRoutine;
	
	public void Awake() {
		base.Awake();
		walkAnimationName = "AntWalk";
		walkSpeedFactor = 1.8000001f;
		
		AntennaLeft.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
		AntennaRight.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
		IsSensing = EnableSensing;
	}
	
	void OnEnable() {
		base.OnEnable();
		// The flag is cleared first so that the setter's equality check does not skip the restart.
		if (isSensing) {
			isSensing = false;
			IsSensing = true;
		}
	}
	
	public bool IsSensing {
		get {
			return this.isSensing;
		}
		set {
			if (isSensing == value)
				return;
			isSensing = value;
			if (isSensing == true) {
				// Stopping any earlier routine keeps only one loop writing the antennae.
				if (senseRoutine != null)
					StopCoroutine(senseRoutine);
				senseRoutine = StartCoroutine(_sense());
			}
		}
	}
	
	IEnumerator _sense() {
		float lastAngle = AntennaLeft.eulerAngles.z;
		lastAngle = 0.0f;
		while (isSensing) {
			// With integer arguments Range returns an int from -20 to 14, because the upper bound
			// is excluded.
			float randomAngle = UnityEngine.Random.Range(-20, 15);
			float time = 0.0f;
			while (time < 1.0f && isSensing) {
				// Dividing by 0.3 makes time reach 1 after about 0.3 seconds.
				time += Time.deltaTime / 0.3f;
				AntennaLeft.localEulerAngles = new Vector3(0.0f, 0.0f, Mathf.LerpAngle(lastAngle, randomAngle, time) );
				// Negating both ends makes the right antenna mirror the left.
				AntennaRight.localEulerAngles = new Vector3(0.0f, 0.0f, Mathf.LerpAngle(-lastAngle, -randomAngle, time));
				yield return null;
			}
			lastAngle = randomAngle;
		}
	}
	
	public void Sense() {
		IsSensing = true;
	}
	
	public void StopSensing() {
		IsSensing = false;
	}
	
	public new void StopWalking() {
		base.StopWalking();
	}
}
