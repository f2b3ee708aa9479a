/*
 * Adds antenna sensing to a walking bug. Setting IsSensing to true starts a coroutine that swings
 * the antennas to random mirrored angles. Clearing the flag ends that loop at its next check.
 */
using UnityEngine;
using System.Collections;

public class MortyBugController : WalkingBugController
{
	private const string kSenseActionName = "Sense";
	
	public bool EnableSensing;
	
	public GameObject AntennaLeft;
	public GameObject AntennaRight;
	
	private bool isSensing;
	
	public void Awake()
	{
		this.walkAnimationName = "MortyWalk";
		this.walkSpeedFactor = 3f;
		
		base.Awake();
		
		// Setting the field to the opposite value first makes the setter pass its equality check,
		// so it starts the coroutine when sensing is enabled.
		this.isSensing = !this.EnableSensing;
		this.IsSensing = this.EnableSensing;
	}
	
	private void OnEnable()
	{
		base.OnEnable();
		
		if (this.isSensing)
		{
			this.isSensing = false;
			this.IsSensing = true;
		}
	}
	
	public bool IsSensing
	{
		get
		{
			return this.isSensing;
		}
		set
		{
			if (this.isSensing == value)
				return;
			this.isSensing = value;
			if (this.isSensing)
				StartCoroutine(_sense());
		}
	}
	
	public void Sense()
	{
		this.IsSensing = true;
	}
	
	public void StopSensing()
	{
		this.IsSensing = false;
	}
	
	private IEnumerator _sense()
	{
		Transform leftAntenna = AntennaLeft.transform;
		Transform rightAntenna = AntennaRight.transform;
		
		Vector3 leftAngle = leftAntenna.localEulerAngles;
		Vector3 rightAngle = rightAntenna.localEulerAngles;
		
		while(isSensing)
		{
			float startAngle = leftAntenna.localEulerAngles.z;
			// The integer range gives 25 to 64 degrees, reached over 0.3 seconds; the right
			// antenna takes the negated angle, so left 40 gives right -40.
			float endAngle = UnityEngine.Random.Range(25, 65);
			float duration = 0.3f;
			
			float time = 0;
			while(time < 1 && isSensing)
			{
				time += Time.deltaTime / duration;
				
				leftAngle.z = Mathf.LerpAngle(startAngle, endAngle, time);
				leftAntenna.localEulerAngles = leftAngle;
				
				rightAngle.z = -leftAngle.z;
				rightAntenna.localEulerAngles = rightAngle;
				
				yield return null;
			}
		}
	}
}
