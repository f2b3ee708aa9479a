/*
 * Animates a flying bee stencil with three effects: wings flapping from a cycling table of random
 * offsets, antennae twitching in eased random swings, and a shadow offset by parallax. Awake
 * records the wings' rest rotations, fills the table and copies EnableFlying and EnableSensing
 * into the flags. OnEnable then starts the coroutines by clearing each flag and setting its
 * property. UVMap textures the Body child and finds the Shadow child. A ParallaxManager,
 * registered through the property or in OnEnable, calls UpdateParallax to push that shadow away
 * from the camera position.
 */
using System;
using System.Collections;
using UnityEngine;

public class StencilBeeBugController : FlyingBugController, IStencilBug, ParallaxController {
	
	/// <summary>
	/// This must be even, because Awake fills the entries in pairs idx and idx+1.
	/// </summary>
	const int kRandomRotationCount = 10;
	/// <summary>
	/// A swing of 0 to 20 degrees is added to the left base of 105 and taken from the right base of
	/// 75. The left antenna therefore moves between 105 and 125, and the right between 75 and 55.
	/// </summary>
	const float kSenseMaxAngle = 20.0f;
	const float kSenseLeftMinAngle = 105.0f;
	const float kSenseRightMinAngle = 75.0f;
	
	public Transform AntennaLeft;
	public Transform AntennaRight;
	public Transform WingLeft;
	public Transform WingRight;
	
	public bool EnableFlying = true;
	public bool EnableSensing = true;
	
	bool isFlying = false;
	bool isSensing = false;
	
	ParallaxManager parallaxManager;
	Transform shadowTransform = null;
	/// <summary>
	/// fly reads these wing offsets as a ring, one entry per frame.
	/// </summary>
	float[] wingRotations = new float[kRandomRotationCount];
	int wingRotationIndex = 0;
	Vector3 wingLeftRotationDefault = Vector3.zero;
	Vector3 wingRightRotationDefault = Vector3.zero;
	
	#region ParallaxController implementation
	void ParallaxController.UpdateParallax(Vector3 cameraPosition, float cameraZoom) {
		Vector3 bugPosition = transform.position;
		Vector3 parallaxOffset = bugPosition - cameraPosition;
		// z is fixed so the shadow always sits 0.4 units along +z, while x and y drift away from
		// the camera by 40% of the bug's distance from it. For example, a bug at x=10 with the
		// camera at x=0 puts the shadow at x=14.
		parallaxOffset.z = 1.0f;
		if (shadowTransform != null) {
			shadowTransform.position = bugPosition + parallaxOffset * 0.4f;
			shadowTransform.eulerAngles = transform.eulerAngles;
		}
	}
	
	public void UVMap(Texture2D texture) {
		
		Transform bodyTransfrom = transform.FindChild("Body");
		bodyTransfrom.renderer.material.mainTexture = texture;
		shadowTransform = transform.FindChild("Shadow");
	}
	#endregion

	public void RemoveShadow() {
		if (shadowTransform != null) {
			GameObject.Destroy(shadowTransform.gameObject);
			shadowTransform = null;
		}
	}
	
	public void Awake() {
		base.Awake();
		wingLeftRotationDefault = WingLeft.localEulerAngles;
		wingRightRotationDefault = WingRight.localEulerAngles;
		for (int idx = 0; idx < kRandomRotationCount; idx += 2) {
			// Even entries fall between 0 and -20 and odd entries between -35 and -15, so the
			// wings alternate between a small and a large tilt on successive frames.
			wingRotations[idx] = UnityEngine.Random.Range(0, -20.0f);
			wingRotations[idx+1] = UnityEngine.Random.Range(-35.0f, -15.0f);
		}
		
		// Only the flags are set here, and OnEnable turns them into running coroutines.
		isFlying = EnableFlying;
		isSensing = EnableSensing;
	}
	
	void OnEnable() {
		base.OnEnable();
		if (parallaxManager != null)
			parallaxManager.Register(this);
		if (isFlying) {
			// The flag is cleared so that the setter does not return early.
			isFlying = false;
			IsFlying = true;
		}
		if (isSensing) {
			isSensing = false;
			IsSensing = true;
		}
	}
	
	public void OnDisable() {
		base.OnDisable();
		if (parallaxManager != null)
			parallaxManager.Unregister(this);
	}
	
	public ParallaxManager ParallaxManager {
		get {
			return this.parallaxManager;
		}
		set {
			// Skipping the same manager avoids a second registration.
			if (value == parallaxManager)
				return;
			if (parallaxManager != null)
				parallaxManager.Unregister(this);
			parallaxManager = value;
			if (parallaxManager != null)
				parallaxManager.Register(this);
		}
	}
	
	public override bool IsFlying {
		get {
			return this.isFlying;
		}
		set {
			if (isFlying == value)
				return;
			// The setter does not set isFlying. fly sets it on its first step, which runs inside
			// StartCoroutine before it returns.
			if (value)
				StartCoroutine(fly());
			else {
				isFlying = false;
			}
		}
	}
	
	IEnumerator fly() {
		// This guard stops a second flapping loop when one is already running.
		if (isFlying)
			yield break;
		
		isFlying = true;
		Vector3 wingLeftRotation = wingLeftRotationDefault;
		Vector3 wingRightRotation = wingRightRotationDefault;
		while (isFlying) {
			// The left wing adds the offset and the right wing subtracts it, so the two wings
			// mirror each other.
			wingRotationIndex++;
			if (wingRotationIndex >= kRandomRotationCount)
				wingRotationIndex = 0;
			
			wingLeftRotation.z = wingLeftRotationDefault.z + wingRotations[wingRotationIndex];
			WingLeft.localEulerAngles = wingLeftRotation;

			wingRightRotation.z = wingRightRotationDefault.z - wingRotations[wingRotationIndex];
			WingRight.localEulerAngles = wingRightRotation;
			
			yield return null;				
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
			if (isSensing == true)
				StartCoroutine(_sense());
		}
	}
	
	public void Sense() {
		IsSensing = true;
	}
	
	public void StopSensing() {
		IsSensing = false;
	}
	
	IEnumerator _sense() {
		Vector3 leftAngle = AntennaLeft.localEulerAngles;
		Vector3 rightAngle = AntennaRight.localEulerAngles;
		// The starting swing is recovered from the left antenna's current z, so the first swing
		// begins where the antenna sits. For example, a z of 105 gives 0.
		float lastAngle = leftAngle.z - kSenseLeftMinAngle;
		
		while (isSensing) {
			float startAngle = lastAngle;
			float endAngle = UnityEngine.Random.Range(0.0f, kSenseMaxAngle);
			float duration = 0.3f;
			float time = 0.0f;
			
			while (time < 1.0f && isSensing) {
				// Clamping lands the final frame exactly at time 1, which is reached after 0.3
				// seconds.
				time = Mathf.Clamp01(time + Time.deltaTime / duration);
				
				float angle = FloatEasing.easeInOutQuad(startAngle, endAngle, time);
				
				leftAngle.z = kSenseLeftMinAngle + angle;
				AntennaLeft.localEulerAngles = leftAngle;
				
				rightAngle.z = kSenseRightMinAngle - angle;
				AntennaRight.localEulerAngles = rightAngle;
				
				yield return null;
			}
			
			// The next swing starts from where this one ended.
			lastAngle = endAngle;
		}
	}
}
