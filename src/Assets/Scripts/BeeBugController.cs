/*
 * Animates a flying bug's wings, a body waggle and its antennae. Setting IsFlying swaps the solid
 * wing renderers for the blur ones. Both IsFlying and IsWaggling start the shared _update
 * coroutine, which flaps and waggles each frame while either flag is set and ends itself once both
 * are cleared. IsSensing runs a separate _sense coroutine that eases the antennae toward random
 * angles. OnEnable starts _update again if isUpdating was left set.
 */
using UnityEngine;
using System.Collections;

public class BeeBugController : FlyingBugController
{
	public bool EnableFlying = false;
	public bool EnableSensing = false;
	
	public Transform AntennaLeft = null;
	public Transform AntennaRight = null;
	public GameObject WingLeft = null;
	public GameObject WingLeftBlur = null;
	public GameObject WingRight = null;
	public GameObject WingRightBlur = null;
	
	private Transform transformWingLeftBlurREF = null;
	private Transform transformWingRightBlurREF = null;
	
	private const float kSenseMaxAngle = 20.0f;
	private const float kSenseLeftMinAngle = 90.0f+15f;
	private const float kSenseRightMinAngle = 90.0f-15f;
	
	private bool isUpdating = false;
	private bool flyingIsFlapOut = false;

	private bool isWaggling = false;
	private bool waggleDirectionUp = true;
	
	private float waggleAngle1 = 0.0f;
	private float waggleAngle2 = 0.0f;
	private float waggleTime = 0.0f;
	private float waggleDuration = 0.0f;
	
	private bool isFlying = false;
	private bool isSensing = false;
	
	protected void Awake()
	{
		facingAngle = -90.0f;
		base.Awake();
		
		// Randomises which flap phase each instance starts in.
		flyingIsFlapOut = Random.value >= 0.5f;
		
		transformWingLeftBlurREF = WingLeftBlur.transform;
		transformWingRightBlurREF = WingRightBlur.transform;

		// Going through the setters applies the renderer states and starts the coroutines. Since
		// isFlying starts false, a false EnableFlying leaves the wings untouched.
		IsFlying = EnableFlying;
		IsSensing = EnableSensing;
	}
	
	protected void OnEnable()
	{
		base.OnEnable();
		
		// _update exits at once while isUpdating is set, so the flag is cleared first to let the
		// new coroutine run.
		if (isUpdating)
		{
			isUpdating = false;
			StartCoroutine(_update());
		}
	}
	
	public void FlyPrepare()
	{
		WingLeft.renderer.enabled = false;
		WingRight.renderer.enabled = false;
		WingLeftBlur.renderer.enabled = true;
		WingRightBlur.renderer.enabled = true;
	}
	
	public void FlapOnce()
	{
		// Alternates phase on each call. For example, flap-out with randomAngle 5 gives a left z
		// of 90-20+5=75 and a right z of 90+20-5=105, mirroring the wings.
		flyingIsFlapOut = !flyingIsFlapOut;
		
		float randomAngle = Random.Range(-10.0f, kSenseMaxAngle);    
		
		var rot = transformWingLeftBlurREF.localEulerAngles;
		rot.z = 90 + (flyingIsFlapOut ? (-20) : 0) + randomAngle;
		transformWingLeftBlurREF.localEulerAngles = rot;
		rot = transformWingRightBlurREF.localEulerAngles;
		rot.z = 90 + (flyingIsFlapOut ? (20) : 0) - randomAngle;
		transformWingRightBlurREF.localEulerAngles = rot;
	}
	
	public void WagglePrepare()
	{
		float toWaggleAngle = Random.Range(3.0f, 4.0f);
		waggleDuration = Random.Range(0.15f, 0.25f);

		// The waggle swings between the current z minus and plus 3 to 4 degrees.
		float a = transformREF.eulerAngles.z;
		waggleAngle1 = a - toWaggleAngle;
		waggleAngle2 = a + toWaggleAngle;
	}
	
