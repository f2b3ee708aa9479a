using UnityEngine;

// DESCRIPTION:
// Instructs the Bug to wake up.
public class BugSleepZoneController : MonoBehaviour {

	public BugSleepController Actor;

	public bool IsWakeZone;

	void OnTriggerEnter(Collider other) {

		// Ignore colliders that aren't the bug.
		ActorController actorController = other.GetComponent<ActorController>();
		if (actorController == null) return;

		// Send wake/sleep signals to main controller
		if (this.Actor != null) {
			if (this.IsWakeZone) {
				this.Actor.ZoneWake();
			} else {
				this.Actor.ZoneDisturb();
			}
		}

	}

}
