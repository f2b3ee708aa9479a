#define DO_FINGER
using UnityEngine;
using System.Collections;

// DESCRIPTION:
// Makes the Bug move towards where the player has touched the screen.
public class BugTouchController : MonoBehaviour {
	
	/// <summary>
	/// Actor that wraps touch controller.
	/// </summary>
	public ActorController Actor;
	
	/// <summary>
	/// CONFIGURATION: "true" if bug should start the game accepting touches
	/// </summary>
	public bool DefaultIsEnabled;
	
	/// <summary>
	/// CONFIGURATION: Game controller that must be enabled to enable touches.
	/// </summary>
	public AdventureGameController GameController;
	
	/// <summary>
	/// PROPERTY: "true" if BugTouchController.Respond should be called when the bug is tapped.
	/// </summary>
	protected bool isEnabled;
	
	/// <summary>
	/// PROPERTY: "true" while a reaction or wake sequence blocks touches.
	/// </summary>
	protected bool isBusy;
	
	/// <summary>
	/// PROPERTY: Enables/disables this controller based on what enabled it
	/// </summary>
	protected bool isTouchEnabled;
	
	/// <summary>
	/// PROPERTY: Used by OnEnable to re-enable touches.
	/// </summary>
	protected bool wasTouchEnabled;
	
	/// <summary>
	/// PROPERTY: "true" if the controller should detect when the player stops, to trigger sleeping.
	/// </summary>
	protected bool canSleep;
	
	/// <summary>
	/// PROPERTY: "true" if BugTouchController.Idle has already been called.
	/// </summary>
	protected bool isIdle;
	
	/// <summary>
	/// PROPERTY: "true" if BugTouchController.Idle is complete (bug not playing voice overs or actions).
	/// </summary>
	protected bool isSleeping;
	
	/// <summary>
	/// "true" if the user touched the bug and is currently forcing him to walk around.
	/// </summary>
	protected bool dragIsActive;
	
	/// <summary>
	/// Touch ID of the drag finger.
	/// </summary>
	protected int dragTouchId = -1;
	
	/// <summary>
	/// Last known position of the drag finger
	/// </summary>
	protected Vector3 dragLastPositionScreen = Vector3.zero;
	
	/// <summary>
	/// Reference to Camera.main
	/// </summary>
	protected Camera cameraRef;
	
	/// <summary>
	/// Reference to this instance's transform
	/// </summary>
	protected Transform transformRef;
	
	/// <summary>
	/// The speed of the bug.
	/// </summary>
	protected float speed = 1000;	
	
	/// <summary>
	/// Reference to the walking bug controller: If not null, bug is ground based.
	/// </summary>
	protected WalkingBugController bugWalkingBugController;
	
	/// <summary>
	/// Reference to the flying bug controller: If not null, bug is flying.
	/// </summary>
	protected FlyingBugController bugFlyingBugController;
	
	/// <summary>
	/// Structures that hold finger swirl slices for Dizziness detection.
	/// </summary>
	protected float[] dizzyCheckAngle = new float[kDizzyCheckPointCount];
	/// <summary>
	/// These are ring buffers of per-frame samples. dizzyCheckIndex is the next slot to write.
	/// dizzyCheckCount grows to kDizzyCheckPointCount (300) and then stays there.
	/// </summary>
	protected float[] dizzyCheckTime = new float[kDizzyCheckPointCount];
	protected int dizzyCheckIndex;
	protected int dizzyCheckCount;
	
	// OPTIMIZATION CONSTANTS
	/// <summary>
	/// How far can we detect behind in a dizzy check.
	/// SHOULD BE: <= kDizzyCheckMinAngle * 2
	/// </summary>
	private const int kDizzyCheckPointCount = 300;
	
	/// <summary>
	/// How often do we check for teh dizzies during drag?
	/// </summary>
	private const int kDizzyCheckInterval = 20;
	
	/// <summary>
	/// How many dizzy check slices until before applying dizzy checks.
	/// </summary>
	private const int kDizzyCheckMinCount = 50;
	
