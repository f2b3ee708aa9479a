using UnityEngine;

// The drop shadow of a sprite: a dark copy of its tk2dSprite (the child "Shadow", made if the prefab has none)
// laid on the ground at an offset. A static shadow keeps its offset; the others, through a ParallaxManager, lean
// toward the camera's centre as the shadow of something raised above the ground would.
public class ShadowController : MonoBehaviour, ParallaxController
{
	private const string kShadowName = "Shadow";
	private const float kShadowDepth = 5f;
	private const float kParallaxFactor = 0.1f;
	private static readonly Color kShadowColor = new Color(0f, 0f, 0f, 0.35f);

	public bool IsStatic;
	public Vector3 StaticOffset = new Vector3(40f, -40f, 0f);

	private Transform shadow;
	private bool isEnabled = true;
	private ParallaxManager parallaxManager;

	void Awake()
	{
		ReinitializeShadow();
	}

	void OnDestroy()
	{
		ParallaxManager = null;
	}

	// copies the sprite as it is now (after SetSprite or a flip) into the shadow and lays it down again
	public void ReinitializeShadow()
	{
		if (shadow == null) shadow = transform.FindChild(kShadowName);
		if (shadow == null)
		{
			shadow = new GameObject(kShadowName).transform;
			shadow.parent = transform;
			shadow.localEulerAngles = Vector3.zero;
			shadow.localScale = Vector3.one;
			shadow.gameObject.AddComponent<tk2dSprite>();
		}

		var sprite = GetComponent<tk2dSprite>();
		var shadowSprite = shadow.GetComponent<tk2dSprite>();
		if (sprite != null && shadowSprite != null)
		{
			shadowSprite.Collection = sprite.Collection;
			shadowSprite.SetSprite(sprite.spriteId);
			shadowSprite.FlipX = sprite.FlipX;
			shadowSprite.FlipY = sprite.FlipY;
			shadowSprite.color = kShadowColor;
		}
		shadow.gameObject.SetActive(isEnabled);

		UpdateStaticShadow(StaticOffset);
		if (parallaxManager != null && !IsStatic) parallaxManager.ForceUpdate(this);
	}

	public bool IsEnabled
	{
		get { return isEnabled; }
		set
		{
			isEnabled = value;
			shadow.gameObject.SetActive(value);
		}
	}

	public void Show()
	{
		IsEnabled = true;
	}

	public void Hide()
	{
		IsEnabled = false;
	}

	// lays the shadow at `offset` from the sprite
	public void UpdateStaticShadow(Vector3 offset)
	{
		var position = transform.position + offset;
		position.z = transform.position.z + kShadowDepth;
		shadow.position = position;
	}

	public void UpdateShadow(Vector3 cameraPosition, float cameraZoom)
	{
		var offset = StaticOffset + (cameraPosition - transform.position) * kParallaxFactor;
		offset.z = 0f;
		UpdateStaticShadow(offset);
	}

	public void UpdateParallax(Vector3 cameraPosition, float cameraZoom)
	{
		if (!IsStatic) UpdateShadow(cameraPosition, cameraZoom);
	}

	public ParallaxManager ParallaxManager
	{
		get { return parallaxManager; }
		set
		{
			if (parallaxManager == value) return;
			if (parallaxManager != null) parallaxManager.Unregister(this);
			parallaxManager = value;
			if (parallaxManager != null) parallaxManager.Register(this);
		}
	}
}
