/*
 * Animates a tutorial arrow through coroutines: it pops in with a scale overshoot, turns toward a
 * point, bounces back and forth along that direction until stopped, and pops out. The isVisible
 * flag makes repeated Show or Hide calls return at once. The isBouncing and isBouncingStopped
 * flags let StopBouncing wait until the running bounce loop has finished its last cycle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialArrowController : MonoBehaviour {

	bool isVisible = false;
	bool isBouncing = false;
	bool isBouncingStopped = false;

	public IEnumerator BounceTowards(Vector3 toPosition, float radius){
		// A second call while a bounce is running exits at once, so only one loop moves the arrow.
		if (isBouncing) yield break;
		isBouncing = true;
		isBouncingStopped = false;
		Vector3 fromPosition = transform.position;
		float angle = PathController.AngleBetween (fromPosition, toPosition);
		Vector3 position0 = fromPosition;
		// The far point is offset from the start by PathController.ProjectedOffset of the angle
		// toward toPosition and the given radius, and the arrow swings between the two.
		Vector3 position1 = fromPosition + PathController.ProjectedOffset (angle, radius);
		transform.eulerAngles = new Vector3(0, 0, angle);
		// The flag is checked only after a full out-and-back cycle of 0.25 s plus 0.25 s, so the
		// loop ends with the arrow moved back to position0.
		while (isBouncing) {
			yield return StartCoroutine(Vector3Easing.MoveTo (transform, position1, 0.25f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			yield return StartCoroutine(Vector3Easing.MoveTo (transform, position0, 0.25f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		}
		isBouncingStopped = true;
	}

	public IEnumerator StopBouncing(){
		isBouncing = false;
		while (!isBouncingStopped) {
			yield return null;
		}
	}

	public IEnumerator PointTowards(Vector3 toPosition, float duration, FloatEasing.EaseTypeEnum easingType){
		Vector3 arrowPosition = transform.position;
		float angle = PathController.AngleBetween (arrowPosition, toPosition);
		// A zero duration sets the rotation directly instead of starting an easing coroutine.
		if (duration == 0) {
			transform.eulerAngles = new Vector3(0, 0, angle);
		} 
		else {
			yield return StartCoroutine(FloatEasing.RotateTo (transform, angle, duration, easingType, null));
		}
	}
	
	public IEnumerator Show(Vector3 scale){
		if (isVisible) yield break;
		isVisible = true;
		gameObject.SetActive (true);
		// The shadow is refreshed while the scale is 1, before the scale is zeroed for the pop-in.
		transform.localScale = new Vector3 (1, 1, 1);
		ShadowController shadowController = GetComponent<ShadowController>();

		if (shadowController != null){
			shadowController.UpdateShadow(Vector3.zero, 1.0f);
		}

		transform.localScale = Vector3.zero;

		// Pop-in grows to 125% of the target scale, settles to 90%, then ends at the target,
		// taking 0.55 s in total.
		yield return StartCoroutine (Vector3Easing.ScaleTo (transform, scale * 1.25f, 0.25f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine (Vector3Easing.ScaleTo (transform, scale * 0.9f, 0.15f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return StartCoroutine (Vector3Easing.ScaleTo (transform, scale, 0.15f, Vector3Easing.EaseTypeEnum.EaseInQuad));
	}

	public IEnumerator Hide(){
		if (!isVisible) yield break;
		isVisible = false;
		// Hide starts from the current scale, swelling to 125% of it before shrinking to zero; the
		// object is left active.
		var scale = transform.localScale;
		yield return StartCoroutine (Vector3Easing.ScaleTo (transform, scale * 1.25f, 0.15f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine (Vector3Easing.ScaleTo (transform, Vector3.zero, 0.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
	}



}
