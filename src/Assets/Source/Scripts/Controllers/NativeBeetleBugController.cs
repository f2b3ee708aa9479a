/*
 * A walking beetle with antennae that wiggle through the same sensing mechanism as the ladybug.
 * The IsSensing setter starts the _sense coroutine only on a false-to-true change. The loop runs
 * while isSensing is true, and OnEnable restarts it after the object is disabled and re-enabled.
 * Walk settings are assigned before base.Awake so the base initialization sees them.
 */
using UnityEngine;
using System.Collections;

public class NativeBeetleBugController : WalkingBugController
{
	private const string kSenseActionName = "Sense";
	
	public bool EnableSensing;
	public GameObject AntennaLeft;
	public GameObject AntennaRight;
	
	private bool isSensing;
	
	public void Awake()
	{
		walkAnimationName = "RainbowBugWalk";
		walkSpeedFactor = 2.0f;
		
		base.Awake();
		
		// Calling the sensing property causes the _sense method to be called
		// unless sensing is disabled.
		isSensing = !EnableSensing;
		// isSensing is set to the opposite first because the setter ignores an unchanged value.
		// Otherwise a true EnableSensing would never start the coroutine.
		IsSensing = EnableSensing;
	}
	
	private void OnEnable()
	{
		base.OnEnable();
		
		// Since sensing uses a coroutine, it needs to be restarted after the object is 
		// Disabled and reenabled.
		if (isSensing)
		{
			isSensing = false;
			// This is cleared first so the setter sees a real change and starts a new coroutine.
			IsSensing = true;
		}   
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
			// Each 0.3 s swing runs from the current angle to a random integer target between -5
			// and 20.
			var startAngle = leftAntenna.localEulerAngles.z;
			var endAngle = Random.Range(-5, 20);
			var duration = 0.3f;
			
			var time = 0.0f;
			while (time < 1.0f && isSensing) {
				time += Time.deltaTime / duration;
				
				leftAngle.z = Mathf.LerpAngle(startAngle, endAngle, time);
				leftAntenna.localEulerAngles = leftAngle;
				// The right antenna takes the negated angle, so the two move as mirror images.
				rightAngle.z = -leftAngle.z;
				rightAntenna.localEulerAngles = rightAngle;
				
				yield return null;
			}
		}
	}
}
