/*
 * When the player's boulder enters this trigger, it tells the parent boulder to chase and then
 * destroys itself, so this fires once.
 */
using UnityEngine;

public class AdventureBoulderRideBoulderProximityController : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
	    if (other.name !=AdventureBoulderRideTileController.kUserBoulderName)
	    {
	        return;
	    }
	    
	    AdventureBoulderRideBoulderController controller = transform.parent.GetComponent<AdventureBoulderRideBoulderController>();
	    controller.Chase();
	    
	    Destroy(gameObject);
	}
}
