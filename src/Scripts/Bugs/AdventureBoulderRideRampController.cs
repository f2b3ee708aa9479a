/*
 * Places a ramp at a local position, forcing its depth to the ramp layer and moving its Ground
 * child, and any Boulder child, to fixed world depths.
 */
using UnityEngine;

public class AdventureBoulderRideRampController : MonoBehaviour
{
    public void SetLocalPosition(Vector3 position)
    {
        position.z = AdventureTileController.kEnvironmentRampZ;
        transform.localPosition = position;
        // Ground is required; only Boulder is optional.
        Transform groundTransform = transform.FindChild("Ground");
        groundTransform.position = new Vector3(groundTransform.position.x, groundTransform.position.y, -15f);
        Transform boulderTransform = transform.FindChild("Boulder");
        if (boulderTransform != null)
        {
            boulderTransform.position = new Vector3(boulderTransform.position.x, boulderTransform.position.y, AdventureTileController.kEnvironmentBoulderZ);
        }
    }
}
