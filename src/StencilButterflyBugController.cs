/*
 * Flaps a butterfly's wings by playing the ButterflyFly clip once after a random pause, over and
 * over until flying stops. It also offsets a Shadow child by parallax while registered with a
 * ParallaxManager. Awake marks the butterfly as flying, so OnEnable starts flyPlay. Setting
 * IsFlying to false calls flyStop, which clears the flag and halts the clip so the loop exits.
 * UVMap textures both wing children and finds the shadow.
 */
using System;
using System.Collections;
using UnityEngine;

public class StencilButterflyBugController : FlyingBugController, IStencilBug, ParallaxController {
	
	bool isFlying = false;
	ParallaxManager parallaxManager;
	Transform shadowTransform = null;
	
	#region ParallaxController implementation
	void ParallaxController.UpdateParallax(Vector3 cameraPosition, float cameraZoom) {
		if (shadowTransform == null)
			return;
		
		Vector3 bugPosition = transform.position;
		Vector3 parallaxOffset = bugPosition - cameraPosition;
		parallaxOffset.z = 1.0f;
		shadowTransform.position = bugPosition + parallaxOffset * 0.4f;
		shadowTransform.eulerAngles = transform.eulerAngles;
	}
	
	public void UVMap(Texture2D texture) {
		
		Transform wingLeftTransfrom = transform.FindChild("WingLeft");
		wingLeftTransfrom.renderer.material.mainTexture = texture;
		
		Transform wingRightTransfrom = transform.FindChild("WingRight");
		wingRightTransfrom.renderer.material.mainTexture = texture;
		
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
		// Only the flag is set here, and OnEnable clears it and starts flyPlay.
		isFlying = true;
	}
	
	void OnEnable() {
		base.OnEnable();
		if (parallaxManager != null)
			parallaxManager.Register(this);
		if (isFlying) {
			isFlying = false;
			IsFlying = true;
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
			if (value)
				StartCoroutine(flyPlay());
			else {
				flyStop();
			}
		}
	}
	
	IEnumerator flyPlay() {
		if (isFlying)
			yield break;
		
		isFlying = true;
		// With Once, each play ends and IsPlaying turns false, which lets the loop insert the next
		// random pause.
		animation["ButterflyFly"].wrapMode = WrapMode.Once;
		
		while (isFlying) {
			// Each pause lasts between 0 and 0.75 seconds.
			float duration = UnityEngine.Random.Range(0, 0.75f);
			while (duration > 0.0f) {
				duration -= Time.deltaTime;
				// Once flying stops, the countdown runs down without yielding, so the outer loop
				// can exit in the same frame.
				if (isFlying)
					yield return null;
			}
			
			if (isFlying) {
				animation.Play("ButterflyFly");
				while (animation.IsPlaying("ButterflyFly") && isFlying) {
					if (isFlying)
						yield return null;
				}
			}
		}
	}
	
	void flyStop() {
		if (!isFlying)
			return;
		
		isFlying = false;
		animation.Stop("ButterflyFly");
	}

	/// <summary>
	/// Looping keeps IsPlaying true, so flyPlay waits in its inner loop with continuous flapping
	/// until flying stops. The wrap mode goes back to Once only when flyPlay restarts.
	/// </summary>
	public void FlyFast() {
		animation.Stop("ButterflyFly");
		animation["ButterflyFly"].wrapMode = WrapMode.Loop;
		animation.Play("ButterflyFly");
	}
}
