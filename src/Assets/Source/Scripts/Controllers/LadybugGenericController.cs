/*
 * A walking ladybug that wiggles its antennae and swaps tk2dSprite frames to fly, take off, land
 * and giggle. Sensing runs as a coroutine that lasts while isSensing is true, and it is started
 * only by the IsSensing setter. Fly and Giggle loop until their flag is cleared by StopFlying,
 * Land, TakeOff or StopGiggling, and the loops check that flag between frames. Walk settings are
 * assigned before base.Awake runs.
 */
using UnityEngine;
using System.Collections;


public class LadybugGenericController : WalkingBugController
{
	private const string kSenseActionName = "Sense";
	
	public bool EnableSensing;
	public GameObject AntennaLeft;
	public GameObject AntennaRight;
	
	private bool isSensing;
	private bool isFlying;
	private tk2dSprite bodySprite;
	private bool isGiggling;
	
	public void Awake()
	{
		// These are assigned before base.Awake, so the base initialization already sees them.
		walkAnimationName = null;
		walkSpeedFactor = 5.0f;
		
		base.Awake();
		
		// Calling the sensing property causes the _sense method to be called
		// unless sensing is disabled.
		isSensing = !EnableSensing;
		// The setter returns early when the value is unchanged, so isSensing is first set to the
		// opposite to force it through. With EnableSensing false, nothing starts.
		IsSensing = EnableSensing;
		
		bodySprite = GetComponent<tk2dSprite>();
	}
	
	private void OnEnable()
	{
		base.OnEnable();
		
		// Since sensing uses a coroutine, it needs to be restarted after the object is 
		// Disabled and reenabled.
		if (isSensing)
		{
			isSensing = false;
			// This is cleared first because setting true while already true would be a no-op and
			// would not restart the coroutine.
			IsSensing = true;
		}   
	}
	
	public bool IsGiggling
	{
		get { return isGiggling; }
	}
	
	public bool IsFlying
	{
		get { return isFlying; }
	}
	
	public bool IsSensing
	{
		get { return isSensing; }
		set
		{
			if (isSensing == value) {
				return;
			}
			
			isSensing = value;
			if (isSensing) {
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
		var leftAntenna = AntennaLeft.transform;
		var rightAntenna = AntennaRight.transform;
		
		var leftAngle = leftAntenna.localEulerAngles;
		var rightAngle = rightAntenna.localEulerAngles;
		
		while (isSensing) 
		{
			// Each swing starts from the antenna's current angle, so swings chain without jumps.
			// It lasts 0.3 s because time gains deltaTime/0.3 per frame until it reaches 1.
			var startAngle = leftAntenna.localEulerAngles.z;
			var endAngle = Random.Range(70, 30);
			var duration = 0.3f;
			
			var time = 0.0f;
			// Because the loop checks isSensing every frame, StopSensing leaves the antennae
			// wherever they are mid-swing.
			while (time < 1.0f && isSensing) {
				time += Time.deltaTime / duration;
				
				leftAngle.z = Mathf.LerpAngle(startAngle, endAngle, time);
				leftAntenna.localEulerAngles = leftAngle;
				// The right antenna mirrors the left by taking its negated z angle.
				rightAngle.z = -leftAngle.z;
				rightAntenna.localEulerAngles = rightAngle;
				
				yield return null;
			}
		}
	}
	
	public IEnumerator Fly(bool takeOff)
	{
		if (takeOff) {
			yield return StartCoroutine(TakeOff());
		}
		
		isFlying = true;
		// This loop never ends on its own. It alternates fly2 and fly1 every 0.05 s until
		// StopFlying or Land clears isFlying.
		while (isFlying) {
			if (isFlying) {
				bodySprite.SetSprite("ladybug-fly2");
			}
			if (isFlying) {
				yield return new WaitForSeconds(0.05f);
			}
			if (isFlying) {
				bodySprite.SetSprite("ladybug-fly1");
			}
			if (isFlying) {
				yield return new WaitForSeconds(0.05f);
			}
		}
	}
	
	public IEnumerator TakeOff()
	{
		// Clearing isGiggling makes a running Giggle loop stop at its next check.
		isGiggling = false;
		
		bodySprite.SetSprite("ladybug-body2");
		yield return new WaitForSeconds(0.05f);
		bodySprite.SetSprite("ladybug-land");
		yield return new WaitForSeconds(0.05f);
		bodySprite.SetSprite("ladybug-fly1");
		yield return new WaitForSeconds(0.05f);
	}
	
	public IEnumerator Land()
	{
		// isFlying is cleared first so a running Fly loop exits before the landing frames. The
		// sequence ends on ladybug-body1, the same resting sprite Reset sets.
		isFlying = false;
		isGiggling = false;
		yield return new WaitForSeconds(0.05f);
		bodySprite.SetSprite("ladybug-fly1");
		yield return new WaitForSeconds(0.05f);
		bodySprite.SetSprite("ladybug-land");
		yield return new WaitForSeconds(0.05f);
		bodySprite.SetSprite("ladybug-body2");
		yield return new WaitForSeconds(0.05f);
		bodySprite.SetSprite("ladybug-body1");
	}
	
	public void StopFlying()
	{
		isFlying = false;
	}
	
	public void StopGiggling()
	{
		isGiggling = false;
	}
	
	public void Reset()
	{
		bodySprite.SetSprite("ladybug-body1");
	}
	
	public IEnumerator Giggle()
	{
		// Only one giggle runs at a time. A full giggle is five body2/body1 cycles of 0.1 s each,
		// about 0.5 s. When stopped early, it still sets body1 before exiting.
		if (isGiggling) {
			yield break;
		}

		isGiggling = true;
		
		for (var i = 0; i < 5 && isGiggling; i++)
		{
			bodySprite.SetSprite("ladybug-body2");
			if (isGiggling) {
				yield return new WaitForSeconds(0.05f) ;
			}
			
			bodySprite.SetSprite("ladybug-body1");
			if (isGiggling) {
				yield return new WaitForSeconds(0.05f);
			}
		}
		isGiggling = false;
	}
}
