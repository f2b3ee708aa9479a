/*
 * Plays an intro in which the helper flies in from offscreen toward the bug, sounds its horn, then
 * flies away and destroys this object. Wake does all the setup itself, including finding the
 * camera, so startPositions and flee both depend on Wake having run first. The approach comes from
 * the side of the screen away from the bug, along a smoothed curve timed at kSpeed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureHelperWakeController : MonoBehaviour
{
	public JesterBugController Jester;

	private AdventureGameController gameController;
	private CameraController cameraController;

	private Transform jesterTransform;

	private const float kSpeed = 1024.0f;
	private const float kOffscreenMargin = 250.0f;

	private void Awake()
	{
	}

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
	/// Callers waiting on this resume after the horn; the flight away runs on its own afterwards.
	/// </summary>
	public IEnumerator Wake()
	{
		Jester.gameObject.SetActive(true);

		jesterTransform = Jester.transform;
		gameController = FindObjectOfType<AdventureGameController>();
		cameraController = gameController.CameraController;

		Vector3 centerPosition = gameController.CameraController.transform.position;
		Vector3 bugPosition = gameController.Bug.transform.position;

		Vector3 offset = centerPosition - bugPosition;
		offset.z = 0.0f;
		Vector3 directionFromBugToCenter = offset.normalized;

		// When the bug sits exactly at the camera centre, normalizing gives zero, so a random
		// direction on the unit circle is used instead.
		if (directionFromBugToCenter == Vector3.zero)
		{
			float randomAngle = Random.value * 360.0f * Mathf.Deg2Rad;
			directionFromBugToCenter.x = Mathf.Cos(randomAngle);
			directionFromBugToCenter.y = Mathf.Sin(randomAngle);
		}

		Vector3[] path = new Vector3[3];
		// Looks 2048 units past the camera centre, on the far side from the bug, so the helper
		// appears from the edge opposite the bug.
		Vector3 distantStartPosition = centerPosition + directionFromBugToCenter * 2048.0f;
		path[0] = closestPosition(startPositions, distantStartPosition);
		path[1] = bugPosition + directionFromBugToCenter * 500.0f + new Vector3(Random.Range(0, 0), Random.Range(0, 0), 0.0f);
		path[2] = bugPosition + directionFromBugToCenter * 300.0f;

		// The z values are pinned only after the curve is smoothed, so every resampled point ends
		// up at -1200.
		path = PathController.EqualizeBezierPath(path, 100.0f);

		for (int i = 0; i < path.Length; i++)
		{
			path[i].z = -1200.0f;
		}

		float pathDistance = PathController.PathLength(path);
		// The duration follows the real curve length, keeping the speed the same as in the move
		// helper.
		float duration = pathDistance / kSpeed;

		jesterTransform.position = path[0];
		yield return StartCoroutine(Vector3Easing.MovePath(jesterTransform, path, duration, FloatEasing.EaseTypeEnum.EaseOutQuad));

		yield return new WaitForSeconds(0.25f);

		yield return StartCoroutine(Jester.PlayHorn());
		StartCoroutine(flee());
	}

	/// <summary>
	/// Keeps flying away from the camera centre in the helper's current direction. The flight lasts
	/// a fixed 1.5 seconds whatever the distance, and afterwards this controller's own game object
	/// is destroyed.
	/// </summary>
	private IEnumerator flee()
	{
		yield return new WaitForSeconds(0.25f);

		Vector3 direction = jesterTransform.position - cameraController.transform.position;
		direction.z = 0.0f;
		direction = direction.normalized;
		Vector3 endPosition = closestPosition(startPositions, jesterTransform.position + direction * 2048.0f * 1.5f);
		yield return StartCoroutine(Vector3Easing.MoveTo(jesterTransform, endPosition, 1.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));

		Destroy(gameObject);
	}
}
