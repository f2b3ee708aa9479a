/*
 * When an object named "Bug" enters this boulder's trigger, tells the linked tile controller.
 */
using UnityEngine;

public class AdventureBoulderTrackBoulderController : AdventureBoulderController
{
	public AdventureBoulderTrackTileController TileController;

	void OnTriggerEnter(Collider other)
	{
		if (other.name == "Bug")
		{
			TileController.BoulderApproached();
		}
	}
}
