using UnityEngine;
using System.Collections;

/// <summary>
/// Startup scene: waits a frame, reinitialises the camera and loads "Main". It needs a
/// CameraController on this GameObject.
/// </summary>
public class LoaderIOSController : MonoBehaviour
{
	// Use this for initialization
	private IEnumerator Start()
	{
		// Wait one (rendering) frame.
		yield return null;

		// Reinitialize camera, forcing it to calcaulte ScreenSize / ScreenHeight.
		var cameraController = GetComponent<CameraController>();
		cameraController.ReinitializeCamera();
			
		// Load actual level.
		Application.LoadLevel("Main");
	}
}
