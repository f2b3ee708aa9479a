/*
 * Acts as the hub for one bug. It resolves the bug's movement, hit, sleep, guard and touch
 * components, then lets other code start or stop movement, trigger a hit, and play randomized
 * audio cues and wobble animations. Components assigned in the inspector win; any left empty are
 * looked up on the same GameObject. A hit runs as a coroutine that disables touch and shows stars
 * for two seconds, and isHit plus hitLastTime drop hits that overlap or come too soon. Sleeping
 * audio is kept in one field, so repeated sleeping calls don't stack sounds until StopSleeping
 * clears it.
 */
using UnityEngine;
using System.Collections;

public class ActorController : MonoBehaviour
{
	/// <summary>
	/// Seconds the stars stay shown and touch stays disabled during one hit.
	/// </summary>
	private const float kHitDuration = 2.0f;
	/// <summary>
	/// Minimum real time, in seconds, between the end of one hit and the start of the next.
	/// </summary>
	private const float kHitRepeatDelay = 1.0f;
	
	public WalkingBugController DefaultWalkingBugController = null;
	public FlyingBugController DefaultFlyingBugController = null;
	public BugHitController DefaultHitController = null;
	public BugSleepController DefaultSleepController = null;
	public BugGuardController DefaultGuardController = null;
	public BugTouchController DefaultTouchController = null;
	
	public GameObject PushBarrier = null;
	public GameObject ExclamationBubblePrefab = null;
	
	public AudioSource[] AudioHit = null;
	public AudioSource[] AudioDizzy = null;
	public AudioSource[] AudioSleeping = null;
	public AudioSource[] AudioWake = null;
	public AudioSource[] AudioIntroduction = null;
	public AudioSource[] AudioExcitement = null;
	public AudioSource[] AudioFollowup = null;
	
	public string[] AnimationHit = null;
	
	private bool isHit = false;
	
	private Transform transformRef = null;
	
	/// <summary>
	/// Non-null while a sleeping sound is playing; it blocks RespondSleeping from starting a second
	/// one.
	/// </summary>
	private AudioSource sleepingLoopAudioSource = null;
	/// <summary>
	/// Starts far in the past, so the first hit always passes the repeat-delay check:
	/// realtimeSinceStartup is at least 0, so the elapsed time is at least 999.
	/// </summary>
	private float hitLastTime = -999.0f;
	
	private bool isGroundBug = true;
	private WalkingBugController walkingBugController = null;
	private FlyingBugController flyingBugController = null;
	private BugHitController hitController = null;
	private BugSleepController sleepController = null;
	private BugGuardController guardController = null;
	private BugTouchController touchController = null;
	
	private void Awake()
	{
		transformRef = transform;
		
		walkingBugController = DefaultWalkingBugController;
		flyingBugController = DefaultFlyingBugController;
		hitController = DefaultHitController;
		sleepController = DefaultSleepController;
		guardController = DefaultGuardController;
		touchController = DefaultTouchController;
		
		// A walking component is looked up only when neither movement controller was assigned in
		// the inspector.
		if ((walkingBugController == null) && (flyingBugController == null))
		{
			walkingBugController = gameObject.GetComponent<WalkingBugController>();
		}
		
		// Flying is only a fallback, reached when GetComponent found no walking component either.
		if ((flyingBugController == null) && (walkingBugController == null))
		{
			flyingBugController = gameObject.GetComponent<FlyingBugController>();
		}
		
		if (hitController == null)
		{
			hitController = gameObject.GetComponent<BugHitController>();
		}
		
		if (sleepController == null)
		{
			sleepController = gameObject.GetComponent<BugSleepController>();
		}
		
		if (guardController == null)
		{
			guardController = gameObject.GetComponent<BugGuardController>();
		}

		if (touchController == null)
		{
			touchController = gameObject.GetComponent<BugTouchController>();
		}
		
		// If both movement defaults are assigned, the bug still counts as a ground bug, and
		// StartMoving/StopMoving use the walking controller.
		isGroundBug = walkingBugController != null;
	}
	
