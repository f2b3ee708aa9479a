using UnityEngine;

// A plant of the maze's scenery whose "Upper" part (petals, cap, cactus) stands above the ground: as the camera
// moves it drifts away from the camera's centre by ParallaxFactor of its distance, through the ParallaxManager.
public class EnvironmentFlowerController : MonoBehaviour, ParallaxController
{
	private const float kDefaultParallaxFactor = 0.1f;

	public ParallaxManager DefaultParallaxManager;
	public float ParallaxFactor = kDefaultParallaxFactor;

	protected bool isInitialized;

	private ParallaxManager parallaxManager;
	private Transform upperTransform;
	private Vector3 upperLocalPosition;

	// subclasses lay out their parts first, then call this
	protected virtual void initialize()
	{
		upperTransform = transform.FindChild("Upper");
		upperLocalPosition = upperTransform.localPosition;
		isInitialized = true;
	}

	void OnDestroy()
	{
		ParallaxManager = null;
	}

	public void UpdateParallax(Vector3 cameraPosition, float cameraZoom)
	{
		var position = transform.TransformPoint(upperLocalPosition);
		var offset = (position - cameraPosition) * ParallaxFactor;
		offset.z = 0f;
		upperTransform.position = position + offset;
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
