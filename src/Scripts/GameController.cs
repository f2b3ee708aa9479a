using UnityEngine;

// The base of a scene's game controller: finds the game camera and initializes the scene once.
public class GameController : MonoBehaviour
{
	protected CameraController cameraController;

	private bool isInitialized = false;

	protected virtual void Awake()
	{
		Initialize();
	}

	// may be called before Awake by those that need the scene set up (the pause dialog's map)
	public void Initialize()
	{
		if (isInitialized) return;
		isInitialized = true;

		cameraController = Camera.main.GetComponent<CameraController>();
		initialize();
	}

	protected virtual void initialize()
	{
	}
}
