/*
 * Sets up a mushroom whose cap is the "Upper" child. Awake runs initialize if needed, then assigns
 * the parallax manager. initialize caches Upper and its sprite, applies the default cap type,
 * picks a random parallax factor and shifts Upper along z by it, and can spin the cap randomly.
 * The CapType setter changes the sprite, shadow and collider through the cached fields, so it
 * needs initialize to have run first.
 */
using UnityEngine;

public class ForestMushroomController : EnvironmentFlowerController, ParallaxController
{
	public enum CapTypeEnum
	{
		CapTypeManual,
		CapType1,
		CapType2,
		CapType3,
		CapType4,
		CapType5,
		CapTypeRandom
	}
	
	public CapTypeEnum DefaultCapType = CapTypeEnum.CapTypeRandom;
	public bool RandomRotate = false;
	public float MinParallaxFactor = 0.1f;
	public float MaxParallaxFactor = 0.15f;
	
	/// <summary>
	/// Starts at CapType1, so a default of CapType1 leaves the authored sprite untouched.
	/// </summary>
	protected CapTypeEnum capType = CapTypeEnum.CapType1;
	
	const float kParallaxZAdjustment = -50.0f;
	
	protected tk2dSprite sprite;
	protected Transform upper;
	
	protected override void initialize()
	{
		if (isInitialized) return;

		upper = transform.FindChild("Upper");
		sprite = upper.GetComponent<tk2dSprite>();
		
		CapType = DefaultCapType;
		
		float parallaxFactor = Random.Range(MinParallaxFactor, MaxParallaxFactor);
		ParallaxFactor = parallaxFactor;
		// For example, a factor of 0.12 gives 0.12 * -50 = -6 on z.
		upper.Translate(0.0f, 0.0f, parallaxFactor * kParallaxZAdjustment);
		
		if (RandomRotate) {
			// The integer overload of Random.Range excludes its maximum, so the angle is 0 to 359
			// degrees.
			upper.Rotate(0.0f, 0.0f, (float)Random.Range(0,360));
		}
		
		base.initialize();
	}
	
	void Awake()
	{
		if (! isInitialized) initialize();
		
		ParallaxManager = DefaultParallaxManager;
	}
	
	public CapTypeEnum CapType {
		get { return capType; }
		set {
			if (capType == value) return;
			
			capType = value;
			
			// Manual stores the value but leaves the sprite, shadow and collider as they are.
			if (capType == CapTypeEnum.CapTypeManual) return;
			
			CapTypeEnum capTypeToUse = capType;
			if (capTypeToUse == CapTypeEnum.CapTypeRandom) {
				// Gives 1 to 5 (CapType1 to CapType5). The roll happens on each assignment, and
				// capType itself stays CapTypeRandom.
				capTypeToUse = (CapTypeEnum)Random.Range(1, 6);
			}
			
			string sprite_name = "mushroom" + ((int)capTypeToUse).ToString();
			sprite.SetSprite(sprite_name);
			ShadowController shadow = upper.GetComponent<ShadowController>();
			shadow.ReinitializeShadow();
			
			// The radius follows the chosen cap, and CapType1 and CapType5 share a value. The cast
			// assumes a SphereCollider.
			if (upper.collider != null) {
				switch (capTypeToUse) {
				case CapTypeEnum.CapType1:
					((SphereCollider)upper.collider).radius = 146;
					break;
				case CapTypeEnum.CapType2:
					((SphereCollider)upper.collider).radius = 247;
					break;
				case CapTypeEnum.CapType3:
					((SphereCollider)upper.collider).radius = 256;
					break;
				case CapTypeEnum.CapType4:
					((SphereCollider)upper.collider).radius = 245;
					break;
				case CapTypeEnum.CapType5:
					((SphereCollider)upper.collider).radius = 146;
					break;
				}
			}
		}
	}
	
}
