using UnityEngine;
using System.Collections;

public class NativeAntController : WalkingBugController
{
	public bool EnableSensing = true;
	public Transform AntennaLeft;
	public Transform AntennaRight;
	
	private bool isSensing;
	
	public void Awake ()
	{
		base.Awake();
		
		walkAnimationName = animation.clip.name;
		walkSpeedFactor = 2.0f;
		
		// Calling the sensing property causes the _sense method to be called
		// unless sensing is disabled.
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
	
	private IEnumerator _sense()
	{
		float lastAngle = AntennaLeft.eulerAngles.z;
		
		lastAngle = 0.0f;
		while (isSensing) 
		{
			var randomAngle = Random.Range(-85, -35);
			
			var time = 0.0f;
			while (time < 1.0f && isSensing) {
				time += Time.deltaTime / 0.3f;
				AntennaLeft.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(lastAngle, randomAngle, time));
				AntennaRight.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(-lastAngle, -randomAngle, time));
				yield return null;
			}
			
			lastAngle = randomAngle;
		}
	}
	
	public void Sense ()
	{
		IsSensing = true;
	}
	
	public void StopSensing ()
	{
		IsSensing = false;
	}
	
	public void StopWalking()
	{
	    base.StopWalking();
	}
}
