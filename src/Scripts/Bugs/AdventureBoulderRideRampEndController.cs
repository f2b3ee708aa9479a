/*
 * A ramp end that catches the player's boulder. When the boulder arrives, it raises OnLanding,
 * steers the boulder to the "Landing" child, waits for it to get close, then freezes the boulder
 * and raises OnLanded. CanLand switches the trigger collider on and off, so landings can be
 * blocked.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AdventureBoulderRideRampEndController : AdventureBoulderRideRampController
{
    public event Action OnLanding;
    public event Action OnLanded;

    public bool CanLand
    {
        get
        {
            return collider.enabled;
        }
        set
        {
            collider.enabled = value;
        }
    }

	private void OnTriggerEnter(Collider other)
	{
	    if (other.name != AdventureBoulderRideTileController.kUserBoulderName)
	    {
	        return;
	    }

	    StartCoroutine(land(other));
	}
	
	private IEnumerator land(Collider other)
	{
	    if (OnLanding != null)
	    {
	        OnLanding();
	    }
        
        AdventureBoulderRideUserBoulderController userBoulderController = other.GetComponent<AdventureBoulderRideUserBoulderController>();
        // Player control is turned off while the boulder is steered to the landing point.
        userBoulderController.IsEnabled = false;
        Transform landingTransform = this.transform.FindChild("Landing");
        userBoulderController.SetTarget(landingTransform);
        userBoulderController.Chase();
	    bool isLanded = false;
        
        float time = 0f;
        // The boulder counts as landed once it is within 10 units in the XY plane. Waiting gives
        // up after 5 seconds.
        while (!isLanded && time < 5f)
        {
            Vector3 offset = userBoulderController.transform.position - landingTransform.position;
            offset.z = 0f;
            float distance = offset.magnitude;
            isLanded = distance < 10f;
            time += Time.deltaTime;
            yield return null;
        }
        
        // The boulder is frozen whether or not the distance check succeeded.
        userBoulderController.rigidbody.velocity = Vector3.zero;
        userBoulderController.rigidbody.isKinematic = true;
        
        if (OnLanded != null)
        {
            OnLanded();
        }
	}
}
