/*
 * Forwards this object's collision-enter events to CollisionEnter subscribers. It also shows a
 * "Stars" child spinning at 180 degrees per second until HideStars clears the flag, after which
 * the coroutine hides the stars on its next frame.
 */
using UnityEngine;
using System.Collections;

public class BugHitController : MonoBehaviour
{
	private Transform starsTransform = null;
	private Renderer starsRenderer = null;
	private bool isShowingStars = false;
	
	public event System.Action<Collision> CollisionEnter;
	
	private void Awake()
	{
		starsTransform = transform.FindChild("Stars");
		starsRenderer = starsTransform.renderer;
		starsRenderer.enabled = false;
	}
	
	private void OnCollisionEnter(Collision collision)
	{
		if (CollisionEnter != null)
		{
			CollisionEnter(collision);
		}
	}

	public void ShowStars()
	{
		// Prevents a second spinning coroutine while stars are already showing.
		if (isShowingStars)
			return;
		StartCoroutine(showStars());
	}
	
	private IEnumerator showStars()
	{
		isShowingStars = true;
		starsRenderer.enabled = true;
		while(isShowingStars)
		{
			starsTransform.Rotate(0, 0, -180 * Time.deltaTime);
			yield return null;
		}
		starsRenderer.enabled = false;
	}
	
	public void HideStars()
	{
		isShowingStars = false;
	}
}
