#define DO_ANIMATIONS

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Bug sleep controller. This class handles sleeping by the bug when the screen is idle.
/// Puzzle tiles such as "Fish Tank" and "Climbing Wall" can cause the bug to go to sleep.
/// </summary>
public class BugSleepController : MonoBehaviour {
	
	public event Action<BugSleepController> OnDisturbed;

	public event Action<BugSleepController> OnAwakened;

	/// <summary>
	/// Template sprite for the string of Sleeping "Z" animations.
	/// </summary>
	public GameObject SleepZTemplate;

	/// <summary>
	/// Determins if the bug starts the game sleeping.
	/// </summary>
	public bool DefaultIsSleeping;

	/// <summary>
	/// Determines if the "Disturb" trigger will be enabled at startup.
	/// </summary>
	public bool DefaultCanDisturb;

	/// <summary>
	/// Determines if the "Wake" trigger will be enabled at startup.
	/// </summary>
	public bool DefaultCanWake;

	/// <summary>
	/// Starting local position of the sleep z template.
	/// </summary>
	private Vector3 startLocalPosition = Vector3.zero;

	/// <summary>
	/// Makes sure initialize() only runs once.
	/// </summary>
	private bool isInitialized;

	/// <summary>
	/// Gets or sets a value indicating whether this instance is sleeping.
	/// Sleeping is enabled by this BugSleepController.
	/// Disturbed is initiated by Zone triggers.
	/// Awakened is enabled by other Bug actions.
	/// </summary>
	/// <value><c>true</c> if this instance is sleeping; otherwise, <c>false</c>.</value>
	private bool isSleeping;

	/// <summary>
	/// PROPERTY: "true" if BugSleepController.Disturb is currently running.
	/// </summary>
	private bool isDisturbing;

	/// <summary>
	/// Actor of the bug.
	/// </summary>
	private ActorController actorController;

	/// <summary>
	/// Key disturb trigger collider.
	/// </summary>
	private Collider disturbCollider;

	/// <summary>
	/// Key wake trigger collider.
	/// </summary>
	private Collider wakeCollider;
	
	/// <summary>
	/// The transform reference.
	/// </summary>
	private Transform transformRef;
	private Transform zTransformRef;
	
	/// <summary>
	/// PROPERTY: "true" if the bug can be disturbed.
	/// </summary>
	private bool canDisturb;

	/// <summary>
	/// Pre-disturbed angle.
	/// </summary>
	private Vector3 preDistrubedLocalEulerAngles = Vector3.zero;
	
	/// <summary>
	/// PROPERTY: "true" if the bug can wake up.
	/// </summary>
	private bool canWake;
	
#if DO_ANIMATIONS
	/// <summary>
	/// Class that hold information about each SleepZ animation.
	/// </summary>
	private class SleepZ {

		/// <summary>
		/// Instance transform
		/// </summary>
		public Transform transform;

		/// <summary>
		/// Fly out starting z position.
		/// </summary>
		public Vector3 startPosition;

		/// <summary>
		/// Fly out ending z position.
		/// </summary>
		public Vector3 endPosition;

		/// <summary>
		/// Elapsed time since fly out animation begin (0 to 1)
		/// </summary>
		public float elapsedTime = 0f;

	}

	/// <summary>
	/// List of sleep Z Animations.
	/// </summary>
	private List<SleepZ> sleepZList = new List<SleepZ>();

	/// <summary>
	/// List of old SleepZ animation objects for reuse.
	/// </summary>
	private List<GameObject> sleepZCache = new List<GameObject>();
#endif

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	private void initialize() {
		
		if (this.isInitialized) return;
		this.isInitialized = true;

		// Get component references
		this.transformRef = this.transform;
		this.actorController = this.GetComponent<ActorController>();
		
#if DO_ANIMATIONS
		// Hide z sprite template.
		this.startLocalPosition = this.SleepZTemplate.transform.localPosition;
		this.disturbCollider = this.transformRef.FindChild("Sleep/SleepZoneDisturb").collider;
		this.wakeCollider = this.transformRef.FindChild("Sleep/SleepZoneWake").collider;
		this.SleepZTemplate.SetActive(false);
		this.zTransformRef =  this.SleepZTemplate.transform.parent;

		this.isSleeping = this.DefaultIsSleeping;
		this.CanDisturb = this.DefaultCanDisturb;
		this.CanWake = this.DefaultCanWake;
#endif
	}
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake() {
		this.initialize();
	}

