/*
 * Drives a guard bug. It moves the object along a path at a constant Speed with pauses, and while
 * tracking it raycasts toward a target now and then to raise OnSighted when the target is within
 * distance and inside the view cone. A fan-shaped sight line is drawn with Vectrosity only while
 * tracking, and changing SightDistance or SightAngle rebuilds it. Patrolling and tracking run as
 * coroutines that share flags: isPatrolling stops an earlier patrol, isPaused freezes both
 * movement progress and sight checks, and isTracking controls the sight line and the raycast loop.
 */
using UnityEngine;
using System.Collections;

public class BugGuardController : MonoBehaviour
{
	public Material LineMaterial = null;
	
	private Transform transformRef = null;
	/// <summary>
	/// Used by the patrol coroutine to start auto-walking and auto-facing; assumes a
	/// WalkingBugController on the same object.
	/// </summary>
	private WalkingBugController bugController = null;
	
	private bool isTracking = false;
	private bool isPatrolling = false;
	private bool isPaused = false;
	
	public float Speed = 400.0f;
	public float PauseDuration = 0.5f;
	
	private float sightDistance = 600.0f;
	public float SightDistance
	{
		get { return sightDistance; }
		set
		{
			// An equal value skips the rebuild, so the line is recreated only when the value
			// changes.
			if (sightDistance == value)
				return;
			sightDistance = value;
			updateSightLines();
		}
	}
	
	private float sightAngle = 25.0f;
	public float SightAngle
	{
		get { return sightAngle; }
		set
		{
			if (sightAngle == value)
				return;
			sightAngle = value;
			updateSightLines();
		}
	}
	
	private Vectrosity.VectorLine sightLine = null;
	
	private void Awake()
	{
		transformRef = transform;
		bugController = GetComponent<WalkingBugController>();
		// isTracking is still false here, so this only ensures no line exists.
		updateSightLines();
	}
	
	private void OnDisable()
	{
		isTracking = false;
		if (sightLine != null)
		{
			Vectrosity.VectorLine.Destroy(ref sightLine);
			sightLine = null;
		}
	}
	
	private void updateSightLines()
	{
		if (sightLine != null)
		{
			Vectrosity.VectorLine.Destroy(ref sightLine);
			sightLine = null;
		}
		
		// The sight line exists only while tracking; the old line was already destroyed above.
		if (!isTracking)
			return;
		
		// Five rim points from +sightAngle to −sightAngle around 90°, which is the facing
		// direction used in track. Example: with sightAngle 25 they sit at 115°, 102.5°, 90°,
		// 77.5° and 65°.
		Vector3 prediction1 = PathController.ProjectedOffset(sightAngle + 90, sightDistance);
		prediction1.z = 5.0f;
		
		Vector3 prediction2 = PathController.ProjectedOffset(sightAngle*0.5f + 90, sightDistance);
		prediction2.z = 5.0f;
		
		Vector3 prediction3 = PathController.ProjectedOffset(90, sightDistance);
		prediction3.z = 5.0f;
		
		Vector3 prediction4 = PathController.ProjectedOffset(-sightAngle*0.5f + 90, sightDistance);
		prediction4.z = 5.0f;
		
		Vector3 prediction5 = PathController.ProjectedOffset(-sightAngle + 90, sightDistance);
		prediction5.z = 5.0f;

		var lineMargins = new System.Collections.Generic.List<Vector3>();
		lineMargins.Add(new Vector3(0, 0, 5));
		lineMargins.Add(prediction1);
		lineMargins.Add(prediction2);
		lineMargins.Add(prediction3);
		lineMargins.Add(prediction4);
		lineMargins.Add(prediction5);
		// Returns to the origin so the continuous line closes into a fan.
		lineMargins.Add(new Vector3(0, 0, 5));

		sightLine = new Vectrosity.VectorLine(
			"Sight",
			lineMargins.ToArray(),
			LineMaterial,
			3.0f,
			Vectrosity.LineType.Continuous,
			Vectrosity.Joins.Fill);
		// Points are local offsets, so the fan moves and turns with the guard.
		sightLine.drawTransform = transform;
		sightLine.textureScale = 1.0f;
		sightLine.Draw3D();
		sightLine.Draw3DAuto();
	}
	
	public event System.Action<BugGuardController> OnSighted;
	
	public void Patrol(Vector3[] path, bool loop)
	{
		StartCoroutine(patrol(path, loop));
	}
	