	// Properties
	public bool IsGroundBug { get { return isGroundBug; } }
	public WalkingBugController WalkingBugController { get { return walkingBugController; } }
	public FlyingBugController FlyingBugController { get { return flyingBugController; } }
	public BugHitController HitController { get { return hitController; } }
	public BugSleepController SleepController { get { return sleepController; } }
	public BugGuardController GuardController { get { return guardController; } }
	public BugTouchController TouchController { get { return touchController; } }
	
	// Methods
	public bool IsPushBarrierEnabled
	{
		get
		{
			if (PushBarrier == null)
				return false;
			// activeInHierarchy is false while any parent is inactive, even after the setter has
			// activated the barrier itself.
			return PushBarrier.activeInHierarchy;
		}
		set
		{
			if (PushBarrier == null)
				return;
			PushBarrier.SetActive(value);
		}
	}

	/// <summary>
	/// A walking controller takes precedence; a flying one is used only when no walking controller
	/// exists.
	/// </summary>
	public void StartMoving()
	{
		if (walkingBugController != null)
		{
			walkingBugController.AutoFace();
			walkingBugController.AutoWalk();
		}
		else if (flyingBugController != null)
		{
			flyingBugController.AutoFace();
			flyingBugController.Fly();
		}
	}
	
	public void StopMoving()
	{
		if (walkingBugController != null)
		{
			walkingBugController.StopAutoFacing();
			walkingBugController.StopAutoWalking();
		}
		else if (flyingBugController != null)
		{
			flyingBugController.StopAutoFacing();
		}
	}
	
	/// <summary>
	/// Spawns the bubble at the actor's current position. The prefab must carry an
	/// ExclamationBubbleController.
	/// </summary>
	public void EmitExclamation(float duration, Vector3 towardsPosition, float distance)
	{
		GameObject bubbleObject = Instantiate(ExclamationBubblePrefab) as GameObject;
		bubbleObject.transform.position = transformRef.position;
		
		ExclamationBubbleController bubbleController = bubbleObject.GetComponent<ExclamationBubbleController>();
		bubbleController.ShowTowards(duration, towardsPosition, distance);
	}
	
	/// <summary>
	/// Uses 3 seconds and a distance of 200 as defaults.
	/// </summary>
	public void EmitExclamation(Vector3 towardsPosition)
	{
		EmitExclamation(3.0f, towardsPosition, 200.0f);
	}
	
	/// <summary>
	/// Returns at once; the overlap and repeat-delay checks run inside HitAndWait.
	/// </summary>
	public void Hit()
	{
		StartCoroutine(HitAndWait());
	}
	
	/// <summary>
	/// Clearing isHit makes a running HitAndWait skip its touch re-enable and follow-up when its
	/// wait ends. It still stamps hitLastTime, so the repeat delay applies.
	/// </summary>
	public void CancelHit(bool enableTouch)
	{
		isHit = false;
		if (enableTouch && (TouchController != null))
		{
			TouchController.IsEnabled = true;
		}
	}
	
	public bool IsHit
	{
		get { return isHit; }
	}
	
