/*
 * Sends the tracked camera's position and zoom to each registered ParallaxController, but only
 * when the position has changed and the manager is not paused. Awake resolves the camera transform
 * and its CameraController, which Update and ForceUpdate read from. Register and Unregister
 * maintain the controller list. ForceUpdate either pushes the current camera state to every
 * controller or replays the last pushed state to one.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParallaxManager : MonoBehaviour
{
    /// <summary>
    /// The camera whose position changes will be tracked to update the managed ParallaxControllers
    /// </summary>
    public Camera TrackCamera;

    [HideInInspector]
    public Vector3 CameraPositionLast = Vector3.zero;

    [HideInInspector]
    public float CameraZoomLast = 1.0f;

    private List<ParallaxController> controllerList = new List<ParallaxController>(75);
    private Transform cameraTransform;
    private CameraController cameraController;

	private bool isPaused;

    // Use this for initialization
    void Awake()
    {
        // When no camera is assigned, Camera.main is used, and its object must carry the
        // CameraController.
        if (TrackCamera != null)
        {
            cameraTransform = TrackCamera.transform;
        }
        else
        {
            cameraTransform = Camera.main.transform;
        }
        cameraController = cameraTransform.GetComponent<CameraController>();
    }

	public bool IsPaused
	{
		get {return isPaused;}
		set {isPaused = value;}
	}

    // Update is called once per frame
    public void Update()
    {
		if (!isPaused)
		{
	        Vector3 cameraPosition = cameraTransform.position;
	        // Only position is compared, so a zoom change with no movement is not sent to
	        // controllers.
	        if (cameraPosition.Equals(CameraPositionLast))
	        {
	            return;
	        }
	        float cameraZoom = cameraController.Zoom;

	        foreach(ParallaxController controller in controllerList)
	        {
	            controller.UpdateParallax(cameraPosition, cameraZoom);
	        }

	        // These cached values are what ForceUpdate(controller) replays.
	        CameraPositionLast = cameraPosition;
	        CameraZoomLast = cameraZoom;
		}
    }

    public void ForceUpdate()
    {
        Vector3 cameraPosition = cameraTransform.position;
        float cameraZoom = cameraController.Zoom;

        foreach (ParallaxController controller in controllerList)
        {
            controller.UpdateParallax(cameraPosition, cameraZoom);
        }

        CameraPositionLast = cameraPosition;
        CameraZoomLast = cameraZoom;
    }

    public void ForceUpdate(ParallaxController controller)
    {
        // Uses the cached state instead of the live camera, so that one controller lines up with
        // what the others last received. Before any update, that state is zero position and zoom
        // 1.
        controller.UpdateParallax(CameraPositionLast, CameraZoomLast);
    }

    public void Register(ParallaxController controller)
    {
        // Each controller is kept once, so it is not updated twice in one frame.
        if (!controllerList.Contains(controller))
        {
            controllerList.Add(controller);
        }
    }

    public void Unregister(ParallaxController controller)
    {
        controllerList.Remove(controller);
    }
}
