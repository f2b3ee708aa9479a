/*
 * Sets up one randomized sunflower a single time. It picks a parallax factor, pushes the "Upper"
 * child back in z by that factor, and trims the "Lower" children down to a random leaf count. It
 * can also spin and flip the remaining leaves before base initialization runs. Awake then assigns
 * DefaultParallaxManager.
 */
using UnityEngine;

public class PraireSunflowerController : EnvironmentFlowerController, ParallaxController {

	private const float kParallaxZAdjustment = -50;

	public bool RandomRotate = false;
	public int MinLeafCount = 2;
	public int MaxLeafCount = 4;
	public float MinParallaxFactor = 0.1f;
	public float MaxParallaxFactor = 0.18f;

	protected override void initialize()
	{	
		if (isInitialized)
		{
			return;
		}
		
		Transform upperTransform = transform.FindChild("Upper");
		float parallaxFactor = Random.Range(MinParallaxFactor, MaxParallaxFactor);
		ParallaxFactor = parallaxFactor;
		// The z shift is the factor times -50, so a factor of 0.15 moves "Upper" by -7.5.
		upperTransform.Translate(0, 0, parallaxFactor * kParallaxZAdjustment);
		
		Transform lowerTransform = transform.FindChild("Lower");
        int childCount = lowerTransform.childCount;
        // Children are copied into an array before any are destroyed, and the removals are counted
        // in childCount.
        Transform[] children = new Transform[childCount];
        for (int i = 0; i < childCount; i++)
        {
			children[i] = lowerTransform.GetChild(i);
        }
		
		// The integer Random.Range excludes its upper bound, hence the +1, so the defaults give 2
		// to 4 leaves.
		int desiredLeafCount = Mathf.Clamp(Random.Range(MinLeafCount, MaxLeafCount + 1), 0, 99);
		while (childCount > desiredLeafCount)
		{
			// Deactivating first hides the leaf right away, since Destroy only takes effect at
			// frame end.
			children[childCount - 1].gameObject.SetActive(false);
			Destroy(children[childCount - 1].gameObject);
			childCount--;
		}
		
		if (RandomRotate)
		{
			lowerTransform.Rotate(0, 0, Random.Range(0, 360));
			upperTransform.Rotate(0, 0, Random.Range(0, 360));
			
			// Spacing uses the trimmed count, so 3 leaves are set 120 degrees apart, each with up
			// to 20 degrees of jitter.
			float spacing = (360.0f / childCount);
			for (int i = 0; i < childCount; i++)
			{
				float angle = spacing * i + Random.Range(-20f, 20f);
				children[i].localEulerAngles = new Vector3(0, 0, angle);
				
				if (Random.value < 0.5f)
				{
					children[i].GetComponent<tk2dSprite>().FlipX = true;
					// The shadow is rebuilt so it matches the flipped sprite.
					children[i].GetComponent<ShadowController>().ReinitializeShadow();
				}
			}
		}
		
		base.initialize();
	}
	
	void Awake()
	{
		if (isInitialized == false)
		{
			initialize();
		}
		
		ParallaxManager = DefaultParallaxManager;
	}
}