	/// <summary>
	/// Re-enabling this component restores the bug to it's last isSleeping state.
	/// </summary>
	private void OnEnable() {

		// Fix interrupted disturbance animation
		if (this.isDisturbing) {		
			this.transformRef.localEulerAngles = this.preDistrubedLocalEulerAngles;		
			this.isDisturbing = false;
		}

		// Restore state back to true
		if (this.isSleeping) {
			this.isSleeping = false;
			this.Sleep();
		}
	}
	
	/// <summary>
	/// Disable this instance.
	/// </summary>
	private void OnDisable() {
		this.reset();
	}

	/// <summary>
	/// Broadcast a message to the bug that it has been disturbed.
	/// </summary>
	public void ZoneDisturb() {

		if (!this.canDisturb || !this.isSleeping) return;
		this.StartCoroutine(this.disturb());

		// Callback
		if (this.OnDisturbed != null) {
			this.OnDisturbed(this);
		}
	}
	
	/// <summary>
	/// Broadcast a message to the bug that it has been awoken.
	/// </summary>
	public void ZoneWake() {

		if (!this.canWake || !this.isSleeping) return;
		this.IsSleeping = false;
		this.isDisturbing = false;
		
		// Callback
		if (this.OnAwakened != null) {
			this.OnAwakened(this);
		}
	}

