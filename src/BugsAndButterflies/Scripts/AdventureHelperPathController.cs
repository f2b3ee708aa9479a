/*
 * Flies the Jester character along a supplied path and drops randomly chosen crumb objects behind
 * it, leaving a visible trail while a separate music loop plays. ShowPath and TutorialShowPath
 * share the isBusy flag, so a call made while either one is running returns at once. Each run
 * clears old crumbs, pads the path, derives a flight time from its length at a fixed speed, flies
 * in, follows the path, and then flies off. During a panned run, input and camera tracking on the
 * game controller are switched off and then restored. Awake must run first because it caches the
 * camera and game controllers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureHelperPathController : MonoBehaviour
{
	public JesterBugController Jester;
	public GameObject[] CrumbPrefabs;
	/// <summary>
	/// Set for the whole of a ShowPath or TutorialShowPath run, so a second request during a run is
	/// dropped rather than queued.
	/// </summary>
	private bool isBusy = false;

	/// <summary>
	/// Travel speed in world units per second. A path 2048 units long takes 2048 / 1024 = 2
	/// seconds.
	/// </summary>
	private const float kSpeed = 1024.0f;
	/// <summary>
	/// Distance beyond each camera edge or corner, so the Jester enters and leaves out of view.
	/// </summary>
	private const float kOffscreenMargin = 250.0f;

	private AdventureGameController gameController;
	private CameraController cameraController;

	/// <summary>
	/// Parent of every crumb, so destroying it removes the whole trail at once.
	/// </summary>
	private Transform crumbTransform;

	private Transform jesterTransform;
	private GameObject jesterObject;
	private ParticleEmitter jesterParticle;

	private void Awake()
	{
		jesterTransform = Jester.transform;
		jesterObject = Jester.gameObject;
		// Hidden until a path is shown.
		jesterObject.SetActive(false);

		gameController = FindObjectOfType<AdventureGameController>();
		cameraController = gameController.CameraController;
	}

	/// <summary>
	/// Rebuilt on each read from the current camera edges, so the eight candidates follow the
	/// camera after it pans.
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
	/// Linear scan in which -1 marks "none yet", so the first candidate is always taken. Ties keep
	/// the earlier entry, and an empty array returns Vector3.zero.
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

	public IEnumerator ClearPath()
	{
		yield break;
	}

	// clear any existing path instantly
	public void ClearPathInstantly()
	{
		if (crumbTransform != null)
		{
			Destroy(crumbTransform.gameObject);
			crumbTransform = null;
		}
		// Always leaves a fresh, empty container parented to this object.
		crumbTransform = new GameObject("Crumbs").transform;
		crumbTransform.parent = transform;
	}

	/// <summary>
	/// Waits for the main music to fade out before fading the loop in. Callers start this without
	/// yielding, so the flight does not wait for it.
	/// </summary>
	IEnumerator musicPlay()
	{
		yield return StartCoroutine(MusicManager.Manager.FadeOutAndPauseAndWait());
		yield return StartCoroutine(gameController.AudioManager.FadeInLoop("JesterMusic", 1.0f));
	}
	IEnumerator musicStop()
	{
		yield return StartCoroutine(gameController.AudioManager.FadeOutLoop("JesterMusic", 1.0f));
		yield return StartCoroutine(MusicManager.Manager.FadeInAndResumeAndWait());
	}

	// show a path;  path should be in reverse order of travel
	public IEnumerator ShowPath(Vector3[] path, float pathZ, bool panCamera)
	{
		if (isBusy)
		{
			yield break;
		}
		isBusy = true;

		ClearPathInstantly();

		if (panCamera)
		{
			gameController.IsEnabled = false;
			gameController.IsTracking = false;
		}

		// show path

		StartCoroutine(musicPlay());

		// equalize the path so the bee has equal travel time along it,
		// regardless of node distribution

		path = PathController.EqualizeBezierPath(path, 25.0f);

		// force path Z

		for (int i = 0; i < path.Length; i++)
		{
			// The Jester flies at a fixed depth, while crumbs use pathZ instead.
			path[i].z = -1200.0f;
		}

		// extend path by repeating its end nodes
		Vector3[] beePath = new Vector3[path.Length + 2];
		for (int i = 0; i < path.Length; i++)
		{
			beePath[i + 1] = path[i];
		}
		// Padding: nodes A,B,C become A,A,B,C,C, so beePath[0] equals the first real node.
		beePath[0] = beePath[1];
		beePath[beePath.Length - 1] = beePath[beePath.Length - 2];

		// Sums the real segments only, because the padded copies add zero length. For a single
		// node the sum is 0, so Time.deltaTime / 0 is infinite, Clamp01 gives 1, and the loop runs
		// once.
		float pathDistance = 0.0f;
		for (int i = 0; i < path.Length - 1; i++)
		{
			pathDistance += (path[i] - path[i + 1]).magnitude;
		}
		float pathDuration = pathDistance / kSpeed;

		// Extends backward along the first segment to five times its length. With path[0]=(0,0)
		// and path[1]=(100,0) the result is (-500,0), which picks the nearest off-screen point on
		// the left.
		Vector3 projectedStartPosition = beePath[0] + (beePath[1] - beePath[2]) * 5.0f;
		Vector3 startPosition = closestPosition(startPositions, projectedStartPosition);

		if (panCamera)
		{
			gameController.IsEnabled = false;
		}

		// The depth is reset after the nearest-point search, which used the camera's own z.
		startPosition.z = -1200.0f;

		jesterObject.SetActive(true);
		jesterTransform.position = startPosition;
		jesterParticle = jesterObject.GetComponentInChildren<ParticleEmitter>();

		// fly to first node
		yield return StartCoroutine(Vector3Easing.MoveTo(jesterTransform, beePath[0], 1.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		// The particle trail runs only while the Jester follows the path.
		jesterParticle.emit = true;

		// fly path, dropping crumbs

		float time = 0.0f;
		float timeSinceDrop = 0.0f;

		while (time < 1.0f)
		{
			// Normalized progress, clamped so the final frame lands exactly on 1 and ends the
			// loop.
			time = Mathf.Clamp01(time + Time.deltaTime / pathDuration);
			jesterTransform.position = Vector3Easing.InterpolatePath(beePath, time);

			if (panCamera)
			{
				cameraController.SetPosition(jesterTransform.position);
			}

			timeSinceDrop += Time.deltaTime;
			// Crumbs are timed by frame time, not distance, with at most one per frame.
			if (timeSinceDrop > 0.25f)
			{
				timeSinceDrop = 0.0f;
				Vector3 position = jesterTransform.position;
				position.z = pathZ;

				// The integer Random.Range excludes its upper bound, so any prefab index can be
				// picked.
				var crumbPrefab = CrumbPrefabs[Random.Range(0, CrumbPrefabs.Length)];
				GameObject crumb = Instantiate(crumbPrefab) as GameObject;
				crumb.SetActive(true);
				crumb.transform.parent = crumbTransform;
				crumb.transform.position = position;
				// A whole-degree spin from 0 to 359.
				crumb.transform.Rotate(0.0f, 0.0f, Random.Range(0, 360));
			}
			yield return null;
		}
		jesterParticle.emit = false;

		// fly off screen

		if (panCamera)
		{
			// Mirrors the start projection, extending forward past the last node.
			Vector3 projectedEndPosition = beePath[beePath.Length - 1] + (beePath[beePath.Length - 2] - beePath[beePath.Length - 3]) * 5.0f;
			Vector3 endPosition = closestPosition(startPositions, projectedEndPosition);
			endPosition.z = -1200.0f;
			yield return StartCoroutine(Vector3Easing.MoveTo(jesterTransform, endPosition, 1.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		}
		else
		{
			// Without panning, the Jester flies radially away from the camera centre, 3072 units
			// over 1.5 seconds. Because z is zeroed after normalizing, the horizontal step can be
			// shorter than that.
			Vector3 direction = (jesterObject.transform.position - cameraController.transform.position).normalized;
			direction.z = 0.0f;
			Vector3 endPosition = jesterObject.transform.position + direction * 2048.0f * 1.5f;
			yield return StartCoroutine(Vector3Easing.MoveTo(jesterTransform, endPosition, 1.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		}
		jesterObject.SetActive(false);

		// Music is restored in parallel with the camera return.
		StartCoroutine(musicStop());

		// center camera

		if (panCamera)
		{
			// ConstrainPosition keeps the camera within its bounds at the node the flight began
			// from.
			Vector3 returnPosition = cameraController.ConstrainPosition(path[0]);
			yield return StartCoroutine(cameraController.MoveTo(returnPosition, kSpeed, Vector3Easing.EaseTypeEnum.EaseInOutQuad, 0.0f, false));
		}

		if (panCamera)
		{
			gameController.IsEnabled = true;
			gameController.IsTracking = true;
		}

		isBusy = false;
	}

	/// <summary>
	/// Tutorial variant that always pans the camera and starts from the Jester's current position.
	/// It skips equalizing the path and swapping the music.
	/// </summary>
	public IEnumerator TutorialShowPath(Vector3[] path, float pathZ)
	{
		if (isBusy)
		{
			yield break;
		}
		isBusy = true;

		ClearPathInstantly();

		gameController.IsTracking = false;

		// show path

		// force path Z

		for (int i = 0; i < path.Length; i++)
		{
			// Writes the depth directly into the caller's array.
			path[i].z = -1200.0f;
		}

		// extend path by repeating its end nodes
		Vector3[] beePath = new Vector3[path.Length + 2];
		for (int i = 0; i < path.Length; i++)
		{
			beePath[i + 1] = path[i];
		}
		beePath[0] = beePath[1];
		beePath[beePath.Length - 1] = beePath[beePath.Length - 2];

		float pathDistance = 0.0f;
		for (int i = 0; i < path.Length - 1; i++)
		{
			pathDistance += (path[i] - path[i + 1]).magnitude;
		}
		float pathDuration = pathDistance / kSpeed;

		// Uses the Jester's current position rather than an off-screen point.
		Vector3 startPosition = Jester.transform.position;

		gameController.IsEnabled = false;

		startPosition.z = -1200.0f;

		jesterObject.SetActive(true);
		jesterTransform.position = startPosition;
		jesterParticle = jesterObject.GetComponentInChildren<ParticleEmitter>();

		// fly to first node
		yield return StartCoroutine(Vector3Easing.MoveTo(jesterTransform, beePath[0], 1.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		jesterParticle.emit = true;

		// fly path, dropping crumbs

		float time = 0.0f;
		float timeSinceDrop = 0.0f;

		while (time < 1.0f)
		{
			time = Mathf.Clamp01(time + Time.deltaTime / pathDuration);
			jesterTransform.position = Vector3Easing.InterpolatePath(beePath, time);

			cameraController.SetPosition(jesterTransform.position);

			timeSinceDrop += Time.deltaTime;
			if (timeSinceDrop > 0.25f)
			{
				timeSinceDrop = 0.0f;
				Vector3 position = jesterTransform.position;
				position.z = pathZ;

				var crumbPrefab = CrumbPrefabs[Random.Range(0, CrumbPrefabs.Length)];
				GameObject crumb = Instantiate(crumbPrefab) as GameObject;
				crumb.SetActive(true);
				crumb.transform.parent = crumbTransform;
				crumb.transform.position = position;
				crumb.transform.Rotate(0.0f, 0.0f, Random.Range(0, 360));
			}
			yield return null;
		}
		jesterParticle.emit = false;

		// fly off screen

		Vector3 projectedEndPosition = beePath[beePath.Length - 1] + (beePath[beePath.Length - 2] - beePath[beePath.Length - 3]) * 5.0f;
		Vector3 endPosition = closestPosition(startPositions, projectedEndPosition);
		endPosition.z = -1200.0f;
		yield return StartCoroutine(Vector3Easing.MoveTo(jesterTransform, endPosition, 1.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		jesterObject.SetActive(false);

		// center camera

		yield return StartCoroutine(cameraController.MoveTo(path[0], kSpeed, Vector3Easing.EaseTypeEnum.EaseInOutQuad, 0.0f, false));

		// Only tracking is restored here, and IsEnabled stays false.
		gameController.IsTracking = true;

		isBusy = false;
	}
}
