/*
 * Grows a chain of bubbles out from this object toward a point, carrying a display item on the
 * last bubble, and later shrinks them back. Awake records each bubble's authored scale and its
 * distance from the center, then zeroes the scales. show and hide are coroutines that coordinate
 * through isShowing and isHiding. Starting a hide clears isShowing, so a running show stops
 * waiting. Starting a show clears isHiding, so a running hide stops before it deactivates
 * anything. isVisible turns true only after show's stagger finishes and false only after a hide
 * completes.
 */
using UnityEngine;
using System.Collections;

public class WordBubbleController : MonoBehaviour
{
	public GameObject[] Bubbles;
	
	private bool isVisible;
	private bool isShowing;
	private bool isHiding;
	
	private Vector3[] bubbleScale;
	private float[] bubbleRadius;
	
	private GameObject displayItem;
	
	private Vector3 displayItemEulerAngles = Vector3.zero;
	private Vector3 displayItemLocalScale = Vector3.zero;
	
	private void Awake()
	{
		bubbleScale = new Vector3[Bubbles.Length];
		for (int i = 0; i < bubbleScale.Length; i++) {
			bubbleScale[i] = Bubbles[i].transform.localScale;
			Bubbles[i].transform.localScale = Vector3.zero;
		}
		
		bubbleRadius = new float[Bubbles.Length];
		for (int i = 0; i < bubbleRadius.Length; i++) {
			// Only the length of each authored offset is kept, and show later lays the bubbles
			// along its own direction at these radii.
			bubbleRadius[i] = Bubbles[i].transform.localPosition.magnitude;
		}
	}
	
	public bool IsVisible
	{
		get { return isVisible; }
	}
	
	public GameObject DisplayItem
	{
		get { return displayItem; }
		set
		{
			if (displayItem == value) {
				return;
			}
			
			// The widget owns its display item, so replacing it destroys the previous one.
			if (displayItem != null) {
				Destroy(displayItem);
			}
			
			displayItem = value;
			
			if (displayItem != null) {
				// The item's rotation and scale are saved so show can restore them. Until then it
				// sits at the last bubble with zero scale.
				displayItemEulerAngles = displayItem.transform.eulerAngles;
				displayItemLocalScale = displayItem.transform.localScale;
				displayItem.transform.parent = transform;
				displayItem.transform.localPosition = Bubbles[Bubbles.Length - 1].transform.localPosition;
				displayItem.transform.localScale = Vector3.zero;
			}
		}
	}
	
	public void Show(Vector3 towardsPosition, float duration)
	{
		StartCoroutine(show(towardsPosition, duration));
	}
	
	public void Show(Vector3 towardsPosition)
	{
		// A duration of zero means the bubble stays up until Hide is called.
		StartCoroutine(show(towardsPosition, 0.0f));
	}
	
	public void Hide()
	{
		StartCoroutine(hide());
	}
	
	private IEnumerator show(Vector3 towardsPosition, float duration)
	{
		// Without a display item, show does nothing. It also ignores calls while a show is
		// running.
		if (isShowing || displayItem == null) {
			yield break;
		}
		
		isShowing = true;
		isHiding = false;
		
		// With rotation cleared, local offsets line up with the world-space direction computed
		// below.
		transform.eulerAngles = Vector3.zero;
		
		
		for (var i = Bubbles.Length - 1; i >= 0 && isShowing; i--) {
			Bubbles[i].transform.localPosition = Vector3.zero;
			Bubbles[i].transform.localScale = Vector3.zero;
			Bubbles[i].SetActive(true);
		}
		
		if (displayItem != null) {
			displayItem.transform.localScale = Vector3.zero;
			displayItem.transform.localPosition = Vector3.zero;
			displayItem.transform.eulerAngles = displayItemEulerAngles;
			displayItem.SetActive(true);
		}
		
		var direction = towardsPosition - transform.position;
		direction.z = 0;
		// If the target has the same x and y as this object, the direction is zero and every
		// bubble stays at the center.
		direction.Normalize();
		
		for (int i = 0; i < Bubbles.Length; i++) {
			StartCoroutine(Vector3Easing.ScaleTo(Bubbles[i].transform, bubbleScale[i], 0.5f,
			                                     Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			
			// Example: bubble 2 with radius 1.5 and direction (1,0,0) goes to (1.5,0,0.02). Each
			// bubble steps 0.01 further on z.
			var position = direction * bubbleRadius[i] + new Vector3(0, 0, i * 0.01f);
			StartCoroutine(Vector3Easing.MoveToLocal(Bubbles[i].transform, position, 0.5f,
			                                         Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			
			if (i == Bubbles.Length - 1 && displayItem != null) {
				// The item sits 0.1 below the last bubble on z.
				position.z -= 0.1f;
				StartCoroutine(Vector3Easing.ScaleTo(displayItem.transform, displayItemLocalScale, 0.5f,
				                                     Vector3Easing.EaseTypeEnum.EaseInOutQuad));
				StartCoroutine(Vector3Easing.MoveToLocal(displayItem.transform, position, 0.5f,
				                                         Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			}
			
			if (isShowing) {
				// Bubbles start 0.1 s apart, and each ease lasts 0.5 s. So with three bubbles,
				// isVisible is set at 0.3 s while the last ease still runs until 0.7 s.
				yield return new WaitForSeconds(0.1f);
			}
		}
		
		if (isShowing) {
			isVisible = true;
		}
		
		if (isShowing && duration != 0.0f) {
			yield return new WaitForSeconds(duration);
			if (isShowing) {
				// The automatic hide runs as a separate coroutine, so this show coroutine can
				// finish and clear isShowing.
				StartCoroutine(hide());
			}
		}
		
		isShowing = false;
	}
	
	private IEnumerator hide()
	{
		if (isHiding) {
			yield break;
		}

		isHiding = true;
		isShowing = false;
		
		// Bubbles shrink in reverse order, with the item going along with the last bubble.
		for (int i = Bubbles.Length - 1; i >= 0 && isHiding; i--) {
			StartCoroutine(Vector3Easing.ScaleTo(Bubbles[i].transform, Vector3.zero, 0.5f,
			                                     Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			
			StartCoroutine(Vector3Easing.MoveToLocal(Bubbles[i].transform, Vector3.zero, 0.5f,
			                                         Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			
			if (i == Bubbles.Length - 1 && displayItem != null) {
				StartCoroutine(Vector3Easing.ScaleTo(displayItem.transform, Vector3.zero, 0.5f,
				                                     Vector3Easing.EaseTypeEnum.EaseInOutQuad));
				StartCoroutine(Vector3Easing.MoveToLocal(displayItem.transform, Vector3.zero, 0.5f,
				                                         Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			}
			
			if (isHiding) {
				yield return new WaitForSeconds(0.1f);
			}
		}
		
		if (isHiding) {
			// The extra 0.4 s plus the 0.1 s already waited adds up to the 0.5 s the last-started
			// ease needs to finish.
			yield return new WaitForSeconds(0.4f);
			// A show started during this wait clears isHiding, so the bubbles it is animating are
			// not deactivated.
			if (isHiding) {
				for (int i = Bubbles.Length - 1; i >= 0; i--) {
					Bubbles[i].SetActive(false);
				}
				
				if (displayItem != null) {
					displayItem.SetActive(false);
				}
			}
		}
		
		if (isHiding) {
			isVisible = false;
		}
		
		isHiding = false;
	}
}
