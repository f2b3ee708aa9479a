/*
 * Flies a helper character in from beyond the screen edge, has it carry a given object to a target
 * point, then flies it back out. PickupAndMove runs the whole trip as one coroutine and guards it
 * with isBusy, so overlapping calls are dropped, not queued. Entry and exit points come from
 * startPositions, eight spots just outside the current camera edges, chosen by closestPosition.
 * Each leg's duration is its distance divided by kSpeed, so the helper moves at a steady pace
 * whatever the trip length. The helper's z is always pinned to -1200.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureHelperMoveController : MonoBehaviour
{
	public JesterBugController Jester;
	private bool isBusy = false;

	private const float kSpeed = 1024.0f;
	private const float kOffscreenMargin = 250.0f;

	private AdventureGameController gameController;
	private CameraController cameraController;

	private Transform jesterTransform;
	private GameObject jesterObject;
	private ParticleEmitter jesterParticle;

	/// <summary>
	/// Hides the helper until a carry starts and caches the camera from the game controller; it
	/// relies on one AdventureGameController being in the scene.
	/// </summary>
	private void Awake()
	{
		jesterTransform = Jester.transform;
		jesterObject = Jester.gameObject;
		jesterObject.SetActive(false);


		gameController = FindObjectOfType<AdventureGameController>();
		cameraController = gameController.CameraController;
	}

	/// <summary>
	/// Rebuilt on each read from the camera's current edges, so the eight points follow a moving
	/// camera. Each sits 250 units beyond an edge midpoint or corner.
	/// </summary>
	private Vector3[] startPositions
	{
		get
		{
			List<Vector3> startPositions = new List<Vector3>();
			startPositions.Add(cameraController.BottomCenter + new Vector3(0.0f, -kOffscreenMargin, 0.0f));
			startPositions.Add(cameraController.TopCenter + new Vector3(0.0f, kOffscreenMargin, 0.0f));
			startPositions.Add(cameraController.LeftCenter + new Vector3(-kOffscreenMargin, 0.0f, 0.0f));
			startPositions.Add(cameraController.RightCenter + new Vector3(kOffscreenMargin, 0.0f, 0.0f));
			startPositions.Add(cameraController.BottomLeft + new Vector3(-kOffscreenMargin, -kOffscreenMargin, 0.0f));
			startPositions.Add(cameraController.TopLeft + new Vector3(-kOffscreenMargin, kOffscreenMargin, 0.0f));
			startPositions.Add(cameraController.TopRight + new Vector3(kOffscreenMargin, kOffscreenMargin, 0.0f));
			startPositions.Add(cameraController.BottomRight + new Vector3(kOffscreenMargin, -kOffscreenMargin, 0.0f));
			return startPositions.ToArray();
		}
	}
	/// <summary>
	/// Linear search for the nearest point. -1 marks "nothing picked yet", which is safe because a
	/// distance is never negative. On a tie the earlier point wins, and an empty array returns
	/// Vector3.zero.
	/// </summary>
	private Vector3 closestPosition(Vector3[] positions, Vector3 position)
	{
		float closestDistance = -1.0f;
		Vector3 closestPosition = Vector3.zero;

		foreach (Vector3 startPosition in positions)
		{
			float distance = (startPosition - position).magnitude;
			if (distance < closestDistance || closestDistance == -1.0f)
			{
				closestDistance = distance;
				closestPosition = startPosition;
			}
		}
		return closestPosition;
	}

	/// <summary>
	/// Convenience overload that keeps the object's original parent and waits for the helper to
	/// leave before finishing.
	/// </summary>
	public IEnumerator PickupAndMove(Transform pickupTransform, Vector3 toPosition)
	{
		yield return StartCoroutine(PickupAndMove(pickupTransform, toPosition, true, true));
	}
	public IEnumerator PickupAndMove(Transform pickupTransform, Vector3 toPosition, bool persistParent, bool waitForHelperToClear)
	{
		// A call made while a carry is running ends at once and moves nothing.
		if (isBusy)
		{
			yield break;
		}
		isBusy = true;

		toPosition.z = -1200.0f;

		//..determine local vectors
		Vector3 fromPosition = pickupTransform.position;
		fromPosition.z = -1200.0f;

		Vector3 offset = toPosition - fromPosition;
		offset.z = 0.0f;

		// Mirrors the trip backwards so the helper arrives along the carry direction. For example,
		// a carry from (0,0) to (300,0) gives a projected entry of (-300,0), which then snaps to
		// the nearest offscreen spot.
		Vector3 projectedEntryPosition = fromPosition - offset;
		Vector3 entryPosition = closestPosition(startPositions, projectedEntryPosition);
		entryPosition.z = -1200.0f;

		//..enabled and position helper offscreen
		jesterObject.SetActive(true);
		jesterTransform.position = entryPosition;

		//..move to item
		float entryDistance = (entryPosition - fromPosition).magnitude;
		// A distance of 2048 units takes 2 seconds at kSpeed 1024.
		float entryDuration = entryDistance / kSpeed;
		yield return StartCoroutine(Vector3Easing.MoveTo(jesterTransform, fromPosition, entryDuration, Vector3Easing.EaseTypeEnum.EaseOutQuad));

		//..pickup item
		float pickupOriginalZ = pickupTransform.position.z;
		Transform pickupOriginalParent = pickupTransform.parent;
		pickupTransform.parent = jesterTransform;
		// The object is parented to the helper so it travels with it, placed 5 units deeper than
		// the helper's fixed z.
		pickupTransform.position = fromPosition + new Vector3(0.0f, 0.0f, 5.0f);

		//..emit some sparkles
		jesterParticle = jesterObject.GetComponentInChildren<ParticleEmitter>();
		jesterParticle.emit = true;

		//..carry item to destination
		float carryDistance = offset.magnitude;
		float carryDuration = carryDistance / kSpeed;
		yield return StartCoroutine(Vector3Easing.MoveTo(jesterTransform, toPosition, carryDuration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		jesterParticle.emit = false;

		//..drop item
		if (!persistParent)
		{
			// With persistParent false, the object ends up at the scene root instead of under its
			// old parent.
			pickupOriginalParent = null;
		}
		pickupTransform.parent = pickupOriginalParent;
		// The helper's z is used only while carrying; the object gets back the z it had before
		// pickup.
		pickupTransform.position = new Vector3(toPosition.x, toPosition.y, pickupOriginalZ);

		//..move helper off screen
		Vector3 projectedExitPosition = toPosition + offset;
		Vector3 exitPosition = closestPosition(startPositions, projectedExitPosition);
		exitPosition.z = -1200.0f;

		float exitDistance = (exitPosition - toPosition).magnitude;
		float exitDuration = exitDistance / kSpeed;

		//..sometimes we may want to wait for helper to exit before reporting helper is not busy
		if (waitForHelperToClear)
		{
			yield return StartCoroutine(exitHelper(jesterTransform, exitPosition, exitDuration));
		}
		else
		{
			// Without waiting, isBusy is cleared below while the helper is still flying out.
			StartCoroutine(exitHelper(jesterTransform, exitPosition, exitDuration));
		}

		//..done
		isBusy = false;
	}

	/// <summary>
	/// Disables the helper only after it reaches the offscreen point, which hides it until the next
	/// carry.
	/// </summary>
	private IEnumerator exitHelper(Transform jesterTransform, Vector3 exitPosition, float duration)
	{
		yield return StartCoroutine(Vector3Easing.MoveTo(jesterTransform, exitPosition, duration, Vector3Easing.EaseTypeEnum.EaseInQuad));
		jesterObject.SetActive(false);
	}
}
