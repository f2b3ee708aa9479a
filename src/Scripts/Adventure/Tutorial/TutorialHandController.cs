/*
 * Animates a tutorial hand. Show pops it in at a position with a scale overshoot, and Hide pops it
 * out and deactivates it. Raise and Lower move it along a fixed diagonal while the shadow offset
 * grows or shrinks, so the hand appears to lift or press down. Unlike the arrow, it keeps no
 * visibility state, so each call plays its animation.
 */
using UnityEngine;
using System.Collections;

public class TutorialHandController : MonoBehaviour {

	public IEnumerator Show(Vector3 position){
		gameObject.SetActive (true);
		transform.localScale = new Vector3 (1, 1, 1);
		ShadowController shadow = GetComponent<ShadowController>();
		if (shadow != null){
			// The hand starts with the shadow offset at radius 60, the same value Lower starts
			// from.
			shadow.UpdateStaticShadow(PathController.ProjectedOffset(-45, 60));
		}
		transform.position = position;
		transform.localScale = Vector3.zero;
		yield return StartCoroutine (Vector3Easing.ScaleTo (transform, new Vector3(1.2f, 1.2f, 1.2f), 0.25f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine (Vector3Easing.ScaleTo (transform, new Vector3(0.9f, 0.9f, 0.9f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return StartCoroutine (Vector3Easing.ScaleTo (transform, new Vector3(1f, 1f, 1f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInQuad));
	}

	public IEnumerator Hide(){
		yield return StartCoroutine (Vector3Easing.ScaleTo (transform, new Vector3(1.2f, 1.2f, 1.2f), 0.15f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine (Vector3Easing.ScaleTo (transform, Vector3.zero, 0.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
		gameObject.SetActive (false);
	}

	public IEnumerator Raise(){
		yield return StartCoroutine(raiseLower (false));
	}

	public IEnumerator Lower(){
		yield return StartCoroutine(raiseLower (true));
	}

	IEnumerator raiseLower(bool lower){
		var fromPosition = transform.position;
		var toPosition = fromPosition + PathController.ProjectedOffset (-45, 60);
		float fromShadowRadius = 60;
		float toShadowRadius = 0;
		// Raising moves by the opposite offset (radius -60) and grows the shadow radius from 0 to
		// 60; lowering does the reverse, so a Raise followed by a Lower returns the hand to where
		// it started.
		if (!lower) {
			toPosition = fromPosition + PathController.ProjectedOffset (-45, -60);
			toShadowRadius = 60;
			fromShadowRadius = 0;
		}
		ShadowController shadow = GetComponent<ShadowController>();
		float time = 0;
		while (time < 1) {
			// Time runs as a 0 to 1 fraction over 0.5 s, and clamping makes the last frame land
			// exactly on 1. For example, at 60 fps each frame adds about 0.033, so the move
			// finishes in 30 frames.
			time = Mathf.Clamp01(time + Time.deltaTime/0.5f);
			var shadowRadius = FloatEasing.easeInOutQuad(fromShadowRadius, toShadowRadius, time);
			if (shadow != null){
				shadow.UpdateStaticShadow(PathController.ProjectedOffset(-45, shadowRadius));
			}
			transform.position = Vector3Easing.easeInOutQuad(fromPosition, toPosition, time);
			yield return null;
		}
	}




   




}
