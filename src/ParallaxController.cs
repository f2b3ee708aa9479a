/*
 * Contract for layers updated from camera position and zoom through a shared manager.
 */
using UnityEngine;

public interface ParallaxController
{
	ParallaxManager ParallaxManager { get; set; }
	void UpdateParallax(Vector3 cameraPosition, float cameraZoom);
}