	/// <summary>
	/// Handle a bug's disturb reaction internally.
	/// </summary>
	private IEnumerator disturb() {

		if (this.isDisturbing) yield break;
		this.isDisturbing = true;
		
		// No story mode.
		if (this.actorController != null) {
			this.actorController.RespondSleeping();
		}

		this.preDistrubedLocalEulerAngles = this.transformRef.localEulerAngles;

		// Shake bug body.		
		for (int i=0; i<5 && this.isDisturbing; i++) {

			if (this.isDisturbing) yield return this.StartCoroutine(Vector3Easing.RotateBy(this.transformRef, new Vector3(0f, 0f, 4f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));			
			if (this.isDisturbing) yield return this.StartCoroutine(Vector3Easing.RotateBy(this.transformRef, new Vector3(0f, 0f, -4f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));			
		}
		
		this.transformRef.localEulerAngles = this.preDistrubedLocalEulerAngles;		
		this.isDisturbing = false;
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="BugSleepController"/> is sleeping.
	/// </summary>
	/// <value><c>true</c> if this instance is sleeping; otherwise, <c>false</c>.</value>
	public bool IsSleeping {
		
		get {
			return this.isSleeping;
		}
		
		set {
			if (this.isSleeping == value) return;
			
			if (!value) {
				this.Wake();
			} else {
				this.Sleep();
			}
			
		}
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="BugSleepController"/> can be disturbed.
	/// </summary>
	/// <value><c>true</c> if can disturb; otherwise, <c>false</c>.</value>
	public bool CanDisturb {
		
		get {
			return this.canDisturb;
		}
		
		set {
			if (this.canDisturb == value) return;
			this.initialize();
			this.canDisturb = value;
			this.disturbCollider.enabled = this.canDisturb;
		}
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="BugSleepController"/> can wake.
	/// </summary>
	/// <value><c>true</c> if can wake; otherwise, <c>false</c>.</value>
	public bool CanWake {
		
		get {
			return this.canWake;
		}
		
		set {
			if (this.canWake == value) return;
			this.initialize();
			this.canWake = value;
			this.wakeCollider.enabled = this.canWake;
		}
	}

	/// <summary>
	/// Broadcast a message to the bug that it has been put to sleep by a puzzle.
	/// </summary>
	public void Sleep() {
		this.StartCoroutine(this.sleep());
	}

	/// <summary>
	/// Add a new sleeping z animation.
	/// </summary>
	private void addZ() {
		
		GameObject gameObject = null;
		
		// Recycle an object
		if (this.sleepZCache.Count > 0) {
			gameObject = this.sleepZCache[0];
			this.sleepZCache.Remove(gameObject);
		}
		
		// Create new object
		else {
			gameObject = Instantiate(this.SleepZTemplate) as GameObject;
			gameObject.transform.parent = this.SleepZTemplate.transform.parent;
		}
		
		gameObject.SetActive(true);
		gameObject.transform.localPosition = this.startLocalPosition;
		
		// Add new sleep z
		SleepZ sleepZ = new SleepZ();
		sleepZ.transform = gameObject.transform;		
		sleepZ.transform.eulerAngles = Vector3.zero;
		sleepZ.startPosition = gameObject.transform.position;
		sleepZ.endPosition = sleepZ.startPosition + new Vector3(200, 200, 0);
		sleepZ.elapsedTime = 0;
		this.sleepZList.Add(sleepZ);
		
	}
	
	/// <summary>
	/// Recycle a sleeping z animation.
	/// </summary>
	/// <param name="sleepZ">Sleep z.</param>
	private void recycleZ(SleepZ sleepZ) {
		sleepZ.transform.gameObject.SetActive(false);
		this.sleepZCache.Add(sleepZ.transform.gameObject);
		this.sleepZList.Remove(sleepZ);
	}
	
	/// <summary>
	/// Recycles all sleeping SleepZ animations.
	/// </summary>
	private void reset() {		
		for (int i = this.sleepZList.Count - 1; i >= 0; i--) {
			this.recycleZ(this.sleepZList[i]);
		}
	}

	/// <summary>
	/// Handle a bug's sleep reaction internally.
	/// </summary>
	private IEnumerator sleep() {
		
		// Block multiple runs of the coroutine
		if (this.isSleeping || this.SleepZTemplate == null) yield break;
		this.isSleeping = true;
		
		// Sleep path
		Vector3[] localPath = new Vector3[5];
		localPath[0] = this.startLocalPosition;
		localPath[1] = localPath[0];
		localPath[2] = localPath[1] + new Vector3(50, 100, localPath[0].z);
		localPath[3] = localPath[1] + new Vector3(200, 200, localPath[0].z);
		localPath[4] = localPath[3];
		
		Vector3 emitEulerAngles = this.zTransformRef.eulerAngles;
		
		// Initial numbers:
		float timeSinceLastEmit = 999;
		float timeNextZ = UnityEngine.Random.Range(1f, 3f);
		
		// Emit sleep z'
		while (this.isSleeping) {
			
			// Add new z?
			timeSinceLastEmit += Time.deltaTime;
			if (timeSinceLastEmit > timeNextZ) {
				this.addZ();
				timeSinceLastEmit = 0;
				timeNextZ = UnityEngine.Random.Range(1f, 3f);
			}
			this.zTransformRef.eulerAngles = emitEulerAngles;
			
			// Animate current z'			
			float timeIncrement = Time.deltaTime / 4;
			for (int i = this.sleepZList.Count - 1; i >= 0; i--) {
				SleepZ sleepZ = this.sleepZList[i];
				
				// Remove finished z'
				sleepZ.elapsedTime += timeIncrement;
				if (sleepZ.elapsedTime >= 1) {
					this.recycleZ(sleepZ);
				}
				
				else {					
					// Animate position and scale, scale lags behind position slightly
					sleepZ.transform.localPosition = Vector3Easing.InterpolatePath(localPath, sleepZ.elapsedTime);
					sleepZ.transform.localScale = Vector3.Lerp(Vector3.zero, new Vector3(1f, 1f, 1f), sleepZ.elapsedTime);				
				}				
			}
			
			// Force wait for next frame
			yield return null;
		}

		// Remove all remaining sleep z'
		this.reset();
	}
	
	/// <summary>
	/// Broadcast a message to the bug that it has been awoken.
	/// </summary>
	public void Wake() {
		
		// Signal to "sleep" coroutine to stop execution
		this.isSleeping = false;
		
	}
}
