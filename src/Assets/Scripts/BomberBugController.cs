/*
 * Drives a walking bug's antenna twitching and a gas attack. IsSensing starts a coroutine that
 * sweeps the left antenna toward random angles and mirrors it on the right. BlastGas spawns an
 * emitting copy of the particle template and plays two sounds. It then reports whether the
 * target's collider lies inside a sphere ahead of the bug.
 */
using UnityEngine;
using System.Collections;

public class BomberBugController : WalkingBugController
{
	private const string kSenseActionName = "Sense";
	
	public bool EnableSensing = false;
	
	public GameObject AntennaLeft = null;
	public GameObject AntennaRight = null;
	public ParticleEmitter StinkParticle = null;
	public AudioSource LaughAudio = null;
	public AudioSource PuffAudio = null;
	
	private bool isSensing = false;
	
	public void Awake()
	{
		walkAnimationName = "StinkBugWalk";
		walkSpeedFactor = 4.0f;
		base.Awake();
		
		// isSensing is first set to the opposite value so the setter's equality check cannot skip.
		// A true EnableSensing therefore starts the coroutine.
		isSensing = !EnableSensing;
		IsSensing = EnableSensing;
		
	}
	
	private void OnEnable()
	{
		base.OnEnable();
		
		// Clears the flag so the setter sees a change and starts a fresh _sense.
		if (isSensing)
		{
			isSensing = false;
			IsSensing = true;
		}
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
		Transform leftAntenna = AntennaLeft.transform;
		Transform rightAntenna = AntennaRight.transform;
		Vector3 leftAngle = leftAntenna.localEulerAngles;
		Vector3 rightAngle = rightAntenna.localEulerAngles;
		while (isSensing)
		{
			float startAngle = leftAntenna.localEulerAngles.z;
			// Integer arguments select the int overload, so endAngle is a whole number from -25 to
			// 24.
			float endAngle = Random.Range(-25, 25);
			const float duration = 0.3f;
			float time = 0.0f;
			while ((time < 1.0f) && isSensing)
			{
				time += Time.deltaTime/duration;
				// LerpAngle takes the shorter way round, so a start of 350 read back from
				// localEulerAngles moving to -20 sweeps 10 degrees rather than 370. Lerp clamps
				// time past 1.
				leftAngle.z = Mathf.LerpAngle(startAngle, endAngle, time);
				leftAntenna.localEulerAngles = leftAngle;
				rightAngle.z = -leftAngle.z;
				rightAntenna.localEulerAngles = rightAngle;
				
				yield return null;
			}
		}
	}
	
	public bool BlastGas(Transform target)
	{
		GameObject puffObj = Instantiate(StinkParticle.gameObject) as GameObject;
		puffObj.transform.parent = transform;
		puffObj.transform.localPosition = StinkParticle.transform.localPosition;
		puffObj.transform.localEulerAngles = Vector3.zero;
		puffObj.SetActive(true);
		puffObj.GetComponent<ParticleEmitter>().emit = true;
		
		LaughAudio.Play();
		PuffAudio.Play();
		
		// Predict impact point.
		Vector3 spewPoint = transform.TransformPoint(new Vector3(0, -500, 0));
		// The direction is the bug's local -Y axis in world space. The test point sits 225 units
		// along it, with z forced to -50.
		Vector3 spewDirection = (spewPoint - transform.position).normalized;
		Vector3 testPoint = transform.position + spewDirection * 225.0f;
		testPoint.z = -50.0f;
		
		// Do sampling around the impact point.
		var touches = Physics.OverlapSphere(testPoint, 120.0f);
		foreach (var touch in touches)
		{
			// Test if target is struck.
			if (touch.transform.Equals(target))
			{
				return true;
			}
		}
		
		return false;
	}
}
