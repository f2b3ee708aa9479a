/*
 * Moves a kid ladybug on a maze tile. Any ActorController touching its trigger starts follow,
 * which turns the kid toward the actor while it is close and chases it at mid range. Once the
 * actor is 900 or more away, stopFollowing settles the kid on its cell centre, sets it crying and
 * rearms the trigger. Finished, called with the tile, ends following and walks the kid past the
 * bug to the tile's Mother, then turns both toward each other.
 */
using UnityEngine;
using System.Collections;

public class AdventureMazeBabyBabyController : MonoBehaviour
{
	public AdventureMazeBabyTileController TileController;

	bool isFinished;
	bool isFollowing;
	public bool IsFollowing
	{
		get { return isFollowing; }
	}

	KidLadybugController kid;
	
	const float kMaxFollowingDistance = 900; // Don't use squared

	void Awake()
	{
		kid = GetComponent<KidLadybugController>();
		kid.IsCrying = true;
	}
	
	bool hasNarrated;

	/// <summary>
	/// Any collider with an ActorController starts following. follow turns this trigger off, so
	/// another follow starts only after stopFollowing turns it back on. The SomeoneLost narration
	/// plays once per kid.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		ActorController actor = other.GetComponent<ActorController>();
		if (actor == null)
		{
			return;
		}

