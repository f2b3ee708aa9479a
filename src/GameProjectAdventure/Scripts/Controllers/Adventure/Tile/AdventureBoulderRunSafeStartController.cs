/*
 * Starts the tile's attack when an actor leaves this safe zone's trigger, then destroys the zone
 * so it fires once.
 */
using UnityEngine;

public class AdventureBoulderRunSafeStartController : MonoBehaviour {

    public AdventureBoulderRunTileController TileController;

    private void OnTriggerExit(Collider other) {
        ActorController actor = other.GetComponent<ActorController>();
        if (actor != null) {
            TileController.Attack();
            Destroy(gameObject);
        }
    }

}
