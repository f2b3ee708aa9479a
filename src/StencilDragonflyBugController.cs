/*
 * Adds a texture swap and a parallax shadow to the inherited dragonfly behaviour. UVMap textures
 * the Body child and finds the Shadow child. While the object is registered with a
 * ParallaxManager, UpdateParallax shifts that shadow by 40% of the bug's offset from the camera,
 * fixes its depth offset at 0.4, and copies the bug's rotation. Awake turns flying on through the
 * inherited IsFlying. OnEnable clears the inherited isFlying flag and then sets IsFlying again.
 */
using UnityEngine;

public class StencilDragonflyBugController : DragonflyController, IStencilBug, ParallaxController {
	
	ParallaxManager parallaxManager;
	Transform shadowTransform = null;
	
	#region ParallaxController implementation
	void ParallaxController.UpdateParallax(Vector3 cameraPosition, float cameraZoom) {
		
		if (shadowTransform == null)
			return;		// no parallax for this one
		
		Vector3 bugPosition = transform.position;
		Vector3 parallaxOffset = bugPosition - cameraPosition;
		parallaxOffset.z = 1.0f;
		shadowTransform.position = bugPosition + parallaxOffset * 0.4f;
		shadowTransform.eulerAngles = transform.eulerAngles;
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
		IsFlying = true;
	}
	
	public void OnEnable() {
		base.OnEnable();
		// Registration is repeated here because OnDisable unregisters.
		if (parallaxManager != null)
			parallaxManager.Register(this);
		if (isFlying) {
			// Clearing the flag first keeps the property from seeing an unchanged value.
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
}
