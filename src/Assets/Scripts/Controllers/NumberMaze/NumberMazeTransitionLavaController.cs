/*
 * Scrolls this object's material texture vertically while it is visible, in a direction picked at
 * random on Awake; visibility callbacks start the scroll coroutine and clear the flag that ends
 * it.
 */
using System;
using System.Collections;
using UnityEngine;

public class NumberMazeTransitionLavaController : MonoBehaviour
{
	private Material waterMaterial;
	private bool isVisible = false;
	private float direction = 1f;
	private Vector2 waterOffset = Vector2.zero;

	private void Awake()
	{
		direction = UnityEngine.Random.value < 0.5f ? -1 : 1;
		waterMaterial = renderer.material;
		waterOffset = waterMaterial.mainTextureOffset;
	}

	private void OnBecameVisible()
	{
		StartCoroutine(scroll());
	}

	private void OnBecameInvisible()
	{
		isVisible = false;
	}

	private IEnumerator scroll()
	{
		// A loop already running keeps it, so a repeat visibility event starts no second loop.
		if (isVisible)
		{
			yield break;
		}
		isVisible = true;

		while (isVisible)
		{
			// The modulo keeps the offset below 1 in size, e.g. 0.99 + 0.03 × 1 × 0.5 = 1.005
			// becomes 0.005.
			waterOffset.y = (waterOffset.y + 0.03f * direction * Time.deltaTime) % 1.0f;
		    waterMaterial.mainTextureOffset = waterOffset;

			if (isVisible)
			{
				yield return null;
			}
		}
	}
}
