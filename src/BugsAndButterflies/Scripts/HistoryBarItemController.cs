/*
 * The shared pop-in and shrink-out animations that the history bar runs on its value and spacer
 * entries.
 */
using UnityEngine;
using System.Collections;

public class HistoryBarItemController : MonoBehaviour
{
	public IEnumerator Show(float delayDuration)
	{
		transform.localScale = Vector3.zero;
		
		yield return new WaitForSeconds(delayDuration);
		// Overshoots to 1.1 over 0.25 seconds, then settles at 1 over 0.1 seconds.
		yield return StartCoroutine(Vector3Easing.ScaleTo(transform, new Vector3(1.1f, 1.1f, 1.1f), 0.25f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleTo(transform, new Vector3(1.0f, 1.0f, 1.0f), 0.10f, Vector3Easing.EaseTypeEnum.EaseInQuad));
	}
	public IEnumerator Remove(float delayDuration)
	{
		yield return new WaitForSeconds(delayDuration);
		// Shrinks to zero before destroying, so the object stays in the scene during the delay and
		// the shrink.
		yield return StartCoroutine(Vector3Easing.ScaleTo(transform, Vector3.zero, 0.25f, Vector3Easing.EaseTypeEnum.Linear));
		Destroy(gameObject);
	}
}
