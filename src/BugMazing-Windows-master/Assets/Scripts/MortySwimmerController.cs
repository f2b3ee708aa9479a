/*
 * Moves MortyTransform around inside this object's collider bounds on the x/y plane. Start reads
 * the bounds, places Morty at a random point and begins swim. swim loops forever: it picks a
 * target at least 512 units away and turns toward it at 45 degrees per second. It then follows a
 * jittered, smoothed path to the target at 50 units per second, facing its direction of travel.
 * isSwimming prevents a second loop, and OnEnable restarts the loop after disabling stops it.
 */
using UnityEngine;
using System.Collections;

// swims randomly around the area covered by this object's collider
public class MortySwimmerController : MonoBehaviour {
	public Transform MortyTransform;
	
	/// <summary>
	/// Stays true after disabling stops the coroutine; OnEnable clears it so swim can start again.
	/// </summary>
	private bool isSwimming;
		
	private Vector3 boundsBottomLeft = Vector3.zero;
	private Vector3 boundsSize = Vector3.zero;
	
	private Vector3 statePosition = Vector3.zero;
	
	private IEnumerator Start() {
		yield return null;
		yield return null;
		
		Bounds swimBounds = collider.bounds;
		boundsSize = swimBounds.size;
		boundsSize.z = 0;
		
		// Bottom-left corner of the bounds, placed at Morty's own depth so movement stays in one
		// plane.
		boundsBottomLeft = swimBounds.center - (boundsSize * 0.5f);
		boundsBottomLeft.z = MortyTransform.position.z;
		
		statePosition = boundsBottomLeft;
		statePosition.x += Random.Range(0, boundsSize.x);
		statePosition.y += Random.Range(0, boundsSize.y);
		MortyTransform.position = statePosition;
		
		StartCoroutine(swim());
	}

	private void OnEnable() {
		if(isSwimming) {
			isSwimming = false;
			StartCoroutine(swim());
		}
	}
	
	private IEnumerator swim() {
		if(isSwimming)
			yield break;
		
		isSwimming = true;
		
		while(true) {
			// free roam
			Vector3 nextPosition = boundsBottomLeft;
			// The bounds must hold two points at least 512 apart, or this loop does not end.
			do {
				nextPosition = boundsBottomLeft;
				nextPosition.x += Random.Range(0, boundsSize.x);
				nextPosition.y += Random.Range(0, boundsSize.y);
			} while((statePosition - nextPosition).magnitude < 512);
			
			float fromAngle = MortyTransform.eulerAngles.z;
			float toAngle = PathController.AngleBetween(statePosition, nextPosition) - 90;
			// For example, a 90 degree difference takes 2 s; the shortest turn direction is used.
			float turnDuration = Mathf.Abs(Mathf.DeltaAngle(fromAngle, toAngle)) / 45f;
			yield return StartCoroutine(FloatEasing.RotateTo(MortyTransform, toAngle, turnDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
			
			float distance = PathController.DistanceBetween(nextPosition, statePosition);
			Vector3 direction = (nextPosition - statePosition).normalized;
			direction.z = 0;
			
			// For example, a distance of 700 gives 4 segments of 175, with points at 0, 175, 350
			// and 525. Only the inner points get an integer jitter from -20 to 19.
			int segmentCount = Mathf.FloorToInt(distance / 200f) + 1;
			float segmentLength = distance / segmentCount;
			
			Vector3[] path = new Vector3[segmentCount];
			for(int i=0;i<segmentCount;i++) {
				path[i] = statePosition + (direction * (segmentLength * (i)));
				if(i > 0 && i < segmentCount-1) {
					path[i].x += Random.Range(-20, 20);
					path[i].y += Random.Range(-20, 20);
				}
			}
			
			path = PathController.EqualizeBezierPath(path, 50f);
			path = PathController.ModifyPath(path, 0, path.Length-1, true, true);
			
			distance = PathController.PathLength(path);
			float velocity = 50f;
			float duration = distance / velocity;
			float time = 0.000001f;
			
			Vector3 lastPosition = statePosition;
			while(time < 1f) {
				// Each frame advances by the elapsed share of the whole duration, and clamping
				// ends the loop exactly at 1.
				time = Mathf.Clamp01(time + Time.deltaTime / duration);
				Vector3 position = Vector3Easing.InterpolatePath(path, time);
				MortyTransform.position = position;
				MortyTransform.eulerAngles = new Vector3(0f, 0f, PathController.AngleBetween(lastPosition, position) - 90);
				lastPosition = position;
				yield return null;
			}
			
			// The next leg starts from where Morty actually stopped.
			statePosition = MortyTransform.position;
		}
	}
}