	/// <summary>
	/// CONFIGURATION: Angle of swirling finger that must be exceeded to trigger a dizzy.
	/// SHOULD BE: x * kDizzyCheckInterval
	/// </summary>
	private const float kDizzyCheckMinAngle = 720;
	
	/// <summary>
	/// How many seconds must a finger preform a dizzy detection swirl. Can't be too slow.
	/// </summary>
	private const float kDizzyCheckMaxTime = 3.0f;
	
	
	/// <summary>
	/// How many seconds must the player sit back before the bug "falls asleep"
	/// </summary>
	private const float kDurationToSleep = 15.0f;
	
	/// <summary>
	/// At minimum speed distance enters into a lerp given below.
	/// </summary>
	private const float kMinSpeed = 100.0f;

	/// <summary>
	/// At maximum speed speed is no longer enterpolated.
	/// </summary>
	private const float kMaxSpeed = 1000.0f;


	/// <summary>
	/// IsEnabled is applied before the camera and transform are cached. When DefaultIsEnabled is
	/// true, the setter enables the collider and subscribes to TouchManager here in Awake. When it
	/// is false, the setter returns early and leaves both untouched.
	/// </summary>
	private void Awake() {
		
		// OPTIMIZATION: Cache some views
		this.IsEnabled = this.DefaultIsEnabled;
		
		this.cameraRef = Camera.main;

		this.transformRef = this.transform;		
		this.bugWalkingBugController = this.GetComponent<WalkingBugController>();
		this.bugFlyingBugController = this.GetComponent<FlyingBugController>();
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether the puzzle should act like the player has stopped touching in order to sleep.
	/// </summary>
	/// <value><c>true</c> if can sleep; otherwise, <c>false</c>.</value>
	public bool CanSleep {
		
		get {
			return this.canSleep;
		}
		
		set {
			this.canSleep = value;
			if (this.canSleep) {
				// Each true assignment starts idle(). A second instance returns at once while
				// isIdle is set.
				base.StartCoroutine(this.idle());
			}		
		}
	}
	
	/// <summary>
	/// OPTIMIZATION: Re-caches Camera.main
	/// </summary>
	public void UpdateCamera() {
		this.cameraRef = Camera.main;
	}
	
	
	/// <summary>
	/// Enable event listeners for taps and drags.
	/// </summary>
	private void enableTouch() {
		
		// Listen for events
		if (!this.isTouchEnabled) {
			// The isTouchEnabled guard adds each handler once. These are static events, so the
			// handlers stay attached until removed.
			TouchManager.OnTouchStarted += this.OnTouchStarted;
			TouchManager.OnTouchMoved += this.OnTouchMoved;
			TouchManager.OnTouchEnded += this.OnTouchEnded;
			this.isTouchEnabled = true;
		}
	}
	
	/// <summary>
	/// Disable event listeners for taps and drags.
	/// </summary>
	private void disableTouch() {
		
		// Stop listening for events
		if (this.isTouchEnabled) {
			TouchManager.OnTouchStarted -= this.OnTouchStarted;
			TouchManager.OnTouchMoved -= this.OnTouchMoved;
			TouchManager.OnTouchEnded -= this.OnTouchEnded;
			this.isTouchEnabled = false;
		}
	}
	
	/// <summary>
	/// OnEnable this instance.
	/// </summary>
	private void OnEnable() {
		
		// Re-enable touch?
		if (this.wasTouchEnabled) {
			this.enableTouch();
		}		
	}
	
	/// <summary>
	/// OnDisable this instance.
	/// </summary>
	private void OnDisable() {
		// This must be recorded before disableTouch clears isTouchEnabled, so that OnEnable can
		// resubscribe.
		this.wasTouchEnabled = this.isTouchEnabled;
		this.disableTouch();
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="BugTouchController"/> is enabled.
	/// </summary>
	/// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
	public bool IsEnabled {
		
		get {
			return this.isEnabled;
		}
		
		set {
			if (value == this.isEnabled) return;			
			this.isEnabled = value;
			
			this.collider.enabled = this.isEnabled;
			
			// Listen for events
			if (this.isEnabled) {
				this.enableTouch();
			}
			
			// Force release drag
			else {
				// Clearing the drag ends the moveTowardsTouch loop on its next frame.
				this.dragIsActive = false;
				
				this.disableTouch();
			}
		}
	}
	
	public bool IsGround {
		get {
			return this.bugWalkingBugController != null;
		}
	}
	
	/// <summary>
	/// Called when the touch has started.
	/// </summary>
	/// <param name="touch">Touch.</param>
	private void OnTouchStarted(TouchManagerTouch touch) {
		
		// Reset the bug from idle
		this.isIdle = false;
		
		// Stop touches when disabled and sleeping
		if (!this.isEnabled || this.isBusy) return;
	
		// Block dragging during various states
		if (this.GameController != null && !this.GameController.IsEnabled) return;
		// Only one finger drives the bug. Other touches are ignored until it lifts.
		if (this.dragIsActive) return;
		
		// Detect drag
		if (this.GameController != null && this.GameController.HitsUI(touch)) return;
		
		// Set up the drag
		this.dragIsActive = true;
		// Later moves and ends are matched by this id.
		this.dragTouchId = touch.id;
		this.dragLastPositionScreen = touch.lastPositionScreen;
		
		// Start drag movement
		this.StartCoroutine(this.moveTowardsTouch());		
	}
	
	/// <summary>
	/// Receive a remote call that the drag has moved.
	/// </summary>
	/// <param name="touch">Touch.</param>
	private void OnTouchMoved(TouchManagerTouch touch) {
		
		// Reset the bug from idle
		this.isIdle = false;
		
		// STOP BLOCKIES
		if (this.GameController != null && !this.GameController.IsEnabled) return;
		
		if (this.dragIsActive && touch.id == this.dragTouchId) {
			this.dragLastPositionScreen = touch.lastPositionScreen;
		}
		
	}
	
	/// <summary>
	/// Receive a torm call that the touch has ended.
	/// </summary>
	/// <param name="touch">Touch.</param>
	private void OnTouchEnded(TouchManagerTouch touch) {
		
		// Cancel idle
		this.isIdle = false;
		
		if (this.dragTouchId == touch.id) {
			this.dragIsActive = false;
		}
	}
	
	/// <summary>
	/// Detect if the a sliver of the button intersects any colliders.
	/// <param name="position">At slice position.</param>
	/// <param name="angle">At slice angle.</param>
	/// <param name="distance">Query a slice at distance.</param>
	/// OPTIMIZATION - It just may have been easier to move obstacles to their own GO/Transform.
	/// </summary>
	/// <returns><c>true</c>, if a collison was found, <c>false</c> otherwise.</returns>
	private bool hitsCollider(Vector3 position, float angle, float distance) {
		
		// OPTIMIZATION - Derive angle cached instead of remaking it.
		float radians = angle * Mathf.Deg2Rad;
		Vector3 direction = new Vector3(Mathf.Cos(radians), Mathf.Sin(radians), 0);
		
				
		// OPTIMIZATION - Raycast is faster than iterating collider boundary points
		const int barrierMask = 1 << 10; // BARRIER
		RaycastHit hit;
		if (Physics.Raycast(position, direction, out hit, distance, barrierMask)) return true;
		return false;
	}
	
	/// <summary>
	/// Move the bug towards a position.
	/// </summary>
	/// <param name="position">Position.</param>
	/// <param name="duration">Duration.</param>
	public IEnumerator MoveTo(Vector3 position, float duration) {
		// Depth is pinned to -50, the same depth the drag loop uses.
		position.z = -50;
		
		if (this.bugWalkingBugController != null) {
			this.bugWalkingBugController.AutoFace();
			this.bugWalkingBugController.AutoWalk();
		}
		
		if (this.bugFlyingBugController != null) {
			this.bugFlyingBugController.AutoFace();
		}
		
		// Make the bug ease to it's destination
		yield return base.StartCoroutine(Vector3Easing.MoveTo(this.transform, position, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		
		// The auto-walk and auto-face modes are switched off only after the easing finishes.
		if (this.bugWalkingBugController != null) {
			this.bugWalkingBugController.StopAutoFacing();
			this.bugWalkingBugController.StopAutoWalking();
		}
		
		if (this.bugFlyingBugController != null) {
			this.bugFlyingBugController.StopAutoFacing();
		}
	}
	
	/// <summary>
	/// OPTIMIZATION: Abstracting the fnal position
	/// </summary>
	/// <param name="toPosition">Final position.</param>
	protected virtual void setPosition(Vector3 toPosition) {
		transformRef.position = toPosition;
	}
	
	/// <summary>
	/// Move the bug towards touch coordinates until released.
	/// </summary>
	private IEnumerator moveTowardsTouch() {
		
		// Block on previously sleeping
		if (this.isSleeping) yield break;
		
		// Start bug movement
		this.Actor.StartMoving();
		
		// Initialize a dizzy check
		this.dizzyCheckIndex = 0;
		this.dizzyCheckCount = 0;
		
		// Move towards touch until released
		float lastAngle = transformRef.eulerAngles.z + 90;
		while (this.dragIsActive) {
			Vector3 bugPosition = transformRef.position;
			
			// Arive to touch position
			Vector3 touchPosition = this.cameraRef.ScreenToWorldPoint(this.dragLastPositionScreen);
			touchPosition.z = bugPosition.z;
			
			// Touch offset
			Vector3 offset = touchPosition - bugPosition;
			float distance = offset.magnitude;
			float angle = lastAngle;
			// Within 20 units of the finger the bug neither turns nor moves. angle keeps
			// lastAngle, so no turn is recorded.
			if (distance > 20) {
				Vector3 offsetNormalized = offset.normalized;
				angle = Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg;
				// Atan2 measures the heading from +x. The body's forward is local +y, hence the
				// -90, matching lastAngle = z + 90 above.
				transformRef.eulerAngles = new Vector3(0, 0, angle - 90);
				
				// Detect a straight collision ahead and stop moving towards.
				// Specifically we detect the jutting dials of the toll booth.
				const int barrierLayer = 1 << 10;
				const float eyeSize = 30.0f;
				// The probe point is 110 units ahead along local +y. A sphere of radius 30 there
				// on layer 10 halts forward motion but still allows turning.
				Vector3 position = base.transform.TransformPoint(new Vector3(0, 110, 0));
				bool collisionAhead = Physics.CheckSphere(position, eyeSize, barrierLayer);
				
				if (!collisionAhead) {
					// Lerp clamps t. At a distance of 250, t = 0.5 and the speed is 550 per
					// second. At 500 or more the speed is 1000. Just past 20 it is about 136.
					float variableSpeed = Mathf.Lerp(kMinSpeed, kMaxSpeed, distance / 500);
					Vector3 toPosition = bugPosition + offsetNormalized * variableSpeed * Time.deltaTime;
					toPosition.z = -50; // OPTIMIZATION - Static depth
					this.setPosition(toPosition);	
				}
			}
			
			// Each frame stores its delta time and signed turn, DeltaAngle(angle, lastAngle) in
			// [-180, 180]. A frame where the bug did not turn records 0.
			this.dizzyCheckTime[this.dizzyCheckIndex] = Time.deltaTime;
			this.dizzyCheckAngle[this.dizzyCheckIndex] = Mathf.DeltaAngle(angle, lastAngle);
			
			// INITIATE: Dizzy check (array modulus)
			this.dizzyCheckIndex++;
			if (this.dizzyCheckIndex >= kDizzyCheckPointCount) {
				this.dizzyCheckIndex = 0;
			}
			if (this.dizzyCheckCount < kDizzyCheckPointCount) {
				this.dizzyCheckCount++;
			}
			
			// PROCESS: Dizzy check (every nth slice)
			if (this.dizzyCheckIndex % kDizzyCheckInterval == 0 && this.dizzyCheckCount > kDizzyCheckMinCount) {
				
				int index = this.dizzyCheckIndex;
				
				float angleTotal = 0f;
				float timeTotal = 0f;
				for (int i=0; i<this.dizzyCheckCount; i++) {
					
					index--;
					if (index < 0) {
						index = kDizzyCheckPointCount - 1;
					}
					
					timeTotal += this.dizzyCheckTime[index];
					angleTotal += this.dizzyCheckAngle[index];
					
					// Process values within a time limit
					// Wait for the minimum swirl angle
					if (timeTotal < kDizzyCheckMaxTime) {
						if (angleTotal < -kDizzyCheckMinAngle || angleTotal > kDizzyCheckMinAngle) {

							// Cleanup before wait
							this.isBusy = true; // STOP GETTING UI TOUCHES
							
							// Start reaction
							yield return base.StartCoroutine(this.Actor.RespondDizzy());
							
							this.isBusy = false; // REENABLE UI TOUCHES
							
							// End drag touch (wait for mousedown on dizzy)
							this.dragIsActive = false;
							
							// Start new dizzy cycle
							this.dizzyCheckCount = 0;
							this.dizzyCheckIndex = 0;	
							
							// SKIP EXTRA READS:
							break;
							
						}
						
						
						// Time limit exceeded
					} else {
						break;
					}					
				}	
			}

			// Finish dizzy check
			lastAngle = angle;
			
			
			// AUTO-RELEASE
			if (this.GameController != null && !this.GameController.IsEnabled) {
				// The drag is released when the GameController becomes disabled.
				this.dragIsActive = false;
			}
			
			// Force to run the coroutine parallel to the game loop
			yield return null;
		}
		
		// Stop bug movement
		this.Actor.StopMoving();
		
		// Initialize idle coroutine (if applicable)
		if (this.canSleep) {
			base.StartCoroutine(this.idle());
		}
		
	}

	/// <summary>
	/// Handle Bug Idle
	/// </summary>
	private IEnumerator idle() {
		
		// Only one idle coroutine runs at a time. Every touch event clears isIdle, which cancels
		// the countdown or ends the sleep wait.
		if (this.isIdle) yield break;
		this.isIdle = true;
		
		this.isSleeping = false;
		
		// Without a GameController the bug never sleeps. isIdle stays true, so later idle calls
		// return at once until a touch clears it.
		if (this.GameController == null) yield break;
		
		// Wait to talk to the player after 15 seconds of no touch or drag
		// AND after the past puzzle asset has been completed.
		float duration = 0;
		while (duration < kDurationToSleep && this.isIdle) {
			duration += Time.deltaTime;
			
			// Halt on sleep disbale
			if (!this.isEnabled || this.isBusy || !this.GameController.IsEnabled) {
				this.isIdle = false;
			}
			
			if (this.isIdle) {
				yield return null;
			}
		}
		
		if (!this.isIdle) {
			this.isIdle = false;
			yield break;
		}
		
		// Fall asleep!
		this.isSleeping = true;
		
		this.Actor.SleepController.Sleep();
		this.Actor.RespondSleeping(true);
		
		// Wait for awaken...
		while (this.isIdle) {
			yield return null;
		}
		
		// Detect any puzzles that have been completed
		this.isBusy = true;
		// isBusy blocks new drags until the tile's HelperWake and the wake response have both
		// finished. SleepController.Wake runs only after HelperWake.
		yield return base.StartCoroutine(this.GameController.CurrentTile.HelperWake());
		this.Actor.SleepController.Wake();
		
		// Got up!
		this.Actor.StopSleeping();
		yield return base.StartCoroutine(this.Actor.RespondWake());
		this.isSleeping = false;
		
		// Stop idle lock
		this.isIdle = false;
		
		// Restore access to UI
		this.isBusy = false;
	}
}
