/*
 * Starts the pen tile's BugEntered coroutine on this component whenever an actor enters the
 * trigger.
 */
using UnityEngine;

public class AdventureRolliePenEntryController : MonoBehaviour {
	public AdventureRolliePenTileController TileController;

	void OnTriggerEnter(Collider other) {
		ActorController bug = other.GetComponent(typeof(ActorController)) as ActorController;
		if (bug != null) {
			StartCoroutine(TileController.BugEntered());
		}
	}
}