	public void WaggleOnce()
	{
		// Skips while paused or before any waggle duration is set, which would otherwise divide by
		// zero.
		if ((Time.timeScale == 0.0f) || (waggleDuration == 0.0f))
			return;
		// waggleTime is a 0 to 1 fraction. With a duration of 0.2 and a 0.05 s frame it advances
		// 0.25 per call, so a half-swing takes four frames.
		waggleTime += Time.deltaTime / waggleDuration;
		
		if (waggleDirectionUp)
		{
			transformREF.eulerAngles = new Vector3(0, 0, Mathf.Lerp(waggleAngle1, waggleAngle2, waggleTime));
		}
		else
		{
			transformREF.eulerAngles = new Vector3(0, 0, Mathf.Lerp(waggleAngle2, waggleAngle1, waggleTime));
		}
		
		// At the end of a half-swing it reverses and restarts from 0. Lerp clamps, so an overshoot
		// past 1 lands exactly on the end angle.
		if (waggleTime >= 1.0f)
		{
			waggleDirectionUp = !waggleDirectionUp;
			waggleTime = 0.0f;
		}
	}
	
	// Flying & Waggling Update
	private IEnumerator _update()
	{
		// Stops a second concurrent loop when both setters start the coroutine.
		if (isUpdating)
			yield break;
			
		isUpdating = true;
		while (isUpdating)
		{
			if (Time.timeScale != 0.0f)
			{
				if (isFlying)
				{
					FlapOnce();
				}
				if (isWaggling)
				{
					WaggleOnce();
				}
			}
			// Keeps yielding while either animation is on. Once both are off it clears isUpdating
			// and the coroutine ends.
			if (isFlying || isWaggling)
			{
				yield return null;
			}
			else
			{
				isUpdating = false;
			}
		}
	}
	
	// Properties
	public override bool IsFlying
	{
		get
		{
			return isFlying;
		}
		set
		{
			// An unchanged value returns early, so no duplicate coroutine is started. Setting
			// false lets _update end on its next pass.
			if (isFlying == value)
				return;
			isFlying = value;
			WingLeft.renderer.enabled = !isFlying;
			WingRight.renderer.enabled = !isFlying;
			WingLeftBlur.renderer.enabled = isFlying;
			WingRightBlur.renderer.enabled = isFlying;
			
			if (isFlying)
			{
				StartCoroutine(_update());
			}
		}
	}
	
	public bool IsWaggling
	{
		get
		{
			return isWaggling;
		}
		set
		{
			if (isWaggling == value)
				return;
			isWaggling = value;
			if (isWaggling)
			{
				// Same pivot setup as WagglePrepare, captured from the current rotation each time
				// waggling starts.
				float toWaggleAngle = Random.Range(3.0f, 4.0f);
				waggleDuration = Random.Range(0.15f, 0.25f);

				float a = transformREF.eulerAngles.z;
				waggleAngle1 = a - toWaggleAngle;
				waggleAngle2 = a + toWaggleAngle;

				StartCoroutine(_update());
			}
		}
	}
	
	// Methods
	public void Waggle()
	{
		IsWaggling = true;
	}
	
	public void StopWaggling()
	{
		IsWaggling = false;
	}
	
	public bool IsSensing
	{
		get
		{
			return isSensing;
		}
		set
		{
			if (isSensing == value)
				return;
				
			isSensing = value;
			if (isSensing)
			{
				// Started only on a false-to-true change. Setting false lets _sense exit at its
				// next check.
				StartCoroutine(_sense());
			}
		}
	}
	
	public void Sense()
	{
		IsSensing = true;
	}
	
	public void StopSensing()
	{
		IsSensing = false;
	}
	
	private IEnumerator _sense()
	{
		Vector3 leftAngle = AntennaLeft.localEulerAngles;
		Vector3 rightAngle = AntennaRight.localEulerAngles;
		// lastAngle is an offset from the base angles, applied mirrored: the left z is 105 plus
		// the offset and the right z is 75 minus it.
		float lastAngle = leftAngle.z - kSenseLeftMinAngle;
		while (isSensing)
		{
			float startAngle = lastAngle;
			float endAngle = Random.Range(0.0f, kSenseMaxAngle);
			const float duration = 0.3f;
			float time = 0.0f;
			while ((time < 1.0f) && isSensing)
			{
				// Clamping makes the ease finish exactly on endAngle, and each sweep lasts about
				// 0.3 s.
				time = Mathf.Clamp01(time + Time.deltaTime/duration);
				float angle = FloatEasing.easeInOutQuad(startAngle, endAngle, time);
				leftAngle.z = kSenseLeftMinAngle + angle;
				AntennaLeft.localEulerAngles = leftAngle;
				rightAngle.z = kSenseRightMinAngle - angle;
				AntennaRight.localEulerAngles = rightAngle;
					
				yield return null;
			}
			// The next sweep starts from this target, even if sensing stopped midway.
			lastAngle = endAngle;
		}
	}
}
