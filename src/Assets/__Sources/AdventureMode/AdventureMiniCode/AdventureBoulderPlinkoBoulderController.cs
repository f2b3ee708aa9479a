/*
 * Pushes the boulder along a given direction with a constant force on every physics step once
 * Chase is called. Hitting a collider named "BarrierTop" shrinks it to zero over one second and
 * then destroys it.
 */
using UnityEngine;
using System.Collections;

public class AdventureBoulderPlinkoBoulderController : AdventureBoulderController {
	protected bool isChasing = false;
	protected bool isSelfDestructing = false;

	public float ChaseForce = 1500f;
	
	protected Vector3 targetDirection = Vector3.zero;
	
	void OnCollisionEnter(Collision collision) {
		if (collision.collider.name == "BarrierTop") {
			StartCoroutine(selfDestruct());
		}
	}
	
	private IEnumerator selfDestruct() {
		// Repeated collisions during the shrink would otherwise start overlapping shrink
		// coroutines.
		if (isSelfDestructing) {
			yield break;
		}
		
		isSelfDestructing = true;
		
		yield return StartCoroutine(Vector3Easing.ScaleTo(transform, Vector3.zero, 1f, Vector3Easing.EaseTypeEnum.EaseInQuad));
		Destroy(gameObject);
	}
	
	public void Chase(Vector3 direction) {
		targetDirection = direction;
		isChasing = true;
	}
	
	void FixedUpdate() {
		if (isChasing) {
			// The direction is not normalized, so its length scales the force: a unit direction
			// gives 1500.
			Vector3 force = targetDirection * ChaseForce;
			rigidbodyRef.AddForce(force);
		}
	}
}
