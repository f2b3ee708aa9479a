/*
 * Drives a shadow sprite layer that drifts with the camera as parallax and fades in or out through
 * coroutines. Awake caches the transform and the layer's z, gives the layer a random quarter-turn
 * rotation, and works out a clamp bound from the camera size. UpdateParallax moves the layer by a
 * quarter of the camera offset, kept within that bound. Setting ParallaxManager moves the
 * registration from the old manager to the new one, and OnDisable clears it.
 */
using UnityEngine;
using System.Collections;

public class ShadowLayerController : MonoBehaviour, ParallaxController {
	
	public Transform SpriteLayer;
	public Transform[] Sprites;
	protected CameraController cameraController;
	
	protected Transform transformRef;
	protected float layerZ;
	
	protected ParallaxManager parallaxManager;
	protected Vector2 offsetConstraint = Vector2.zero;
	
	//-----------------------------------------------------
	// Init
	//-----------------------------------------------------
	void Awake()
	{
		transformRef = transform;
		layerZ = SpriteLayer.localPosition.z; 
		// The integer range gives 0 to 3, so the rotation is 0, 90, 180 or 270 degrees.
		SpriteLayer.Rotate(0, 0, Random.Range(0, 4) * 90);
		
		cameraController = Camera.main.GetComponent<CameraController>();
		Vector2 mazeSize = new Vector2(5120, 5120);
		
		// With a 1024 by 768 camera, this gives ((2560-512)*0.25, (2560-384)*0.25) = (512, 544).
		offsetConstraint = ((mazeSize * 0.5f) - new Vector2(cameraController.Width, cameraController.Height) * 0.5f) * 0.25f;
	}
	
	//-----------------------------------------------------
	// OnDisable
	//-----------------------------------------------------
	void OnDisable()
	{ 
		// Assigning null goes through the setter, which unregisters this layer from its current
		// manager.
		ParallaxManager = null;
	}
	
	//-----------------------------------------------------
	// OnTileFinished
	//-----------------------------------------------------
	virtual public void OnTileFinished()
	{ 
	}
	
	//-----------------------------------------------------
	// FadeOut
	//-----------------------------------------------------
	virtual public IEnumerator FadeOut(float duration)
	{
		// The fade starts from the first sprite's alpha, so Sprites must not be empty. Real time
		// makes the fade ignore timeScale.
		float startAlpha = Sprites[0].GetAlphaTK2D();
		float endAlpha = 0.0f;
		float startTime = Time.realtimeSinceStartup;
		float time = 0;
		while (time < 1.0f)
		{
			// This is progress from 0 to 1, so the last pass applies endAlpha exactly.
			time = Mathf.Clamp01((Time.realtimeSinceStartup - startTime) / duration);
			for (int i = 0; i < Sprites.Length; i++)
			{
				Sprites[i].SetAlphaTK2D(FloatEasing.easeOutQuad(startAlpha, endAlpha, time));
			}
			
			yield return null;
		}
		
		for (int i = 0; i < Sprites.Length; i++)
		{
			// Renderers are switched off once the sprites are fully transparent, and FadeIn turns
			// them back on before fading.
			Sprites[i].renderer.enabled = false;
		}
	}
	
	//-----------------------------------------------------
	// FadeIn
	//-----------------------------------------------------
	virtual public IEnumerator FadeIn(float duration)
	{
		for (int i = 0; i < Sprites.Length; i++)
		{
			Sprites[i].renderer.enabled = true;
		}
		
		float startAlpha = Sprites[0].GetAlphaTK2D();
		float endAlpha = 1.0f;
		float startTime = Time.realtimeSinceStartup;
		float time = 0;
		while (time < 1.0f)
		{
			time = Mathf.Clamp01((Time.realtimeSinceStartup - startTime) / duration);
			for (int i = 0; i < Sprites.Length; i++)
			{
				Sprites[i].SetAlphaTK2D(FloatEasing.easeInQuad(startAlpha, endAlpha, time));
			}
			
			yield return null;
		}
	}

	//-----------------------------------------------------
	// UpdateParallax
	//-----------------------------------------------------
	virtual public void UpdateParallax(Vector3 cameraPosition, float cameraZoom)
	{
		Vector3 offset = cameraPosition - transformRef.position;
		offset *= 0.25f;
		// Only x and y follow the camera; z stays at the layer's original depth.
		offset.z = layerZ;
		offset.x = Mathf.Clamp(offset.x, -offsetConstraint.x, offsetConstraint.x);
		offset.y = Mathf.Clamp(offset.y, -offsetConstraint.y, offsetConstraint.y);
		SpriteLayer.localPosition = offset;
	}
	
	/// <summary>
	/// Used to set the parallax manager.
	/// </summary>
	/// <value>The parallax manager.</value>
	public ParallaxManager ParallaxManager
	{
		get
		{
			return parallaxManager;
		}
		set
		{
			// The same-value check stops the layer from being registered twice with one manager.
			if (parallaxManager == value)
			{ 
				return;
			}
			
			if (parallaxManager != null)
			{ 
				parallaxManager.Unregister(this);
			}
			
			parallaxManager = value;
			
			if (parallaxManager != null)
			{ 
				parallaxManager.Register(this);
			}
		}
	}
}
