/*
 * Steers a physics boat toward the player's finger and plays the arrival and departure of the
 * Dragonfly that pulls it. The touch handlers only record the one tracked touch's id and last
 * screen position. The moveTowardsTouch coroutine, started at the end of DragonflyEnter, reads
 * that shared state every physics step, pushes and turns the rigidbody toward it and adds the
 * river current. It runs until DragonflyLeave sets hasExitedBoat. IsEnabled switches physics and
 * touch subscription together, and OnEnable/OnDisable restore the subscription across
 * deactivation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureRiverRideBoatController : MonoBehaviour {
	/// <summary>
	/// Added to the rigidbody every physics step in moveTowardsTouch, whether or not a drag is
	/// active; the tile controller sets it from the level.
	/// </summary>
	public Vector3 CurrentForce = Vector3.zero;
	public AdventureRiverRideTileController TileController;
	public JesterDragonBugController Dragonfly;

	// Protected
	protected bool isTouchEnabled;
	/// <summary>
	/// Captured in OnDisable so that OnEnable resubscribes only if touch was subscribed before
	/// deactivation.
	/// </summary>
	protected bool wasTouchEnabled;
	protected bool dragIsActive;
	/// <summary>
	/// Stays -1 until the first drag; OnTouchEnded compares against it even when no drag is active.
	/// </summary>
	protected int dragTouchId = -1;
	protected Vector3 dragLastPositionScreen = Vector3.zero;

	private bool isEnabled = false;
	
	protected Camera cameraRef;
	protected Transform transformRef;
	
	protected bool hasEnteredBoat = false;
	protected bool hasExitedBoat = false;
	
	private void Awake() {
		cameraRef = Camera.main;
		transformRef = transform;

		// Kept hidden until DragonflyEnter positions and shows it.
		Dragonfly.gameObject.SetActive(false);
	}
	
	private void OnEnable() {
		if (wasTouchEnabled) {
			enableTouch();
		}
	}
	
	private void OnDisable() {
		wasTouchEnabled = isTouchEnabled;
		disableTouch();
	}
	
	public bool HasEntered {
		get { return hasEnteredBoat; }
	}
	
	public bool HasExited {
		get { return hasExitedBoat; }
	}
	
	/// <summary>
	/// The isTouchEnabled guard stops the same handlers being added twice, which would make each
	/// touch event run them twice.
	/// </summary>
	private void enableTouch() {
		if (!isTouchEnabled) {
	 		TouchManager.OnTouchStarted += OnTouchStarted;
			TouchManager.OnTouchMoved += OnTouchMoved;
			TouchManager.OnTouchEnded += OnTouchEnded;
			isTouchEnabled = true;
		}
	}
	
	private void disableTouch() {
		if (isTouchEnabled) {
			TouchManager.OnTouchStarted -= OnTouchStarted;
			TouchManager.OnTouchMoved -= OnTouchMoved;
			TouchManager.OnTouchEnded -= OnTouchEnded;
			isTouchEnabled = false;
		}
	}

	/// <summary>
	/// Making the boat non-kinematic and subscribing touch happen together. Disabling also drops
	/// any drag in progress, so steering stops at once. An unchanged value returns early and
	/// nothing is resubscribed.
	/// </summary>
	public bool IsEnabled {
		set {
			if (value == isEnabled) {
				return;
			}
			
			rigidbody.isKinematic = !(value);
			isEnabled = value;
			
			if (isEnabled) {
				enableTouch();
			}
			else {
				dragIsActive = false;
				disableTouch();
			}
		}
		
		get {
			return isEnabled;
		}
	}
	
	/// <summary>
	/// Steering only begins after the 1.5 s ease-in completes, because moveTowardsTouch is started
	/// after the yielded move.
	/// </summary>
	public IEnumerator DragonflyEnter() {
		hasEnteredBoat = true;

		Vector3 endPosition = Dragonfly.transform.localPosition;
		// Local z is -473 minus the boat's world z, e.g. boat z 100 gives -573; the start position
		// differs only by 2560 units lower in y.
		endPosition.z = -473f - transform.position.z;
		Vector3 startPosition = endPosition + new Vector3(0, -2560f, 0);
		Dragonfly.transform.localPosition = startPosition;
		Dragonfly.gameObject.SetActive(true);
		
		StartCoroutine(TileController.AudioManager.FadeInLoop("Propeller", 1.25f));
		yield return StartCoroutine(Vector3Easing.MoveToLocal(Dragonfly.transform, endPosition, 1.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		
		StartCoroutine(moveTowardsTouch());
	}
	
	/// <summary>
	/// Setting hasExitedBoat ends the moveTowardsTouch loop at its next step. The figure then rises
	/// 2560 units over 2.5 s while the propeller loop fades over 2.25 s, and it is hidden at the
	/// end.
	/// </summary>
	public IEnumerator DragonflyLeave() {
		hasExitedBoat = true;
		
		Vector3 startPosition = Dragonfly.transform.localPosition;
		Vector3 endPosition = startPosition + new Vector3(0, 2560f, 0);
		Dragonfly.transform.localPosition = startPosition;

		StartCoroutine(TileController.AudioManager.FadeOutLoop("Propeller", 2.25f));
		yield return StartCoroutine(Vector3Easing.MoveToLocal(Dragonfly.transform, endPosition, 2.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));

		TileController.AudioManager.StopLoop("Propeller");
		Dragonfly.gameObject.SetActive(false);
	}
		
	/// <summary>
	/// Only one finger steers: touches are ignored while the boat or game is disabled, while a drag
	/// is already tracked, or when GameController reports the touch hits UI.
	/// </summary>
	private void OnTouchStarted(TouchManagerTouch touch) {
		if (!isEnabled) return;
		if (TileController.GameController != null && !TileController.GameController.IsEnabled) return;
		if (dragIsActive) return;
		
		if (TileController.GameController != null && TileController.GameController.HitsUI(touch)) return;
		
		dragIsActive = true;
		dragTouchId = touch.id;
		dragLastPositionScreen = touch.lastPositionScreen;
	}

	/// <summary>
	/// Only the tracked touch updates the steering target; other fingers are ignored.
	/// </summary>
	private void OnTouchMoved(TouchManagerTouch touch) {
		if (TileController.GameController != null && !TileController.GameController.IsEnabled) return;

		if (dragIsActive && touch.id == dragTouchId) {
			dragLastPositionScreen = touch.lastPositionScreen;
		}
	} 
	
	/// <summary>
	/// isEnabled is not checked here, so a drag can still end after the boat is disabled.
	/// </summary>
	private void OnTouchEnded(TouchManagerTouch touch) {
		if (dragTouchId == touch.id) {
			dragIsActive = false;
		}
	}
	
	/// <summary>
	/// Runs once per physics step through WaitForFixedUpdate and keeps running even when no drag is
	/// active, because the current still has to push the boat.
	/// </summary>
	IEnumerator moveTowardsTouch() {
		bool wasDragActive = false;
		while (!hasExitedBoat) {
			if (dragIsActive) {
				wasDragActive = true;
				Vector3 boatPosition = transformRef.position;
				Vector3 touchPosition = cameraRef.ScreenToWorldPoint(dragLastPositionScreen);
				Vector3 offset = touchPosition - boatPosition;
				// Zeroing z keeps the force and the heading in the river's plane.
				offset.z = 0.0f;
				
				// The push has a constant magnitude of 300 whatever the distance; a touch exactly
				// on the boat normalizes to zero and adds no push.
				Vector3 force = offset.normalized * 300f;
				rigidbody.AddForce(force);
				
				float angleOfTouch = PathController.AngleOfVector(offset) - 90f;
				float angleCurrent = transformRef.eulerAngles.z;
				// Moves a fraction deltaTime/0.25 of the remaining angle per step, e.g. a 0.02 s
				// step turns 8% of the gap.
				float facingAngle = Mathf.LerpAngle(angleCurrent, angleOfTouch, Time.deltaTime / 0.25f);
				transformRef.eulerAngles = new Vector3(0, 0, facingAngle);
				
				float dragonflyAngle = Dragonfly.transform.localEulerAngles.z; 
				// Tilts the Dragonfly 1.5 times the gap between the touch direction and the boat's
				// heading, e.g. touch 30, heading 10: DeltaAngle gives -20, so the target is -30.
				float dragonflyDesiredAngle = Mathf.DeltaAngle(angleOfTouch, facingAngle) * 1.5f;
				float dragonflyFacingAngle = Mathf.LerpAngle(dragonflyAngle, dragonflyDesiredAngle, Time.deltaTime / 0.5f);
				Dragonfly.transform.localEulerAngles = new Vector3(0, 0, dragonflyFacingAngle);
				
				Vector3 angularVelocity = rigidbody.angularVelocity;
				// Damps spin from collisions so it does not fight the steering.
				angularVelocity.z = Mathf.Lerp(angularVelocity.z, 0, Time.deltaTime / 0.25f);
				rigidbody.angularVelocity = angularVelocity;
			}
			else {
				// Runs once per release and eases the Dragonfly back to 0 over 0.25 s.
				if (wasDragActive) {
					wasDragActive = false;
					StartCoroutine(FloatEasing.RotateToLocal(Dragonfly.transform, 0f, 0.25f, FloatEasing.EaseTypeEnum.Linear));
				}
			}
			rigidbody.AddForce(CurrentForce);
			yield return new WaitForFixedUpdate();
		}
	}
}
