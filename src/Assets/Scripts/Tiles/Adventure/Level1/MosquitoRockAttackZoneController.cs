/*
 * Starts the rock controller's tracking when an actor enters this trigger, and stops it when any
 * collider leaves.
 */
using UnityEngine;

public class MosquitoRockAttackZoneController : MonoBehaviour {
	public MosquitoRockController RockController;

	void OnTriggerEnter(Collider other) {
		ActorController bug = other.GetComponent<ActorController>();
		if (bug != null) {
			StartCoroutine(RockController.Track(bug));
		}
	}

	void OnTriggerExit(Collider other) {
		RockController.StopTracking();
	}
}
