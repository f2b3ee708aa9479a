#define DO_ANIMATIONS
using UnityEngine;
using System.Collections;
using System;

public class CroftBugController : WalkingBugController {
	
	/// <summary>
	/// Action that governs antenna movement.
	/// </summary>
	private const string kSenseActionName = "Sense";
	
	/// <summary>
	/// CONFIGURATION: Determines if the bug starts the game with antennaes idle
	/// </summary>
	public bool EnableSensing;
	
	/// <summary>
	/// CONFIGURATION: Left antenna
	/// </summary>
	public GameObject AntennaLeft;
	
	/// <summary>
	/// CONFIGURATION: Right antenna
	/// </summary>
	public GameObject AntennaRight;
	
	/// <summary>
	/// PROPERTY: "true" if the bug should use it's antennae when sitting other than to play voice overs.
	/// </summary>
	private bool isSensing;

	/// <summary>
	/// Initialize and set up dynamic properties.
	/// </summary>
	public void Awake() {
		
#if DO_ANIMATIONS
		// Use custom walk animation
		this.walkAnimationName = this.animation.clip.name;
		this.walkSpeedFactor = 2.0f;
#endif
		
		// Initialize the animations
		base.Awake();
		
		// Start bug in correct sentient mode
		this.isSensing = this.EnableSensing;
		this.IsSensing = this.EnableSensing; 
	}
	
	/// <summary>
	/// Checks if the bug should have moving antennaes.
	/// </summary>
	private void OnEnable() {
		
		base.OnEnable();
		
		if (this.isSensing) {
			this.isSensing = false;
			this.IsSensing = true;
		}
		
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether this bug is using sound sensors in it's antennaes.
	/// </summary>
	/// <value><c>true</c> if is sensing; otherwise, <c>false</c>.</value>
	public bool IsSensing {
		
		get {
			return this.isSensing;
		}
		
		set {
			
			// Don't signal same state multiple times
			if (this.isSensing == value) return;
			this.isSensing = value;
			
			// Start/stop running the loops
			if (this.isSensing) {
				base.StartCoroutine(this._sense());
			}
		}
		
	}
	
	/// <summary>
	/// Start antenna movement.
	/// </summary>
	public void Sense() {
		this.IsSensing = true;
	}
	
	/// <summary>
	/// Stops motion in the antennaes.
	/// </summary>
	public void StopSensing() {
		this.IsSensing = false;
	}
	
	/// <summary>
	/// Workaround for missing loop animations.
	/// </summary>
	/// <returns>The sense.</returns>
	private IEnumerator _sense() {
		
		Transform leftAntenna = this.AntennaLeft.transform;
		Transform rightAntenna = this.AntennaRight.transform;
		
		Vector3 leftAngle = leftAntenna.localEulerAngles;
		Vector3 rightAngle = rightAntenna.localEulerAngles;

		while (this.isSensing) {
			
			float startAngle = leftAntenna.localEulerAngles.z;
			float endAngle = UnityEngine.Random.Range(-40, -80);
			float duration = 0.3f;
			float time = 0f;
			
			while (time < 1 && this.isSensing) {
				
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
