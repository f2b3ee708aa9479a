/*
 * Runs a tile where the bug hides under mushrooms while dragons are launched at it. OnTileBuild
 * sets the difficulty from the adventure level, chooses the furthest exit, then scatters mushrooms
 * on a jittered grid that is shuffled and thinned to a level-dependent spacing. OnTileStart moves
 * the bug under the nearest mushroom and starts monitorBug, which launches dragons on a random
 * timer and raycasts each frame to set IsBugProtected. DragonCaught has the bug carried back to
 * the entry cell and lowers the level after repeated catches. ShowHelp chains mushrooms greedily
 * toward the exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureHideRunTileController : AdventureTileEmptyController
{
	public GameObject[] PatchPrefabs;
	public GameObject[] SmallFlowerPrefabs;
	public GameObject[] MushroomPrefabs;
	public GameObject[] DragonPrefabs;
	
	public static TileMetaDataStruct MetaData
	{
		get { return new TileMetaDataStruct(TileIdEnum.HideRunTileId, TileIdEnum.HideRunTileId, 1, LevelEnum.CopperLevel, false, true, true, "FastStyle"); }
	}
	
	/// <summary>
	/// True when the camera ray through the bug's screen point first hits a collider not named
	/// "Bug". Only monitorBug sets it, and it is left unchanged while the bug is caught or when the
	/// ray hits nothing.
	/// </summary>
	protected bool isBugProtected;
	public bool IsBugProtected
	{
		get { return isBugProtected; }
	}
	
	/// <summary>
	/// Set while dragonReturn is carrying the bug back. It stops a second catch from starting
	/// another return, and it pauses the cover check in monitorBug.
	/// </summary>
	protected bool isBugCaught;
	public bool IsBugCaught
	{
		get { return isBugCaught; }
	}

	protected Transform mushroomsTransform;
	/// <summary>
	/// Catches since Level was last set; reaching kCatchCountTilLevelDown lowers the level, and the
	/// setter resets it to zero.
	/// </summary>
	protected int catchCount;

	private LevelEnum level;
	/// <summary>
	/// Setting the level recomputes every difficulty value from range = level / 5 clamped to 0..1.
	/// For level value 2, range is 0.4, giving spacing 768, small-cap chance 0.2, launch interval
	/// 2.2 to 3.8 seconds and attack speed 700. Values below 1 are replaced by WoodLevel.
	/// </summary>
	private LevelEnum Level
	{
		get { return level; }
		set
		{
			if ((int)value < 1)
			{
				value = LevelEnum.WoodLevel;
			}

			catchCount = 0;

			level = value;

			float range = Mathf.Clamp01(((int)level) / 5.0F);
			minAllowableSpacing = 600 + (range * 420);
			chanceOfSmallMushroom = range * 0.5F;

			launchMinTime = 3.0F - (range * 2.0F);
			launchMaxTime = 5.0F - (range * 3.0F);

			attackDistance = 350 + (kCameraPanSpeed * range);
			attackSpeed = 500 + (500 * range);
		}
	}

	private float launchMinTime;
	private float launchMaxTime;
	private float attackDistance;
	private float attackSpeed;
	private float minAllowableSpacing;
	private float chanceOfSmallMushroom;


	protected override void OnTileBuild()
	{
		// Must come first: minAllowableSpacing and chanceOfSmallMushroom, used below, are computed
		// by the Level setter.
		Level = gameController.Adventure.Level;

		const float cellSize = 128;
		const float jitterMin = 10;
		const float jitterMax = 50;

		// The exit is fixed here because the clearing step below keeps spots away from
		// ExitPosition.
		this.exitPosition = FurthestExitPosition(ExitSide, EntrySide, EntryPosition);

		base.OnTileBuild();

		mushroomsTransform = transform.FindChild("Mushrooms");

		const float width = 4096;
		const float height = 4096;
		// 4096 / 128 = 32, minus one gives a 31 by 31 grid of candidate spots; basePosition shifts
		// the grid so the 4096 square is centred on the Mushrooms origin.
		int cellCountX = Mathf.FloorToInt(width / cellSize) - 1;
		int cellCountY = Mathf.FloorToInt(height / cellSize) - 1;
		Vector3 basePosition = new Vector3(width * -0.5F, height * -0.5F, 0);
		List<Vector3> patchList = new List<Vector3>();

		// Entry and exit are converted into the Mushrooms local space so they compare with the
		// grid positions, which are also local. Spots within 300 units of either are skipped.
		Vector3 entryPosition = mushroomsTransform.InverseTransformPoint(CellPosition(EntryPosition.X, EntryPosition.Y));
		Vector3 exitPosition = mushroomsTransform.InverseTransformPoint(CellPosition(ExitPosition.X, ExitPosition.Y));

		for (int x = 0; x < cellCountX; x++)
		{
			for (int y = 0; y < cellCountY; y++)
			{
				Vector3 position = basePosition + new Vector3(x * cellSize + UnityEngine.Random.Range(jitterMin, jitterMax), y * cellSize + UnityEngine.Random.Range(jitterMin, jitterMax), 0);
				
				bool add = true;

				float entryDistance = (position - entryPosition).magnitude;
				float exitDistance = (position - exitPosition).magnitude;
				if (entryDistance < 300.0F)
				{
					add = false;
				}

				if (exitDistance < 300.0F)
				{
					add = false;
				}

				if (add)
				{
					patchList.Add(position);
				}
			}
		}

		// Shuffle, so that when culling we don't bias towards the beginning or end
		for (int index = 0; index < patchList.Count; index++)
		{
			int swapIndex = UnityEngine.Random.Range(0, patchList.Count);
			if (swapIndex != index)
			{
				Vector3 temp = patchList[index];
				patchList[index] = patchList[swapIndex];
				patchList[swapIndex] = temp;
			}
		}

		// Cull
		for (int index = 0; index < patchList.Count; index++)
		{
			Vector3 position = patchList[index];

			// For each surviving spot, removes every later spot closer than minAllowableSpacing.
			// Walking backwards keeps RemoveAt from shifting indexes still to be checked. Earlier
			// spots are never removed here, so any two spots left are at least that spacing apart.
			for (int cullIndex = patchList.Count - 1; cullIndex > index; cullIndex--)
			{
				Vector3 cullPosition = patchList[cullIndex];

				Vector3 offset = position - cullPosition;
				float distance = offset.magnitude;
				if (distance < minAllowableSpacing)
				{
					patchList.RemoveAt(cullIndex);
				}
			}
		}

		// Instantiate mushrooms.
		foreach (Vector3 position in patchList)
		{
			GameObject mushroom = Instantiate(MushroomPrefabs[UnityEngine.Random.Range(0, MushroomPrefabs.Length)]) as GameObject;
			mushroom.SetActive(true);
			mushroom.name = "Mushroom";
			mushroom.transform.parent = mushroomsTransform;
			mushroom.transform.localPosition = position + new Vector3(0, 0, kEnvironmentFlowerZ);
			ForestMushroomController mushroomController = mushroom.GetComponent<ForestMushroomController>();
			// With probability chanceOfSmallMushroom the cap is CapType5 or CapType1 at even odds.
			// Otherwise it is CapType2 or one of the next two cap types, since Random.Range with
			// ints excludes the upper bound 3.
			if (UnityEngine.Random.value < chanceOfSmallMushroom)
			{
				mushroomController.CapType = (ForestMushroomController.CapTypeEnum)((UnityEngine.Random.value < 0.5F) ? (int)ForestMushroomController.CapTypeEnum.CapType5 : (int)ForestMushroomController.CapTypeEnum.CapType1);
			}
			else
			{
				mushroomController.CapType = (ForestMushroomController.CapTypeEnum)(((int)ForestMushroomController.CapTypeEnum.CapType2 + UnityEngine.Random.Range(0, 3)));
			}
			mushroomController.ParallaxManager = mazeController.DefaultParallaxManager;
		}

		Transform contentTransform = transform.FindChild("Content");
		// Turns the Content group by a random quarter turn, and each child by a random angle with
		// a z offset between 0 and 1.
		contentTransform.Rotate(0, 0, UnityEngine.Random.Range(0, 4) * 90);
		foreach (Transform child in contentTransform)
		{
			child.Rotate(0, 0, UnityEngine.Random.value * 360);
			child.Translate(0, 0, UnityEngine.Random.value);
		}
	}

	/// <summary>
	/// Spawns a random dragon prefab as a child of this tile, where OnTileFinished later finds it.
	/// It passes in the bug, the camera and the current attack distance and speed, then starts the
	/// dragon's launch coroutine.
	/// </summary>
	void dragonLaunch()
	{
		GameObject dragon = Instantiate(DragonPrefabs[UnityEngine.Random.Range(0, DragonPrefabs.Length)]) as GameObject;
		dragon.name = "Dragon";
		dragon.SetActive(true);
		dragon.transform.parent = transform;
		AdventureHideRunDragonController dragonController = dragon.GetComponent<AdventureHideRunDragonController>();
		dragonController.Bug = gameController.Bug.transform;
		dragonController.TileController = this;
		dragonController.CameraController = cameraController;
		dragonController.AttackDistance = attackDistance;
		dragonController.AttackSpeed = attackSpeed;
		StartCoroutine(dragonController.Launch());
	}

	protected override IEnumerator OnTileStart()
	{
		// Player control is off while the bug runs to the nearest mushroom; the dragon timer
		// starts only once that move ends.
		gameController.Bug.IsEnabled = false;
		yield return StartCoroutine(bugHide());
		gameController.Bug.IsEnabled = true;
		StartCoroutine(monitorBug());
	}
	
	protected override IEnumerator OnTileFinished()
	{
		base.OnTileFinished();

		print("exiting tile");
		// Every dragon still parented under the tile is told to flee.
		AdventureHideRunDragonController[] dragons = transform.GetComponentsInChildren<AdventureHideRunDragonController>();
		foreach (AdventureHideRunDragonController dragon in dragons)
		{
			dragon.Flee();
		}
		yield break;
	}

	/// <summary>
	/// Returns early for a finished tile, a catch already in progress or a disabled game. Otherwise
	/// it takes control from the player and has the dragon carry the bug to the entry cell. After
	/// half a second it hides the bug under the nearest mushroom again and restores control.
	/// </summary>
	private IEnumerator dragonReturn(AdventureHideRunDragonController dragon)
	{
		if (isFinished)
		{
			yield break;
		}

		if (isBugCaught)
		{
			yield break;
		}
		
		if (! gameController.IsEnabled)
		{
			yield break;
		}
		
		isBugCaught = true;
		gameController.Bug.Actor.CancelHit(false);
		gameController.Bug.IsEnabled = false;

		Vector3 returnPosition = CellPosition(EntryPosition.X, EntryPosition.Y);
		yield return StartCoroutine(dragon.ReturnBug(returnPosition));
		yield return new WaitForSeconds(0.5F);

		yield return StartCoroutine(bugHide());
		gameController.Bug.IsEnabled = true;

		isBugCaught = false;
	}

	public IEnumerator DragonCaught(AdventureHideRunDragonController dragon)
	{
		// Narration and the return run as separate coroutines, so this finishes at once.
		// catchCount rises even when dragonReturn stops on its guards. With
		// kCatchCountTilLevelDown at 2, the second catch lowers the level by one and the setter
		// restarts the count.
		StartCoroutine(NarrationController.Manager.CaughtSeen(1.25F));
		StartCoroutine(dragonReturn(dragon));

		catchCount++;
		if (catchCount >= kCatchCountTilLevelDown)
		{
			Level = (LevelEnum)(Level - 1);
		}
		yield break;
	}
	
	protected const int kCatchCountTilLevelDown = 2;

	/// <summary>
	/// Finds the mushroom child nearest the bug, using -1 to mark none found yet, and moves the bug
	/// there with the bug's own z kept. Duration is distance / kTileSpacing, so the bug covers
	/// kTileSpacing units a second. It relies on mushroomsTransform, which OnTileBuild sets.
	/// </summary>
	protected IEnumerator bugHide()
	{
 		Vector3 bugPosition = gameController.Bug.transform.position;

		Vector3 closestPosition = Vector3.zero;
		float closestDistance = -1;
		foreach (Transform mushroomTransform in mushroomsTransform)
		{
			Vector3 offset = mushroomTransform.position - bugPosition;
			float distance = offset.magnitude;
			if ((distance < closestDistance) || (closestDistance == -1))
			{
				closestDistance = distance;
				closestPosition = mushroomTransform.position;
			}
		}
		closestPosition.z = bugPosition.z;

		gameController.Bug.Actor.StartMoving();
		float duration = closestDistance / kTileSpacing;

		yield return StartCoroutine(gameController.Bug.MoveTo(closestPosition, duration));
	}

	IEnumerator monitorBug()
	{
		// Starting at 99 makes the first dragon launch on the first frame, since launchMaxTime is
		// at most 5 seconds.
		float timeSinceLastLaunch = 99;
		float timeForNextLaunch = UnityEngine.Random.Range(launchMinTime, launchMaxTime);

		while (! isFinished)
		{
			timeSinceLastLaunch += Time.deltaTime;
			if (timeSinceLastLaunch > timeForNextLaunch)
			{
				dragonLaunch();
				timeSinceLastLaunch = 0;
				timeForNextLaunch = UnityEngine.Random.Range(launchMinTime, launchMaxTime);
			}
			
			if (! isBugCaught)
			{
				Vector3 bugPosition = gameController.Bug.transform.position;
				
				// Converting the bug to a screen point and back to a ray casts from the camera
				// through the bug, so the first collider hit is whatever lies in front of it.
				Vector3 screenPoint = cameraController.camera.WorldToScreenPoint(bugPosition);
				Ray ray = cameraController.camera.ScreenPointToRay(screenPoint);
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit))
				{
					isBugProtected = hit.collider.name != "Bug";
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// Picks the next hop toward the exit from mushrooms other than the current position that are
	/// strictly nearer the exit in x and y, minimising 1.25 times the hop plus the remaining
	/// distance. From a spot 1000 from the exit, a mushroom 200 away and 850 from the exit scores
	/// 1100, beating one 500 away and 520 from the exit at 1145. Returns Vector3.zero when none is
	/// nearer.
	/// </summary>
	private Vector3 closestPositionTowardsExit(Vector3 currentPosition, Vector3 exitPosition)
	{
		Vector3 offset = currentPosition - exitPosition;
		offset.z = 0;
		float currentPositionToExitDistance = offset.magnitude;

		Vector3 bestPosition = Vector3.zero;
		float shortestDistance = -1;
		foreach (Transform mushroomTransform in mushroomsTransform)
		{
			Vector3 mushroomPosition = mushroomTransform.position;
			if (!mushroomPosition.Equals(currentPosition))
			{	
				offset = currentPosition - mushroomPosition;
				offset.z = 0;
				float currentPositionToMushroomDistance = offset.magnitude;

				offset = exitPosition - mushroomPosition;
				offset.z = 0;
				float mushroomToExitDistance = offset.magnitude;

				// Favor fewest number of jumps...
				float totalDistance = currentPositionToMushroomDistance * 1.25F + mushroomToExitDistance;

				if ((totalDistance < shortestDistance) || (shortestDistance == -1))
				{
					if (mushroomToExitDistance < currentPositionToExitDistance)
					{
						bestPosition = mushroomPosition;
						shortestDistance = totalDistance;
					}
				}
			}
		}

		return bestPosition;
	}

	/// <summary>
	/// Chains closestPositionTowardsExit from the bug's position until it returns Vector3.zero, for
	/// at most 101 steps. Each hop is nearer the exit than the last, and the exit cell position
	/// closes the path.
	/// </summary>
	private Vector3[] pathToExit() 
	{
		List<Vector3> points = new List<Vector3>();

		Vector3 currentPosition = gameController.Bug.transform.position;
		points.Add(currentPosition);

		Vector3 exitPosition = CellPosition(ExitPosition.X, ExitPosition.Y);
		
		bool pathComplete = false;
		
		for (int index = 0; index <= 100; index++)
		{
			Vector3 position = closestPositionTowardsExit(currentPosition, exitPosition);
			if (position.Equals(Vector3.zero))
			{
				// The next point is the exit position, just push it back also.
				points.Add(exitPosition);
				pathComplete = true;
			}
			else
			{
				currentPosition = position;
				points.Add(position);
			}

			if (pathComplete)
			{
				break;
			}
		}

		points.Add(exitPosition);

		return points.ToArray();
	}

	public override IEnumerator ShowHelp()
	{
		// The mushroom chain goes through PathController.EqualizeBezierPath with 100 before it is
		// shown.
		Vector3[] path = pathToExit();
		path = PathController.EqualizeBezierPath(path, 100);

		yield return StartCoroutine(HelperPathShow(path));
	}
}
