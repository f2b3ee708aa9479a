/*
 * Scrolls this object's main texture leftward each frame while flowing, so the surface appears to
 * move. Awake marks it flowing, and OnEnable clears and re-sets the flag so the scrolling
 * coroutine restarts whenever the object is enabled again.
 */
using UnityEngine;
using System.Collections;

public class AdventureRiverRideWaterController : MonoBehaviour {
	public float Speed = 0.25f;
	private bool isFlowing = false;
	
	void Awake() {
		isFlowing = true;
	}
	
	void OnEnable() {
		if (isFlowing) {
			isFlowing = false;
			// The field was just cleared, so the setter sees a change and starts the coroutine.
			IsFlowing = true;
		}
	}
	
	public bool IsFlowing {
		get {
			return isFlowing;
		}
		
		set {
			if (isFlowing == value) {
				return;
			}
			if (value) {
				StartCoroutine(flow());
			}
			else {
				// The flow loop sees this on its next frame and stops.
				isFlowing = false;
			}
		}
	}
	
	IEnumerator flow() {
		if (isFlowing) {
			yield break;
		}
		isFlowing = true;
		
		Material material = renderer.material;
		renderer.material = material;
		material = renderer.sharedMaterial;
		Vector2 materialOffset = material.mainTextureOffset;
		
		while (isFlowing) {
			// The remainder keeps the offset within (-1, 1); at Speed 0.25 and 60 fps it drops
			// about 0.004 per frame.
			materialOffset.x = (materialOffset.x - Time.deltaTime * Speed) % 1.0f;
			material.mainTextureOffset = materialOffset;
			yield return null;
		}
	}
}
