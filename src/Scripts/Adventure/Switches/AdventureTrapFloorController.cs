/*
 * A floor trap that, when a collider named "Bug" enters its trigger, raises OnSprung, plays its
 * sound at a random pitch and swaps a compressed spring sprite for an uncompressed one that
 * bounces through eased scale steps before swapping back. The isSpringing flag keeps a second
 * spring from starting while one is still running.
 */
using UnityEngine;
using System.Collections;

public class AdventureTrapFloorController : AdventureSwitchController {

	public System.Action<AdventureTrapFloorController> OnSprung;

	tk2dSprite springCompressed;
	tk2dSprite springUncompressed;
	bool isSpringing = false;

	protected override void initialize(){
		if (isInitialized) {
			return;
		}
		base.initialize();
		// Both child sprites must exist under these names, or the lookups fail during setup.
		springCompressed = transform.FindChild ("SpringCompressed").GetComponent<tk2dSprite>();
		springUncompressed = transform.FindChild ("SpringUncompressed").GetComponent<tk2dSprite>();
		springCompressed.renderer.enabled = true;
		springUncompressed.renderer.enabled = false;

		SetLocalZ (transform, -25f);
	}

	void OnTriggerEnter(Collider other){
		if (other.name != "Bug") return;
		if (isSpringing) return;
		StartCoroutine(spring ());
	}

	protected void SetLocalZ(Transform t, float z){
		var position = t.localPosition;
		position.z = z;
		t.localPosition = position;
	}


	IEnumerator spring(){
		if (isSpringing) yield break;
		isSpringing = true;
		if (OnSprung != null){
			OnSprung(this);
		}
		audio.pitch = Random.Range(0.85f, 1.05f);
		audio.Play();
		// The y scale goes 0.8, eases to 1.2 in 0.2s, then to 0.8 and 1.0 in 0.15s each, holds
		// 0.5s, then shrinks to 0.8 in 0.25s.
		var startScale = new Vector3 (1f, 0.8f, 1f);
		springUncompressed.transform.localScale = startScale;
		springCompressed.renderer.enabled = false;
		springUncompressed.renderer.enabled = true;
		var endScale = new Vector3(1f, 1f, 1f);
		yield return StartCoroutine(Vector3Easing.ScaleTo (springUncompressed.transform, endScale + new Vector3(0,.2f,0), 0.2f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleTo (springUncompressed.transform, endScale + new Vector3(0,-.2f,0), 0.15f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleTo (springUncompressed.transform, endScale, 0.15f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return new WaitForSeconds (0.5f);
		yield return StartCoroutine(Vector3Easing.ScaleTo (springUncompressed.transform, startScale, 0.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
		springCompressed.renderer.enabled = true;
		springUncompressed.renderer.enabled = false;
		// Cleared only after the whole sequence, so the trap cannot fire again until the spring
		// has reset.
		isSpringing = false;
	}


}
