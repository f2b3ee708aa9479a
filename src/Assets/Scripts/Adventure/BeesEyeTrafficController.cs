/*
 * Passes every trigger contact on a traffic object to its tile controller's Hit.
 */
using UnityEngine;

public class BeesEyeTrafficController : MonoBehaviour {

    public AdventureBeesEyeTileController TileController;

    private void OnTriggerEnter(Collider other) {
        TileController.Hit(transform, other.transform);
    }

}
