/*
 * Passes each trigger contact by an object carrying an ActorController to the rock controller's
 * Hit coroutine.
 */
using UnityEngine;

public class MosquitoRockAttackHitController : MonoBehaviour {
	public MosquitoRockController RockController;

	void OnTriggerEnter(Collider other) {
		ActorController bug = other.GetComponent<ActorController>();
		if (bug != null) {
			StartCoroutine(RockController.Hit(bug));
		}
	}
}