		StartCoroutine(follow(other.transform));
		if (! hasNarrated)
		{
			StartCoroutine(NarrationController.Manager.SomeoneLost(0.75F));
			hasNarrated = true;
		}
	}

	IEnumerator follow(Transform bugTransform)
	{
		if (isFinished)
		{
			yield break;
		}
		
		isFollowing = true;
		kid.IsCrying = false;
		kid.RespondGibberish();
		collider.enabled = false;

		Collider barrier = transform.FindChild("Barrier").collider;

		ActorController babyActor = GetComponent<ActorController>();
		babyActor.EmitExclamation(1, transform.position, 150);
		babyActor.StartMoving();
		
		Transform babyTransform = transform;
		
		// passCount lets the kid laugh after every chase phase except the first.
		int passCount = 0;
		while (true)
		{
			passCount++;
			
			Vector3 babyPosition = babyTransform.position;
			Vector3 bugPosition = bugTransform.position;
			float distance = PathController.DistanceBetween(babyPosition, bugPosition);
			
			Vector3 babyEulerAngles = Vector3.zero;
			// Within 420 units the kid only turns toward the actor, easing its z angle toward the
			// AngleBetween result offset by -90.
			while (distance < 420)
			{
				babyPosition = babyTransform.position;
				bugPosition = bugTransform.position;
				distance = PathController.DistanceBetween(babyPosition, bugPosition);
				float angle = PathController.AngleBetween(babyPosition, bugPosition) - 90;
				babyEulerAngles = babyTransform.eulerAngles;
				babyEulerAngles.z = Mathf.LerpAngle(babyEulerAngles.z, angle, Time.deltaTime * 5);
				babyTransform.eulerAngles = babyEulerAngles;
				if (isFinished)
				{
					yield break;
				}
				yield return null;
			}
			
			float speed = 0;
			// Chases while the actor is between 350 and 900 units away. Speed eases toward 768
			// beyond 450 and toward 0 inside 400; at 60 frames a second the first step from rest
			// is about 12.8. The gap between 350 and 420 keeps the turn and chase phases from
			// alternating every frame.
			while ((distance > 350) && (distance < kMaxFollowingDistance))
			{
				babyPosition = babyTransform.position;
				bugPosition = bugTransform.position;
				distance = PathController.DistanceBetween(babyPosition, bugPosition);
				
				if (speed < 768 && distance > 450)
				{
					speed = Mathf.Lerp(speed, 768, Time.deltaTime);
				}
				
				if (speed > 0 && distance < 400)
				{
					speed = Mathf.Lerp(speed, 0, Time.deltaTime);
				}
				
				Vector3 directionToBug = (bugPosition - babyPosition).normalized;
				directionToBug.z = 0;
		
				// The kid's own Barrier is off during the look-ahead so the sphere test does not
				// report it. That test uses radius 30, 100 units ahead, on layer mask 1024 (layer
				// 10). The kid moves only when the sphere is clear.
				barrier.enabled = false;
				int avoidanceLayer = 1024; // 10
				Vector3 tryToLookThisManyPixelsAhead = babyTransform.TransformPoint(new Vector3(0, 100, 0));
				bool collisionAhead = Physics.CheckSphere(tryToLookThisManyPixelsAhead, 30, avoidanceLayer);
				if (! collisionAhead)
				{
					babyPosition += ((directionToBug) * speed * Time.deltaTime);
					babyTransform.position = babyPosition;
				}
				barrier.enabled = true;

				if (isFinished)
				{
					yield break;
				}
				yield return null;
			}
			
			if (passCount > 1 && ! isFinished)
			{
				kid.RespondLaugh();
			}
			
			// At 900 or more the chase ends: the kid returns to its cell and this coroutine stops.
			// A new trigger starts a fresh follow.
			if (distance >= kMaxFollowingDistance)
			{
				yield return StartCoroutine(stopFollowing());
				if (isFinished)
				{
					yield break;
				}
				yield break;
			}
			
			if (isFinished)
			{
				yield break;
			}

			yield return null;
		}
	}

	IEnumerator stopFollowing()
	{
		isFollowing = false;

		Vector3 babyPosition = transform.position;
		Vector2 babyCell = TileController.CellForWorldPosition(babyPosition);
		// The kid settles at the centre of its current cell at z -50, moving at 384 units a
		// second.
		Vector3 cellPosition = TileController.CellPosition((int)babyCell.x, (int)babyCell.y);
		cellPosition.z = -50;
		
		float distance = PathController.DistanceBetween(cellPosition, babyPosition);
		float duration = distance / 384;
		yield return StartCoroutine(Vector3Easing.MoveTo(transform, cellPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

		kid.RespondCry();

		if (! isFinished)
		{
			kid.IsCrying = true;
		}
		
		collider.enabled = true;
	}

	public IEnumerator Finished()
	{
		// isFinished makes any running follow loop exit at its next check.
		isFinished = true;

		isFollowing = false;
		collider.enabled = false;
		kid.IsCrying = false;

		yield return StartCoroutine(approach(TileController.Mother.transform));
	}

	/// <summary>
	/// Builds two three-point paths 225 units to the left and right of the kid-to-Mother direction,
	/// passing beside the bug and ending beside the Mother, and keeps the shorter one. That path is
	/// resampled with 50 and walked at 768 units a second. The kid then turns to the Mother, and
	/// after 0.25 seconds the Mother turns back.
	/// </summary>
	IEnumerator approach(Transform motherTransform)
	{
		float angle = PathController.AngleBetween(transform.position, TileController.Mother.transform.position);

		Vector3[] path1 = new Vector3[3];
		path1[0] = transform.position;
		path1[1] = PathController.ProjectedOffset(angle - 90, 225) + TileController.GameController.Bug.transform.position;
		path1[2] = PathController.ProjectedOffset(angle - 90, 225) + TileController.Mother.transform.position;

		float distance1 = PathController.PathLength(path1);

		Vector3[] path2 = new Vector3[3];
		path2[0] = transform.position;
		path2[1] = PathController.ProjectedOffset(angle + 90, 225) + TileController.GameController.Bug.transform.position;
		path2[2] = PathController.ProjectedOffset(angle + 90, 225) + TileController.Mother.transform.position;

		
		float distance2 = PathController.PathLength(path2);
		
		Vector3[] path = path1;
		if (distance1 > distance2)
		{
			path = path2;
		}
		
		path = PathController.EqualizeBezierPath(path, 50);
		
		float duration = PathController.PathLength(path) / 768F;
		yield return StartCoroutine(Vector3Easing.MovePath(transform, path, duration, FloatEasing.EaseTypeEnum.EaseInOutQuad));

		float angleBetween = PathController.AngleBetween(transform.position, TileController.Mother.transform.position);
		StartCoroutine(FloatEasing.RotateTo(this.transform, angleBetween - 90, 0.5F, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		kid.RespondMama();
		yield return new WaitForSeconds(0.25F);
		yield return StartCoroutine(FloatEasing.RotateTo(TileController.Mother.transform, angleBetween + 90, 0.5F, FloatEasing.EaseTypeEnum.EaseInOutQuad));
	}
}
