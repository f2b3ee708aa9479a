/*
 * Pops a bubble and its text into view, holds them, shrinks them away and then destroys its own
 * GameObject, so each instance is used up by one display. Awake stores the authored scales of the
 * "Bubble" and "Text" children as grow targets and deactivates the object. Show or ShowTowards
 * reactivates it and starts the matching coroutine. Both coroutines share isShowing, so a second
 * call made while one is running does nothing. ShowTowards also slides the whole object toward a
 * point and keeps pulsing the text while it holds.
 */
using UnityEngine;
using System.Collections;

public class ExclamationBubbleController : MonoBehaviour
{
	private bool isShowing;
	private Transform bubbleTransform;
	private Transform textTransform;
	
	private const float kGrowDuration = 0.25f;
	
	private Vector3 bubbleScale = Vector3.zero;
	private Vector3 textScale = Vector3.zero;
	
	private void Awake()
	{
		bubbleTransform = transform.FindChild("Bubble");
		// These authored scales are the targets the grow animations return to, because each
		// display first zeroes them.
		bubbleScale = bubbleTransform.localScale;
		
		textTransform = transform.FindChild("Text");
		textScale = textTransform.localScale;
		
		// Show and ShowTowards reactivate the object before starting their coroutine, because
		// Unity cannot start a coroutine on an inactive GameObject.
		gameObject.SetActive(false);
	}
	
	public void Show(float duration)
	{
		gameObject.SetActive(true);
		StartCoroutine(show(duration));
	}
	
	private IEnumerator show(float duration)
	{
		if (isShowing) {
			yield break;
		}
		
		isShowing = true;
		
		var position = transform.position;
		
		bubbleTransform.localScale = Vector3.zero;
		// Fixed z values keep the text one unit below the bubble on z whatever this object's own z
		// is, so their depth order never changes.
		bubbleTransform.position = new Vector3(position.x, position.y, -775);
		
		textTransform.localScale = Vector3.zero;
		textTransform.position = new Vector3(position.x, position.y, -776);
		
		// The bubble's grow is not awaited and runs alongside the text. The text overshoots to
		// 1.1x in 0.25 s and then settles over 0.125 s, giving a pop.
		StartCoroutine(Vector3Easing.ScaleTo(bubbleTransform, bubbleScale, kGrowDuration, 
			Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleTo(textTransform, textScale * 1.1f, 
			kGrowDuration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleTo(textTransform, textScale,
			0.125f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		
		yield return new WaitForSeconds(duration);
		
		StartCoroutine(Vector3Easing.ScaleTo(bubbleTransform, Vector3.zero,
			kGrowDuration, Vector3Easing.EaseTypeEnum.EaseInQuad));
		yield return StartCoroutine(Vector3Easing.ScaleTo(textTransform, Vector3.zero,
			kGrowDuration, Vector3Easing.EaseTypeEnum.EaseInQuad));
		
		isShowing = false;
		// Destroying the object ends the instance, so clearing isShowing only matters if the
		// coroutine is stopped before this point.
		Destroy(gameObject);
	}

	public void ShowTowards(float duration, Vector3 towardsPosition, float towardsDistance)
	{
		gameObject.SetActive(true);
		StartCoroutine(showTowards(duration, towardsPosition, towardsDistance));
	}

	private IEnumerator showTowards(float duration, Vector3 towardsPosition, float towardsDistance)
	{
		if (isShowing) {
			yield break;
		}
		
		isShowing = true;
		
		var position = transform.position;
		
		bubbleTransform.localScale = Vector3.zero;
		bubbleTransform.position = new Vector3(position.x, position.y, -775);
		
		textTransform.localScale = Vector3.zero;
		textTransform.position = new Vector3(position.x, position.y, -776);
		
		// Depth is ignored so the motion stays in the x/y plane. If the target has the same x and
		// y, the normalized offset is zero and the object does not move.
		var offset = towardsPosition - position;
		offset.z = 0;
		
		var direction = offset.normalized;
		
		// Example: from (0,0) toward (3,4) with distance 2, the direction is (0.6,0.8) and the end
		// point is (1.2,1.6).
		var endPosition = position + direction * towardsDistance;
		StartCoroutine(Vector3Easing.MoveTo(transform, endPosition, kGrowDuration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		
		StartCoroutine(Vector3Easing.ScaleTo(bubbleTransform, bubbleScale, kGrowDuration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleTo(textTransform, textScale * 1.1f, kGrowDuration,
		                                                  Vector3Easing.EaseTypeEnum.EaseOutQuad));
		
		// Each pulse adds 0.5 to time, so the pulse count is duration/0.5 rounded up: 1.0 gives
		// two pulses and 1.2 gives three. With a duration of zero or less there are no pulses, and
		// the text shrinks from its 1.1x overshoot.
		var time = 0.0f;
		while (time < duration) {
			yield return StartCoroutine(Vector3Easing.ScaleTo(textTransform, textScale,
			                                                  0.125f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
				
			yield return StartCoroutine(Vector3Easing.ScaleTo(textTransform, textScale * 1.1f,
			                                                  0.125f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			
			time += 0.5f;
		}
		
		StartCoroutine(Vector3Easing.ScaleTo(bubbleTransform, Vector3.zero,
			kGrowDuration, Vector3Easing.EaseTypeEnum.EaseInQuad));
		yield return StartCoroutine(Vector3Easing.ScaleTo(textTransform, Vector3.zero,
			kGrowDuration, Vector3Easing.EaseTypeEnum.EaseInQuad));
		
		isShowing = false;
		Destroy(gameObject);
	}
}
