/*
 * Shows a shrinking bar that counts down. CountDown activates the object, resets Percent to 1 and
 * runs a coroutine that lowers Percent each frame from the remaining time and scrolls the bar
 * texture. When the time runs out, the coroutine raises OnExpired unless Cancel was called.
 */
using UnityEngine;
using System.Collections;

public class BlockTimerController : MonoBehaviour
{
	public event System.Action OnExpired;
	
	private bool isInitialized;
	private Transform barTransform;
	private Material barMaterial;
	
	private bool isCancelled;
	
	private float percent = 1.0f;
	
	public void Initialize()
	{
		if (isInitialized) {
			return;
		}
		
		barTransform = transform.FindChild("Bar");
		barMaterial = barTransform.renderer.material;
		
		isInitialized = true;
	}
	
	private void Awake()
	{
		Initialize();
	}
	
	public float Percent
	{
		get { return percent; }
		set
		{
			value = Mathf.Clamp01(value);
			if (percent == value) {
				return;
			}
			
			percent = value;
			
			// The width scales linearly: Percent 0.5 gives a bar 141.5 units wide, and a texture
			// scale of 0.5 keeps the texture from stretching.
			barTransform.localScale = new Vector3(283.0f * percent, 16, 1);
			barMaterial.mainTextureScale = new Vector2(percent, 1.0f);
		}
	}
	
	public void CountDown(float duration)
	{
		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive(true);
		}
		
		// Stopping earlier coroutines keeps a restart from running two countdowns at once.
		StopAllCoroutines();
		isCancelled = false;
		
		Percent = 1.0f;
		StartCoroutine(countDown(duration));
	}
	
	public void Cancel()
	{
		isCancelled = true;
		Percent = 0.0f;
	}
	
	private IEnumerator countDown(float duration)
	{
		var textureOffset = barMaterial.mainTextureOffset;
		
		var t = duration;
		while (t > 0 && !isCancelled) {
			t -= Time.deltaTime;
			
			Percent = t / duration;
			
			textureOffset.x = (textureOffset.x - Time.deltaTime * 0.2f) % 1.0f;
			barMaterial.mainTextureOffset = textureOffset;
			if (!isCancelled) {
				yield return null;
			}
		}
		
		if (!isCancelled && OnExpired != null) {
			OnExpired();
		}
	}
}
