/*
 * Turns a mosquito toward the player's boulder while the boulder is in range, then launches the
 * mosquito straight ahead as a solid collider. Entering the trigger sets the range flag and starts
 * the attack coroutine. Leaving the trigger clears the flag, which ends the aiming loop early and
 * cancels the launch at each later check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureBoulderRideMosquitoController : MonoBehaviour
{
    public float AttackDelay = 5f;
    public float AttackLockDelay = 1f;
    public float AttackSpeed = 2048f;

    /// <summary>
    /// Stops repeated trigger entries from starting overlapping attack coroutines.
    /// </summary>
    private bool isAttacking;
    private bool isInRange;

	private void OnTriggerEnter(Collider other)
	{
	    if (other.name !=AdventureBoulderRideTileController.kUserBoulderName)
	    {
	        return;
	    }
	    
	    isInRange = true;
	    StartCoroutine(attack(other.transform));
	}
	
	private void OnTriggerExit(Collider other)
	{
	    if (other.name != AdventureBoulderRideTileController.kUserBoulderName)
	    {
	        return;
	    }
	    
	    isInRange = false;
	}

    private IEnumerator attack(Transform target)
    {
        if (isAttacking)
        {
            yield break;
        }

        isAttacking = true;
        
        float time = AttackDelay;
        Vector3 angles = transform.eulerAngles;
        // Aims for up to AttackDelay seconds, and each frame closes 10% of the remaining angle to
        // the target.
        while (time > 0f && isInRange)
        {
            float angle = PathController.AngleBetween(transform.position, target.position) - 90f;
            angles.z = Mathf.LerpAngle(angles.z, angle, 0.1f);
            transform.eulerAngles = angles;
            time -= Time.deltaTime;
            yield return null;
        }

        if (isInRange && isInRange)
        {
            MosquitoBugController mosquitoController = GetComponent<MosquitoBugController>();
            mosquitoController.PrepareForAttack();

            yield return new WaitForSeconds(AttackLockDelay);

            if (isInRange)
            {
                mosquitoController.PuffAudio.Play();
                // Moves the mosquito up one level in the hierarchy, so it no longer follows its
                // immediate parent's transform while it flies.
                transform.parent = transform.parent.parent;
                // The boulder hit trigger checks for this name.
                gameObject.name = "MosquitoAttack";
				
                CapsuleCollider capsuleCollider = (CapsuleCollider)collider;
                // It stops being a trigger and becomes a solid capsule at a quarter of its radius.
                capsuleCollider.isTrigger = false;
                capsuleCollider.radius *= 0.25f;
             
                Vector3 fromPosition = transform.position;
                Vector3 toPosition = fromPosition + PathController.ProjectedOffset(angles.z + 90f, 4096f);
                // The flight is always 4096 units, so the default speed of 2048 gives a 2-second
                // flight.
                float duration = 4096f / AttackSpeed;
                yield return StartCoroutine(Vector3Easing.MoveTo(transform, toPosition, duration, Vector3Easing.EaseTypeEnum.EaseInQuad, null));
                
                Destroy(gameObject);
            }            
        }
        
        isAttacking = false;
    }
}
