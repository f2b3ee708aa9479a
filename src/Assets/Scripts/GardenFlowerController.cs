/*
 * Sets up a flower from two child groups: "Upper" for the petals and "Lower" for the leaves. Awake
 * runs initialize if needed, then assigns the parallax manager. initialize applies the default
 * petal and leaf sprites and places Upper in front of Lower using a random parallax factor. It
 * then cuts the leaf children down to a random count and can rotate and mirror them. The
 * PetalsType and LeavesType setters swap sprites by name, and they refresh shadows only once
 * isInitialized is set.
 */
using UnityEngine;

public class GardenFlowerController : EnvironmentFlowerController, ParallaxController
{
	public enum PetalsTypeEnum
	{
		PetalsTypeManual,
		PetalsType1,
		PetalsType2,
		PetalsType3,
		PetalsType4,
		PetalsType5,
		PetalsType6,
		PetalsType7,
		PetalsTypeRandom
	}
	
	public enum LeavesTypeEnum
	{
		LeavesTypeManual,
		LeavesType1,
		LeavesType2,
		LeavesTypeRandom
	}
	
	public PetalsTypeEnum DefaultPetalsType;
	public LeavesTypeEnum DefaultLeavesType;
	public bool RandomRotate = false;
	public int MinLeafCount = 2;
	public int MaxLeafCount = 4;
	public float MinParallaxFactor = 0.1f;
	public float MaxParallaxFactor = 0.18f;
	
	const float kParallaxZAdjustment = -50.0f;
	
	/// <summary>
	/// Both start at Type1, so a default of Type1 keeps the authored sprites.
	/// </summary>
	protected PetalsTypeEnum petalsType = PetalsTypeEnum.PetalsType1;
	protected LeavesTypeEnum leavesType = LeavesTypeEnum.LeavesType1;
	
	protected override void initialize()
	{
		if (isInitialized) return;
		
		// isInitialized is false here because of the check above, so these setters change sprites
		// without refreshing shadows.
		PetalsType = DefaultPetalsType;
		LeavesType = DefaultLeavesType;
		
		Transform upper = transform.FindChild("Upper");
		float parallaxFactor = Random.Range(MinParallaxFactor, MaxParallaxFactor);
		ParallaxFactor = parallaxFactor;
		// For example, a factor of 0.1 puts Upper at -100 - 5 = -105, in front of Lower at -5.
		upper.localPosition = new Vector3(0.0f, 0.0f, -100.0f + parallaxFactor * kParallaxZAdjustment);
		
		Transform lowerTransform = transform.FindChild("Lower");
		lowerTransform.localPosition = new Vector3(0.0f, 0.0f, -5.0f);
		int childCount = lowerTransform.childCount;
		
		Transform[] lowers = new Transform[childCount];
		for (int i = 0; i < childCount; ++i) {
			lowers[i] = lowerTransform.GetChild(i);
		}

		// The +1 makes MaxLeafCount inclusive, so the defaults give 2 to 4 leaves.
		int leafCount = Mathf.Clamp(Random.Range(MinLeafCount, MaxLeafCount + 1), 0, 99);
		// Removes leaves from the end. For example, with 5 children and leafCount 3, indices 4 and
		// 3 go. If there are fewer children than leafCount, none are removed.
		for (; childCount > leafCount; --childCount) {
			// Deactivating hides the leaf at once, since Destroy only takes effect at the end of
			// the frame.
			lowers[childCount - 1].gameObject.SetActive(false);
			Destroy(lowers[childCount - 1].gameObject);
		}
		
		if (RandomRotate) {
			lowerTransform.Rotate(0.0f, 0.0f, (float)Random.Range(0,360));
			upper.Rotate(0.0f, 0.0f, (float)Random.Range(0,360));
			// Spreads the leaves evenly. For example, 3 leaves sit near 0, 120 and 240 degrees,
			// each with up to ±20 degrees of jitter.
			float rotationSlice = 360.0f / childCount;
			for (int i = 0; i < childCount; ++i) {
				float rotation = rotationSlice * i + Random.Range(-20.0f, 20.0f);
				lowers[i].localEulerAngles = new Vector3(0.0f, 0.0f, rotation);
				if (Random.value < 0.5f) {
					lowers[i].GetComponent<tk2dSprite>().FlipX = true;
					// The shadow is rebuilt so it matches the flipped sprite.
					lowers[i].GetComponent<ShadowController>().ReinitializeShadow();
				}
			}
		}
		
		base.initialize();
	}
	
	void Awake()
	{
		if (! isInitialized) initialize();
		
		ParallaxManager = DefaultParallaxManager;
	}
	
	public PetalsTypeEnum PetalsType {
		get { return petalsType; }
		set {
			if (petalsType == value) return;
			
			petalsType = value;
			
			if (petalsType == PetalsTypeEnum.PetalsTypeManual) return;
			
			PetalsTypeEnum petalsTypeToUse = petalsType;
			if (petalsTypeToUse == PetalsTypeEnum.PetalsTypeRandom) {
				// Gives 1 to 7, and the roll happens on each assignment.
				petalsTypeToUse = (PetalsTypeEnum)Random.Range(1, 8);
			}
			
			string sprite_name = "flower" + ((int)petalsTypeToUse).ToString();
			Transform upper = transform.FindChild("Upper");
			upper.GetComponent<tk2dSprite>().SetSprite(sprite_name);
			if (isInitialized) {
				ShadowController shadow = upper.GetComponent<ShadowController>();
				shadow.ReinitializeShadow();
			}
		}
	}
	
	public LeavesTypeEnum LeavesType {
		get { return leavesType; }
		set {
			if (leavesType == value) return;
			
			leavesType = value;
			
			if (leavesType == LeavesTypeEnum.LeavesTypeManual) return;
			
			LeavesTypeEnum leavesTypeToUse = leavesType;
			if (leavesTypeToUse == LeavesTypeEnum.LeavesTypeRandom) {
				// Gives 1 or 2, so the name is "flower-leaf1" or "flower-leaf2".
				leavesTypeToUse = (LeavesTypeEnum)Random.Range(1, 3);
			}
			
			string sprite_name = "flower-leaf" + ((int)leavesTypeToUse).ToString();
			Transform lowerTransform = transform.FindChild("Lower");
			// Every sprite under Lower gets the same leaf sprite.
			tk2dSprite[] sprites = lowerTransform.GetComponentsInChildren<tk2dSprite>();
			foreach (tk2dSprite sprite in sprites) {
				sprite.SetSprite(sprite_name);
				if (isInitialized) {
					ShadowController shadow = sprite.GetComponent<ShadowController>();
					shadow.ReinitializeShadow();
				}
			}
		}
	}
	
}