	public void Patrol(PathController path)
	{
		bool shouldLoop = path.Loop;
		Vector3[] movementPath = path.Path(-50.0f);
		
		StartCoroutine(patrol(movementPath, shouldLoop));
	}
	
	public void PausePatrolling()
	{
		isPaused = true;
	}
	
	public void ResumePatrolling()
	{
		isPaused = false;
	}
	
	private IEnumerator patrol(Vector3[] movementPath, bool loop)
	{
		// Clears the flag and yields a frame, giving an earlier patrol coroutine a frame in which
		// it sees false and leaves its loops.
		if (isPatrolling)
		{
			isPatrolling = false;
			yield return null;
		}
		
		isPatrolling = true;
		isPaused = false;
		transform.position = movementPath[0];
		
		float length = PathController.PathLength(movementPath);
		// The time for one pass. Example: a path length of 1200 at Speed 400 takes 3 s.
		float duration = length / Speed;
		
		bugController.AutoWalk();
		bugController.AutoFace();
		
		while (isPatrolling)
		{
			float time = 0.0f;
			while ((time < 1.0f) && isPatrolling)
			{
				if (!isPaused)
				{
					// Clamp01 makes time reach exactly 1, so the pass ends on the last path point.
					// While paused, time stays frozen but the position is still rewritten.
					time = Mathf.Clamp01(time + Time.deltaTime/duration);
				}
				transform.position = Vector3Easing.InterpolatePath(movementPath, time);
				if (isPatrolling)
				{
					yield return null;
				}
			}
			
			// A non-looping path goes out, pauses, comes back along the same points, then pauses
			// again.
			if (!loop)
			{
				// Pause when reaching going end.
				time = 0.0f;
				while ((time < PauseDuration) && isPatrolling)
				{
					if (!isPaused)
					{
						time += Time.deltaTime;
					}
					if (isPatrolling)
					{
						yield return null;
					}
				}
				
				// Back.
				time = 0.0f;
				while ((time < 1.0f) && isPatrolling)
				{
					if (!isPaused)
					{
						time = Mathf.Clamp01(time + Time.deltaTime/duration);
					}
					transform.position = Vector3Easing.InterpolatePath(movementPath, 1.0f- time);
					if (isPatrolling)
					{
						yield return null;
					}
				}
			}
			
			if (!isPaused)
			{
				time = 0.0f;
			}
			while ((time < PauseDuration) && isPatrolling)
			{
				if (!isPaused)
				{
					time += Time.deltaTime;
				}
				if (isPatrolling)
				{
					yield return null;
				}
			}
		}
	}
	
	public void Track(Transform bug)
	{
		StartCoroutine(track(bug));
	}
	
	private IEnumerator track(Transform bug)
	{
		// A second Track call while already tracking is ignored.
		if (isTracking)
			yield break;
		
		isTracking = true;
		updateSightLines();
		
		while (isTracking)
		{
			if (!isPaused)
			{
				Vector3 guardPosition = transformRef.position;
				Vector3 direction = bug.transform.position - guardPosition;
				Ray ray = new Ray(guardPosition, direction);
				
				RaycastHit hit;
				// The ray has no length limit, so the first collider in the way decides; anything
				// in front of the target blocks the sighting.
				if (Physics.Raycast(ray, out hit) && (hit.distance <= SightDistance))
				{
					if (hit.transform.name == "Bug")
					{
						// Project onto 2d plane.
						Vector3 offset = hit.point - transform.position;
						
						// Compute angle from offset.
						float angleSight = Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg;
						// Adds 90° because the guard faces along its local up axis, matching the
						// 90° centre of the sight line.
						float angleFacing = transformRef.eulerAngles.z + 90;
						// Example: sight at 100°, facing at 80° gives a delta of 20, which is
						// within the default 25 and raises the event.
						float deltaAngle = Mathf.Abs(Mathf.DeltaAngle(angleSight, angleFacing));
						if (deltaAngle <= SightAngle)
						{
							if (OnSighted != null)
							{
								OnSighted(this);
							}
						}
					}
				}
			}
			
			const float kMinRaycastDuration = 0.1f;
			const float kMaxRaycastDuration = 0.2f;
			// Checks every 0.1–0.2 s. OnSighted fires on every check while the target stays
			// visible.
			var randomDuration = Random.Range(kMinRaycastDuration, kMaxRaycastDuration);
			yield return new WaitForSeconds(randomDuration);
		}
		
		// Runs after tracking stops; with isTracking false, this only removes the line.
		updateSightLines();
	}
}