	public IEnumerator HitAndWait()
	{
		// Drop request if still hit.
		if (isHit)
			yield break;
			
		// Drop request if last hit just now.
		float elapsedSinceLast = Time.realtimeSinceStartup - hitLastTime;
		// Example: a hit ends at t=10.0. A new hit at 10.6 gives 0.6 < 1.0 and is dropped; one at
		// 11.2 is accepted.
		if (elapsedSinceLast < kHitRepeatDelay)
			yield break;
		
		// Hit.
		isHit = true;
		if (TouchController != null)
		{
			TouchController.IsEnabled = false;
		}
		
		RespondHit();
		
		// Stop current animation and play specific animation (if any)
		AnimationState hitAnimationState = null;
		if ((AnimationHit != null) && (AnimationHit.Length > 0))
		{
			// The integer Random.Range excludes its upper bound, so the index always falls in
			// 0..Length-1.
			string animationName = AnimationHit[Random.Range(0, AnimationHit.Length)];
			hitAnimationState = animation[animationName];
			
			if (hitAnimationState != null)
			{
				hitAnimationState.blendMode = AnimationBlendMode.Blend;
				hitAnimationState.weight = 0.0001f;
				// WrapMode.Once lets the hit clip finish by itself; the default clip is restarted
				// after the wait.
				hitAnimationState.wrapMode = WrapMode.Once;
				
				animation.Play(animationName);
			}
		}
		
		if (HitController != null)
			HitController.ShowStars();
		
		yield return new WaitForSeconds(kHitDuration);
		
		if (HitController != null)
			HitController.HideStars();
		
		// isHit is false here if CancelHit ran during the wait.
		if (isHit)
		{
			// Allow new hit after removing stars,
			// yet still ignoring new hit during dizzy animation.
			if (TouchController != null)
			{
				TouchController.IsEnabled = true;
			}
			
			// Plays a follow-up line about 60% of the time.
			if (Random.value < 0.6f)
				RespondFollowup();
		}
		
		// The default animation is restarted only when a hit clip was actually played.
		if (hitAnimationState != null)
		{
			animation.Play();
		}
		// The timestamp is taken at the end, so a new hit starts at the earliest kHitDuration +
		// kHitRepeatDelay = 3 s after the previous one began.
		hitLastTime = Time.realtimeSinceStartup;
		
		isHit = false;
	}

	public void RespondHit()
	{
		// Fake Narration
		var narrationController = NarrationController.Manager;
		if (narrationController != null)
		{
			// The narration coroutine runs on this component, so it is tied to this object's
			// lifetime.
			StartCoroutine(narrationController.Hit(1.0f));
		}
		
		// Hit Audio
		if ((AudioHit != null) && (AudioHit.Length > 0))
		{
			// Picks one random source from the array. The same pick-and-pitch pattern repeats in
			// the other Respond methods.
			AudioSource audioSource = AudioHit[Random.Range(0, AudioHit.Length)];
			// Varies pitch by up to ±10% so repeated cues don't sound identical.
			audioSource.pitch = Random.Range(0.9f, 1.1f);
			audioSource.Play();
		}
		
		// Hit Vibration
		if (SettingsManager.EnableVibration)
		{
			Handheld.Vibrate();
		}
	}
	
	public void RespondSleeping(bool loop)
	{
		// Sleeping Audio
		if ((AudioSleeping != null) && (AudioSleeping.Length > 0))
		{
			// Only the first call picks a source. The loop flag passed to later calls is ignored
			// until StopSleeping resets the field.
			if (sleepingLoopAudioSource == null)
			{
				sleepingLoopAudioSource = AudioSleeping[Random.Range(0, AudioSleeping.Length)];
				sleepingLoopAudioSource.pitch = Random.Range(0.9f, 1.1f);
				sleepingLoopAudioSource.loop = loop;
				sleepingLoopAudioSource.Play();
			}
		}
	}
	
	public void RespondSleeping()
	{
		RespondSleeping(false);
	}
	
	public void StopSleeping()
	{
		// Stop Audio Loop
		if (sleepingLoopAudioSource != null)
		{
			sleepingLoopAudioSource.Stop();
		}
		// Cleared even when nothing was playing, so the next RespondSleeping picks a fresh random
		// source.
		sleepingLoopAudioSource = null;
	}
	
	public void RespondIntroduction()
	{
		// Introduction Audio
		if ((AudioIntroduction != null) && (AudioIntroduction.Length > 0))
		{
			AudioSource audioSource = AudioIntroduction[Random.Range(0, AudioIntroduction.Length)];
			audioSource.pitch = Random.Range(0.9f, 1.1f);
			audioSource.Play();
		}
	}
	
