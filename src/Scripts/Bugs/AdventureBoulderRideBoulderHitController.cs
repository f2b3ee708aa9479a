/*
 * Passes a trigger hit from an object named "MosquitoAttack" to the tile controller's hit
 * coroutine.
 */
using UnityEngine;

public class AdventureBoulderRideBoulderHitController : MonoBehaviour
{
    public AdventureBoulderRideTileController TileController;

	private void OnTriggerEnter(Collider other)
	{
	    if (other.name != "MosquitoAttack")
	    {
	        return;
	    }
	    
	    StartCoroutine(TileController.HitByMosquito());
	}
}
