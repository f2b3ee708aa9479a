/*
 * Drives a dragon that crosses the camera view, dives at the bug when it gets near, and then flies
 * away. Launch moves the dragon in a straight line past the camera. It starts attack once the bug
 * is within attack distance, is neither protected nor caught, and the game is enabled. The attack
 * ends in one of two ways: a catch hands off to the tile controller's DragonCaught, and a timeout
 * or protection leads to flee. Flee and ReturnBug are public, and the isFleeing flag stops both
 * Launch and any repeated flee.
 */
using UnityEngine;
using System.Collections;

public class AdventureHideRunDragonController : MonoBehaviour
{
	protected Transform bug;
	public Transform Bug
	{
		get { return bug; }
		set { bug = value; }
	}
	
	protected AdventureHideRunTileController tileController;
	public AdventureHideRunTileController TileController
	{
		get { return tileController; }
		set { tileController = value; }
	}

	protected CameraController cameraController;
	public CameraController CameraController
	{
		get { return cameraController; }
		set { cameraController = value; }
	}

	protected DragonBugController dragonController;
	/// <summary>
	/// Generation counter for flash. Raising it makes any running flash loop see a mismatch and
	/// exit, so only the newest loop controls the light.
	/// </summary>
	protected int flashingIndex;
	/// <summary>
	/// Set once by flee. Later flee calls return at once, and Launch stops moving the dragon.
	/// </summary>
	protected bool isFleeing;

	protected float attackDistance = 512.0F;
	public float AttackDistance
	{
		get { return attackDistance; }
		set { attackDistance = value; }
	}

	protected float catchDistance = 40.0F;
	protected float attackSpeed = 750.0F;
	public float AttackSpeed
	{
		get { return attackSpeed; }
		set { attackSpeed = value; }
	}

	protected float attackForce = 75.0F;
	protected float attackDuration = 5.0F;

	void Awake()
	{
		dragonController = GetComponent<DragonBugController>();
	}

	IEnumerator flash() 
	{
		flashingIndex++;
		int currentIndex = flashingIndex;
		while (flashingIndex == currentIndex)
		{
			dragonController.IsLightOn = true;
			if (flashingIndex == currentIndex)
			{
				yield return new WaitForSeconds(0.25F);
			}
			
			// Rechecking after each wait stops a loop that was already ended from switching the
			// light back on or off.
			if (flashingIndex == currentIndex)
			{
				dragonController.IsLightOn = false;
			}
			
			if (flashingIndex == currentIndex)
			{
				yield return new WaitForSeconds(0.25F);
			}
		}
	}

	void stopFlashing() 
	{
		flashingIndex++;
		dragonController.IsLightOn = false;
	}

	IEnumerator attack() 
	{
		// Squared distances avoid a square root, so 40 is compared as 1600.
		float catchDistanceSqr = catchDistance * catchDistance;

		Transform transformRef = transform;

		FlyingBugController flyingController = GetComponent<FlyingBugController>();
		flyingController.AutoFace();
		flyingController.Swarm(bug.gameObject, attackSpeed, attackForce);
		StartCoroutine(flash());
		
		float time = 0;
		// The chase lasts at most attackDuration, 5 seconds. It also ends once the bug is
		// protected or caught, and any of these leads to a normal-speed flee.
		while ((time < attackDuration) && (! tileController.IsBugProtected) && (! tileController.IsBugCaught)) 
		{
			time += Time.deltaTime;

			Vector3 dragonPosition = transformRef.position;
			Vector3 offset = dragonPosition - Bug.position;
			// Depth is ignored, so only the 2D distance counts.
			offset.z = 0;
			float distanceSqr = offset.sqrMagnitude;
			
			if (distanceSqr <= catchDistanceSqr)
			{
				// Caught
				StartCoroutine(tileController.DragonCaught(this));
				// Returning here skips the flee, leaving the next step to DragonCaught.
				yield break;
			}
			
			yield return null;
		}

		StartCoroutine(flee(false));
	}

	public void Flee() 
	{
		StartCoroutine(flee(true));
	}

