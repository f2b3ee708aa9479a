/*
 * Scrolls the water texture along x by 0.05 offset per second in a coroutine that runs while
 * IsFlowing is true and ends the frame after it is cleared. Flowing starts by default and restarts
 * on enable.
 */
using System.Collections;
using UnityEngine;

public class MosquitoWaterWaterController : MonoBehaviour {
	private bool isFlowing = false;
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
			} else {
				isFlowing = false;
			}
		}
	}

	void Awake() {
		isFlowing = true;
	}

	void OnEnable() {
		if (isFlowing) {
			// Clearing first makes the setter see a change and start the coroutine.
			isFlowing = false;
			IsFlowing = true;
		}
	}

	private IEnumerator flow() {

		if (isFlowing) {
			yield break;
		}
		isFlowing = true;

		Material material = renderer.material;
		renderer.material = material;
		material = renderer.sharedMaterial;
		Vector2 materialOffset = material.mainTextureOffset;

		while (isFlowing) {
			materialOffset.x = (materialOffset.x - Time.deltaTime * 0.05f) % 1.0f;
			material.mainTextureOffset = materialOffset;
			yield return null;
		}
	}
}
