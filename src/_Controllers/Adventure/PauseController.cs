/*
 * Base for pause buttons. It keeps the paused, visible and enabled flags and scales its transform
 * in and out. It starts at zero scale. Show pops it in with an overshoot, 1.2 then 0.9 then 1, and
 * enables it only when done. Hide grows it to 1.2, shrinks it to zero and disables it. Both use
 * ScaleToWithRealtime.
 */
using UnityEngine;
using System.Collections;

public class PauseController : MonoBehaviour 
{
	protected bool isPaused = false;
	protected bool isVisible = false;
	protected bool isEnabled = false;
	
	public void Awake()
	{
		transform.localScale = Vector3.zero;
	}
	
    public bool IsPaused { get { return isPaused; } }
    public bool IsVisible { get { return isVisible; } }
    public bool IsEnabled { get { return isEnabled; } set { isEnabled = value; } }

	public IEnumerator Show()
	{
		// show ourselves
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(transform, new Vector3(1.2f, 1.2f, 1.2f), 0.25f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(transform, new Vector3(0.9f, 0.9f, 0.9f), 0.2f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(transform, new Vector3(1f, 1f, 1f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInQuad));
		// Sets the scale to exactly 1 after the easing steps.
		transform.localScale = new Vector3(1, 1, 1);
		
		IsEnabled = true;
		isVisible = true;
	}
	
	public IEnumerator Hide()
	{
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(transform, new Vector3(1.2f, 1.2f, 1.2f), 0.15f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(transform, new Vector3(0, 0, 0), 0.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
		IsEnabled = false;
		isVisible = false;
	}
}