	public void RespondFollowup()
	{
		// Followup Audio
		if ((AudioFollowup != null) && (AudioFollowup.Length > 0))
		{
			AudioSource audioSource = AudioFollowup[Random.Range(0, AudioFollowup.Length)];
			audioSource.pitch = Random.Range(0.9f, 1.1f);
			audioSource.Play();
		}
	}
	
	public void RespondExcitement()
	{
		// Excited CallOut Audio
		if ((AudioExcitement != null) && (AudioExcitement.Length > 0))
		{
			AudioSource audioSource = AudioExcitement[Random.Range(0, AudioExcitement.Length)];
			audioSource.pitch = Random.Range(0.9f, 1.1f);
			audioSource.Play();
		}
	}
	
	/// <summary>
	/// Shows the stars, then wobbles five times left and right by 4–6° each. Every swing takes 0.15
	/// s, so 5 × 0.3 = 1.5 s, followed by a 1.5 s wait, about 3 s in all.
	/// </summary>
	public IEnumerator RespondDizzy()
	{
		// Dizzy Audio
		if ((AudioDizzy != null) && (AudioDizzy.Length > 0))
		{
			AudioSource audioSource = AudioDizzy[Random.Range(0, AudioDizzy.Length)];
			audioSource.pitch = Random.Range(0.9f, 1.1f);
			audioSource.Play();
		}
		
		// Dizzy Animation
		HitController.ShowStars();
		
		const int kDizzyCount = 5;
		for (int i = 0; i < kDizzyCount; ++i)
		{
			float angleLeft = Random.Range(4.0f, 6.0f);
			const float durationLeft = 0.15f;
			yield return StartCoroutine(
				gameObject.transform.RotateBy(new Vector3(0, 0, -angleLeft), durationLeft, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
				
			float angleRight = Random.Range(4.0f, 6.0f);
			const float durationRight = 0.15f;
			yield return StartCoroutine(
				gameObject.transform.RotateBy(new Vector3(0, 0, +angleRight), durationRight, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		}
		
		// Wait for dizzy audio to complete.
		yield return new WaitForSeconds(1.5f);
		
		RespondFollowup();
		
		HitController.HideStars();
	}

	/// <summary>
	/// Tilts +1.5°, swings −3°/+3° nine times, then tilts −1.5°, so the net rotation is zero. The
	/// total time is 0.05 + 9 × 0.2 + 0.05 = 1.9 s.
	/// </summary>
	public IEnumerator RespondWake()
	{
		// Wake Audio
		if ((AudioWake != null) && (AudioWake.Length > 0))
		{
			AudioSource wakeSource = AudioWake[Random.Range(0, AudioWake.Length)];
			wakeSource.pitch = Random.Range(0.9f, 1.1f);
			wakeSource.Play();
		}
		
		// Wake Animation
		yield return StartCoroutine(
			gameObject.transform.RotateBy(new Vector3(0, 0, 1.5f), 0.05f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		
		const int kWakeCount = 9;
		for (int i = 0; i < kWakeCount; ++i)
		{
			yield return StartCoroutine(
				gameObject.transform.RotateBy(new Vector3(0, 0, -3.0f), 0.1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			yield return StartCoroutine(
				gameObject.transform.RotateBy(new Vector3(0, 0, +3.0f), 0.1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

			// Fires on the eighth of nine swings (i == 7), so the exclamation appears just before
			// the wake wobble ends.
			if (i == (kWakeCount - 2))
			{
				EmitExclamation(1.0f, 
					transform.position + new Vector3(1.0f, 1.0f, 0.0f),
					120.0f);
			}
		}
		
		yield return StartCoroutine(
			gameObject.transform.RotateBy(new Vector3(0, 0, -1.5f), 0.05f, Vector3Easing.EaseTypeEnum.EaseInQuad));
	}
}
