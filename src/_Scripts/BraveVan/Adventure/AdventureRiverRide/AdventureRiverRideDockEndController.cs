/*
 * Docks the boat when it enters this trigger. The boat is parented to the dock and glided along a
 * curve to the "Landing" child while it turns to -90. Then the bug is detached, sent along
 * "UnloadPath", the Dragonfly leaves, and player control is returned only after the walk finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureRiverRideDockEndController : MonoBehaviour {
	public AdventureRiverRideTileController TileController;

	void OnTriggerEnter(Collider other) {
		AdventureRiverRideBoatController boatController = other.GetComponent<AdventureRiverRideBoatController>(); 
		if (boatController != null) {
			StartCoroutine(unload(boatController));
		}
	}

	IEnumerator unload(AdventureRiverRideBoatController boatController) {
		// Both positions are in the dock's local space, so the path suits MovePathLocal once the
		// boat is parented here.
		Vector3 boatPosition = transform.InverseTransformPoint(boatController.transform.position);
		Vector3 landingPosition = transform.FindChild("Landing").localPosition;
		landingPosition.z = boatPosition.z;
		// Halfway point with the landing's x, e.g. boat (0,100) and landing (200,300) give
		// (200,200), so the boat first lines up in x.
		Vector3 middlePosition = (boatPosition + landingPosition) * 0.5f;
		middlePosition.x = landingPosition.x;
		boatController.transform.parent = transform;
		
		Vector3[] path = {
			boatPosition,
			boatPosition,
			middlePosition,
			landingPosition,
			landingPosition
		};
		// Cuts touch steering and any drag for the whole docking ease.
		TileController.Boat.IsEnabled = false;
		TileController.Boat.rigidbody.isKinematic = true;
		StartCoroutine(FloatEasing.RotateToLocal(boatController.transform, -90f, 1.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		yield return StartCoroutine(Vector3Easing.MovePathLocal(boatController.transform, path, 2f));

		ActorController actorController = TileController.GameController.Bug.GetComponent<ActorController>();
		actorController.StartMoving();
		// The bug was parented to the boat when it boarded; detaching it leaves the boat behind.
		TileController.GameController.Bug.transform.parent = null;
		StartCoroutine(TileController.Boat.DragonflyLeave());
		StartCoroutine(NarrationController.Manager.GoodJob(0.25f));

		PathController UnloadPath = transform.FindChild("UnloadPath").GetComponent<PathController>();
		Vector3[] unloadPath = UnloadPath.Path(TileController.GameController.Bug.transform.position, -50f);
		yield return StartCoroutine(Vector3Easing.MovePath(TileController.GameController.Bug.transform, unloadPath, 1.5f));
		actorController.StopMoving();
		// Control returns only after the unload walk finishes.
		TileController.GameController.Bug.IsEnabled = true;
	}
}
