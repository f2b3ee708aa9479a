/*
 * Drives a mosquito that watches an actor, aims where the actor is predicted to be, flies through
 * that point, and is then destroyed. The zone trigger calls Track, which turns the mosquito toward
 * the actor for PreFireDuration. It then estimates the actor's speed from that displacement and
 * extrapolates PrepareDuration ahead. StopTracking, called when the zone is left, cancels the
 * strike if it comes before launch, and isFired limits the strike to a single launch.
 */
using System.Collections;
using System;
using UnityEngine;

public class MosquitoRockController : MonoBehaviour {

	public MosquitoBugController Mosquito;
	public Transform AttackZone;
	[HideInInspector] public AdventureMosquitoWaterTileController TileController;

	[HideInInspector] public float PreFireDuration = 0.15f;
	[HideInInspector] public float PrepareDuration = 0.15f;
	[HideInInspector] public float AttackSpeed = 1024f;

	private bool isTracking = false;
	private bool isFired = false;

	public void SetAttackPosition(Vector3 position) {
		AttackZone.position = position;
		Mosquito.transform.eulerAngles = new Vector3(0f, 0f, PathController.AngleBetween(transform.position, position) - 90);
	}

	public void AttackZoneEntered() {
		Mosquito.PrepareForAttack();
	}

	public IEnumerator Track(ActorController bug) {

		// Ignores further entries while a track is running or after the mosquito has launched.
		if (isTracking || isFired) {
			yield break;
		}

		isTracking = true;

		Transform mosquitoTransform = Mosquito.transform;
		Transform bugTransform = bug.transform;
		Vector3 mosquitoPosition = mosquitoTransform.position;
		float time = PreFireDuration;

		Vector3 trackStartPosition = bugTransform.position;
		while (time > 0f) {
			time -= Time.deltaTime;
			mosquitoTransform.eulerAngles = new Vector3(0f, 0f, PathController.AngleBetween(mosquitoPosition, bugTransform.position) - 90);
			yield return null;
		}
		Vector3 trackEndPosition = bugTransform.position;
		Vector3 trackOffset = trackEndPosition - trackStartPosition;
		trackOffset.z = 0f;

		Vector3 trackDirection = trackOffset.normalized;
		float trackSpeed = trackOffset.magnitude / PreFireDuration;

		// Example: a 6-unit move over the default 0.15 s gives a speed of 40, so the target is
		// placed 6 units beyond the last seen position.
		Vector3 predictedPosition = trackEndPosition + (trackDirection * (PrepareDuration * trackSpeed));
		predictedPosition.z = -60f;


		if (isTracking) {
			Mosquito.PrepareForAttack();
			yield return new WaitForSeconds(PrepareDuration);
		}

		if (isTracking) {
			isFired = true;
			float angleOfAttack = PathController.AngleBetween(mosquitoPosition, predictedPosition);
			float angleOfFlee = angleOfAttack + (UnityEngine.Random.value < 0.5f ? -5f : 5f);

			mosquitoTransform.eulerAngles = new Vector3(0, 0, angleOfAttack - 90f);
			// The start and end points are each repeated, and the path runs 4096 units past the
			// target, turned 5 degrees to a randomly chosen side.
			Vector3[] path = new Vector3[5] { mosquitoPosition, mosquitoPosition, predictedPosition, predictedPosition + PathController.ProjectedOffset(angleOfFlee, 4096f), predictedPosition + PathController.ProjectedOffset(angleOfFlee, 4096f) };
			path = PathController.EqualizeBezierPath(path, 200);
			path = PathController.ModifyPath(path, 0, path.Length - 1, true, true);

			Mosquito.AutoFace();
			TileController.AudioManager.Play("MosquitoFire");
			// At the default speed of 1024, the flight takes 4 seconds.
			float duration = 4096f / AttackSpeed;
			yield return StartCoroutine(Vector3Easing.MovePath(mosquitoTransform, path, duration, null));
			Destroy(Mosquito.gameObject);
		}
	}

	public IEnumerator Hit(ActorController bug) {
		bug.Hit();
		yield break;
	}

	public void StopTracking() {
		isTracking = false;
	}
}
