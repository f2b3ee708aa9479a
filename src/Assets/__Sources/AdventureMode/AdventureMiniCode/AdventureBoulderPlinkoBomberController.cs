/*
 * When an object named "Bug" enters the trigger, this waits AttackDelay seconds while it stays in
 * range, then walks while turning to face it, stops, and blasts gas at it, calling the target's
 * Hit if the blast reports success. The trigger callbacks and the attack coroutine share
 * isInRange, which is rechecked after every wait, and isAttacking keeps a single attack running at
 * a time.
 */
using UnityEngine;
using System.Collections;

public class AdventureBoulderPlinkoBomberController : MonoBehaviour {
	private const float kTimeTilReset = 4f;

	bool isAttacking = false;
	bool isInRange = false;
	public float AttackDelay = 3f;
	public float TurnSpeed = 90f;

	void OnTriggerEnter(Collider other) {
		if (other.name != "Bug") {
			return;
		}
		
		isInRange = true;
		StartCoroutine(attack(other.transform));
	}
	
	void OnTriggerExit(Collider other) {
		if (other.name != "Bug") {
			return;
		}
		
		isInRange = false;
	}
	
	private IEnumerator attack(Transform target) {
		// Every trigger entry starts a new coroutine, so later ones exit here while an attack or
		// its cooldown is still running.
		if (isAttacking) {
			yield break;
		}
		
		isAttacking = true;
		
		float time = AttackDelay;
		// Leaving the trigger ends this countdown early, and the attack is then skipped.
		while ((time > 0) && isInRange) {
			time -= Time.deltaTime;
			yield return null;
		}
		
		if (isInRange) {
			WalkingBugController walkingBugController = this.GetComponent<WalkingBugController>();
			walkingBugController.WalkWithSpeed(1f);
			
			float angle = PathController.AngleBetween(transform.position, target.position) + 90f;
			// The turn time is the shortest angular gap divided by TurnSpeed: a 45 degree gap at
			// 90 degrees per second takes 0.5 s.
			float duration = Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.z, angle)) / TurnSpeed;
			yield return StartCoroutine(FloatEasing.RotateTo(transform, angle, duration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
			
			walkingBugController.StopWalking();
			// The target may have left during the turn, so range is checked again before blasting.
			if (isInRange) {
				BomberBugController bomberController = this.GetComponent<BomberBugController>();
				if (bomberController.BlastGas(target)) {
					ActorController actorController = target.GetComponent<ActorController>();
					actorController.Hit();
				}
			}
		}
		
		// The cooldown runs only while the target stays in range; otherwise the flag clears at
		// once so a re-entry can attack.
		if (isInRange) {
			yield return new WaitForSeconds(kTimeTilReset);
		}
		isAttacking = false;
	}
}
