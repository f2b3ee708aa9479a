/*
 * Boards the bug onto the boat when an actor enters this trigger. The trigger's own collider is
 * switched off so boarding runs only once, player control is frozen, and the Dragonfly is called
 * in. The bug walks along "LoadPath" to the boat, is parented to it and straightened, and then the
 * boat is enabled for steering.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureRiverRideDockStartController : MonoBehaviour {
	public AdventureRiverRideTileController TileController;

	void OnTriggerEnter(Collider other) {
		ActorController bug = other.GetComponent(typeof(ActorController)) as ActorController;
		if (bug == null) return;
		StartCoroutine(load(bug));
	}
	
	IEnumerator load(ActorController bug) {
		collider.enabled = false;
		TileController.GameController.Bug.IsEnabled = false;
		StartCoroutine(TileController.Boat.DragonflyEnter());
		yield return null;
		bug.StartMoving();

		PathController EntryPath = transform.FindChild("LoadPath").GetComponent<PathController>();
		// Moves the path point onto the boat's current position, so the walk ends wherever the
		// boat has drifted.
		EntryPath.transform.FindChild("Point1").position = TileController.Boat.transform.position;
		Vector3[] path = EntryPath.Path(bug.transform.position, -50f);
		yield return StartCoroutine(Vector3Easing.MovePath(bug.transform, path, 1.5f));				
		// Parenting after the walk makes the bug ride with the boat; the end dock detaches it.
		bug.transform.parent = TileController.Boat.transform;
		yield return StartCoroutine(FloatEasing.RotateToLocal(bug.transform, 0f, 0.3f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		
		bug.StopMoving();
		// The boat can be steered only once the bug is seated.
		TileController.Boat.IsEnabled = true;
	}
}
