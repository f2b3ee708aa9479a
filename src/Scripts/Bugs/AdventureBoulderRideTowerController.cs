/*
 * Makes a tower's bug turn to face the player's boulder and walk automatically while the boulder
 * is inside the trigger. Entering starts tracking only if tracking is not already running. Exiting
 * clears the flag, which ends the loop and stops walking. Collisions with the boulder make the bug
 * show an exclamation, with a limit on how often.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureBoulderRideTowerController : MonoBehaviour
{
    public WalkingBugController Bug;
    private bool isTracking;
    /// <summary>
    /// It starts far in the past, so the first collision passes both elapsed-time checks.
    /// </summary>
    private float timeOfLastHit = -9999f;

    private void Awake()
    {
        
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isTracking)
        {
            return;
        }

        if (other.name == AdventureBoulderRideTileController.kUserBoulderName)
        {
            StartCoroutine(track(other.transform));
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!isTracking)
        {
            return;
        }

        if (other.name == AdventureBoulderRideTileController.kUserBoulderName)
        {
            isTracking = false;
        }
    }

    private IEnumerator track(Transform boulder)
    {
        if (isTracking)
        {
            yield break;
        }

        isTracking = true;
        Bug.StartAutoWalking();
        
        Transform towerTransform = transform;
        Transform bugTransform = Bug.transform;

        while (isTracking)
        {
            float toAngle = PathController.AngleBetween(towerTransform.position, boulder.position) - 90f;
            float fromAngle = bugTransform.eulerAngles.z;
            // The turn rate is scaled by frame time.
            bugTransform.eulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(fromAngle, toAngle, Time.deltaTime * 10f));
            yield return null;
        }

        Bug.StopAutoWalking();
    }

	private void OnCollisionEnter(Collision collision)
	{
	    if (collision.gameObject.name == AdventureBoulderRideTileController.kUserBoulderName)
	    {
	        float elapsed = Time.timeSinceLevelLoad - timeOfLastHit;
	        // The tower reacts at most once every 5 seconds, and the sound plays only after more
	        // than 10 seconds. For hits at 0s, 6s and 17s, the first and last play sound, and the
	        // middle one only shows the exclamation.
	        if (elapsed > 5f)
	        {
	            if (elapsed > 10f)
	            {
	                audio.Play();
	            }

	            timeOfLastHit = Time.timeSinceLevelLoad;

                ActorController actorController = Bug.GetComponent<ActorController>();
                actorController.EmitExclamation(1f, collision.transform.position, 150f);
	        }
	    }
	}
}