	IEnumerator flee(bool quickly) 
	{
		if (isFleeing)
		{
			yield break;
		}
		
		isFleeing = true;

		stopFlashing();

		Transform transformRef = transform;

		// Launch sets the rotation to launchAngle - 90, so adding 90 back recovers the heading.
		// The target point lies 7680 units ahead along it.
		float angle = (transformRef.eulerAngles.z - 90.0F) * Mathf.Deg2Rad;
		
		Transform cameraTransform = cameraController.transform;
		Vector3 cameraPosition = cameraTransform.position;
		Vector3 endPosition = transformRef.position;
		endPosition.x += Mathf.Cos(angle) * 5120 * 1.5F;
		endPosition.y += Mathf.Sin(angle) * 5120 * 1.5F;

		FlyingBugController flyingController = GetComponent<FlyingBugController>();
		// A quick flee triples both speed and force, to 2250 and 225.
		flyingController.Swarm(endPosition, attackSpeed * (quickly ? 3: 1), attackForce * (quickly ? 3: 1));

		bool isPossiblyVisible = true;
		const float minDistance = 4096;
		const float minDistanceSqr = minDistance * minDistance;

		while (isPossiblyVisible) 
		{
			cameraPosition = cameraTransform.position;
			Vector3 offset = transformRef.position - cameraPosition;
			offset.z = 0;
			
			float distanceSqr = offset.sqrMagnitude;
			// The dragon is destroyed only once it is more than 4096 units from the camera in x-y,
			// compared squared as 16777216.
			if (distanceSqr > minDistanceSqr)
			{
				isPossiblyVisible = false;
			}
			else
			{
				yield return null;
			}
		}
		
		Destroy(gameObject);
	}
	
	public IEnumerator ReturnBug(Vector3 returnPosition)
	{
		Transform transformRef = transform;

		Transform originalParent = bug.parent;
		// Parenting the bug to the dragon makes it travel with the dragon. Its parent and z are
		// restored on arrival.
		bug.parent = transform;
		
		Vector3 originalPosition = bug.position;
		bug.position = new Vector3(originalPosition.x, originalPosition.y, transform.position.z + 5);
		
		float force = attackForce;

		FlyingBugController flyingController = GetComponent<FlyingBugController>();
		flyingController.Swarm(returnPosition, attackSpeed, attackForce);
		bool hasArrived = false;
		float elapsedTime = 0;
		while (! hasArrived)
		{
			Vector3 offset = transformRef.position - returnPosition;
			offset.z = 0;
			
			float distanceSqr = offset.sqrMagnitude;
			// Arrival means within about 38.7 units, the square root of 1500.
			if (distanceSqr < 1500.0F)
			{
				hasArrived = true;
			}

			elapsedTime += Time.deltaTime;
			// Every half second the force grows by attackForce: 75, 150, 225 and so on. Additions
			// stop once it reaches 10000.
			if (elapsedTime >= 0.5F)
			{
				if (force < 10000.0F)
				{
					force += attackForce;
				}

				flyingController.Swarm(returnPosition, attackSpeed, force);
				elapsedTime = 0;
			}

			yield return null;
		}

		bug.parent = originalParent;
		bug.position = new Vector3(bug.position.x, bug.position.y, originalPosition.z);

		StartCoroutine(flee(false));
	}
	
	public IEnumerator Launch()
	{
		float attackDistanceSqr = attackDistance * attackDistance;

		Transform transformRef = transform;

		Transform cameraTransform = cameraController.transform;
		Vector3 cameraPosition = cameraTransform.position;

		// The start point lies on an ellipse around the camera, 1228.8 by 921.6 units. The heading
		// points back across the camera, give or take 25 degrees.
		float angle = Random.value * 360;
		float launchAngle = angle + 180.0F + Random.Range(-25.0F, 25.0F);

		transformRef.eulerAngles = new Vector3(0, 0, launchAngle - 90);

		angle *= Mathf.Deg2Rad;
		launchAngle *= Mathf.Deg2Rad;
		
		Vector3 startPosition = cameraPosition;
		startPosition.z = -1200.0F + (Random.value * 5);
		startPosition.x += Mathf.Cos(angle) * 2048 * 0.6F;
		startPosition.y += Mathf.Sin(angle) * 1536 * 0.6F;
		
		Vector3 endPosition = startPosition;
		endPosition.x += Mathf.Cos(launchAngle) * 5120 * 1.5F;
		endPosition.y += Mathf.Sin(launchAngle) * 5120 * 1.5F;
		
		// Time runs from 0 to 1 over 10 seconds, covering the 7680-unit path.
		float duration = 10;
		float time = 0;
		while (time < 1)
		{
			// Flee may have been started from outside, so movement stops here.
			if (isFleeing)
			{
				break;
			}
			
 			time += Time.deltaTime / duration;
			Vector3 dragonPosition = Vector3.Lerp(startPosition, endPosition, time);
			transformRef.position = dragonPosition;
			
			if (! tileController.IsBugProtected && ! tileController.IsBugCaught)
			{
				Vector3 offset = dragonPosition - Bug.position;
				offset.z = 0;
				float distanceSqr = offset.sqrMagnitude;

				if ((distanceSqr < attackDistanceSqr) && tileController.GameController.IsEnabled)
				{
					StartCoroutine(attack());
					yield break;
				}
			}
			
			yield return null;
		}
		
		// A fleeing dragon is destroyed by flee once out of range, not here.
		if (! isFleeing)
		{
			Destroy(gameObject);
		}
	}
}
