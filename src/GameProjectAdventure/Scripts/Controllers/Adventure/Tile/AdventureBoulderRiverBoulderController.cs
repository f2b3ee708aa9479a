/*
 * Tells the tile controller when an object named exactly "Bug" enters this boulder's trigger.
 */
using UnityEngine;

public class AdventureBoulderRiverBoulderController : AdventureBoulderController {

    public AdventureBoulderRiverTileController TileController;

    private void OnTriggerEnter(Collider other) {
        if (other.name == "Bug") {
            TileController.BoulderApproached();
        }
    }

}
