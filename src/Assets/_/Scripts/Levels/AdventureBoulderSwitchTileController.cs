/*
 * Builds a maze tile whose route to the exit is blocked by a boulder sitting in the single gap of
 * an added wall line, and hides a blast switch among generated flowers. OnTileBuild creates the
 * maze, switch, sign, boulder and burn mark. createPath then lays ground patches from the entrance
 * through the tile centre and the boulder gap to the exit, and populateFoliage fills the rest of
 * the tile with flowers and places the switch at one chosen flower slot. Flipping the switch runs
 * explode, which walks a flame along NavigationPoints to the boulder, blows it up and pans the
 * camera back to GameController.Bug. The boulder field must be set before createPath and
 * populateFoliage run, because both read its position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdventureBoulderSwitchTileController : AdventureMazeTileController
{
	/// <summary>
	/// Squared 550-unit clearance that foliage probes must keep from every ground path point;
	/// comparing against sqrMagnitude avoids a square root.
	/// </summary>
	const float kMinDistanceFromPathSqr = 550 * 550;

	public Transform ContentTransform;
	public GameObject FireParticle;
	public GameObject ExplosionParticle;
	public GameObject BurnMark;
	public Transform NavigationPoints;
	public GameObject BoulderPrefab;
	public GameObject PatchPrefab;
	public GameObject FlowerPrefab;
	public GameObject SignPrefab;
	public GameObject SwitchPrefab;

	AdventureSwitchController switchController;
	AdventureSignController signController;
	GameObject boulder;

	/// <summary>
	/// The inner cell is the maze cell on the open side of the boulder gap, and the outer cell is
	/// the one in the edge row or column beyond it; createPath routes through both.
	/// </summary>
	MazeGenerator.CellPosition boulderInnerCellPosition;
	MazeGenerator.CellPosition boulderOutterCellPosition;

	public static TileMetaDataStruct MetaData
	{
		get
		{
			return new TileMetaDataStruct
			(
				TileIdEnum.BoulderSwitchTileId,
				TileIdEnum.BoulderSwitchTileId,
				1,
				LevelEnum.NONE,
				false,
				true,
				true,
				null
			);
		}
	}

	protected override void OnTileBuild()
	{
		// The level is divided by 5, so level 0 gives 0 and level 5 gives 1. At level 0 the
		// foliage grid spacing is 384 and the minimum spacing 600, falling to 256 and 400 at level
		// 5, while the switch clearance grows from 2048 by levelingPercent times kCameraPanSpeed.
		float levelingPercent = (int)gameController.Adventure.Level / 5.0f;

		float foliageGridSpacing = 256 + (1 - levelingPercent) * 128;
		float foliageMinSpacing = 400 + (1 - levelingPercent) * 200;
		float switchMinSpacing = 2048 + levelingPercent * kCameraPanSpeed;

		// The maze runs from the entry to the exit position returned by FurthestExitPosition.
		// KnockDownInnerWalls is applied before the barrier walls below are added, so it cannot
		// remove them.
		TilePositionStruct endPosition = FurthestExitPosition(ExitSide, EntrySide, EntryPosition);
		MazeGenerator.Maze maze = MazeFactory.CreateRandom(EntryPosition, endPosition);
		maze.KnockDownInnerWalls();

		GameObject switchInstance = Instantiate(SwitchPrefab) as GameObject;
		switchInstance.transform.parent = transform;

		switchController = switchInstance.GetComponent<AdventureSwitchController>();
		switchController.Surface = AdventureSwitchController.SurfaceEnum.BlastSurface;

		GameObject signInstance = Instantiate(SignPrefab) as GameObject;
		signInstance.transform.parent = transform;

		signController = signInstance.GetComponent<AdventureSignController>();
		// Approaching the sign can trigger a camera pan to the switch; see SignApproached.
		signController.OnSignApproached += SignApproached;

		Vector3 boulderLocalPosition = Vector3.zero;
		Vector3 boulderLocalEulerAngles = Vector3.zero;

		// Each case adds a full line of walls between the edge row or column and the one next to
		// it, then knocks out one wall at a random index. Random.Range with ints excludes its
		// upper bound, so the gap index runs from 1 to size minus 2 and is never at a corner. The
		// boulder is placed half a cell from the inner cell, on the gap, and the sign offset, sign
		// tilt and NavigationPoints rotation are set to match the side.
		switch (EntrySide)
		{
		case TileSideEnum.SouthSide:
			for (int x = 0; x < maze.Width; x++)
			{
				maze.AddWall(x, maze.Height - 1, MazeGenerator.kSouthWall);
			}
			int indexA = UnityEngine.Random.Range(1, maze.Width - 1);
			maze.KnockDownWall(indexA, maze.Height - 1, MazeGenerator.kSouthWall);
			boulderLocalPosition = CellPositionLocal(indexA, maze.Height - 2) + new Vector3(0, CellHeight * 0.5f, kEnvironmentBoulderZ);

			boulderInnerCellPosition = new MazeGenerator.CellPosition(indexA, maze.Height - 2);
			boulderOutterCellPosition = new MazeGenerator.CellPosition(indexA, maze.Height - 1);

			Vector3 signLocalPosition = boulderLocalPosition + new Vector3(360, -400, 0);
			signLocalPosition.z = kEnvironmentSignZ;
			signController.transform.localPosition = signLocalPosition;
			signController.transform.eulerAngles = new Vector3(0, 0, -30);

			NavigationPoints.eulerAngles = new Vector3(0, 0, 0);

			break;

		case TileSideEnum.NorthSide:
			for (int x = 0; x < maze.Width; x++)
			{
				maze.AddWall(x, 1, MazeGenerator.kSouthWall);
			}
			int indexB = UnityEngine.Random.Range(1, maze.Width - 1);
			maze.KnockDownWall(indexB, 1, MazeGenerator.kSouthWall);
			boulderLocalPosition = CellPositionLocal(indexB, 1) + new Vector3(0, -CellHeight * 0.5f, kEnvironmentBoulderZ);

			boulderInnerCellPosition = new MazeGenerator.CellPosition(indexB, 1);
			boulderOutterCellPosition = new MazeGenerator.CellPosition(indexB, 0);

			Vector3 signLocalPosition2 = boulderLocalPosition + new Vector3(-360, 400, 0);
			signLocalPosition2.z = kEnvironmentSignZ;
			signController.transform.localPosition = signLocalPosition2;
			signController.transform.eulerAngles = new Vector3(0, 0, 150);

			NavigationPoints.eulerAngles = new Vector3(0, 0, 180);

			break;

		case TileSideEnum.WestSide:
			for (int y = 0; y < maze.Height; y++)
			{
				maze.AddWall(maze.Width - 1, y, MazeGenerator.kWestWall);
			}
			int indexC = UnityEngine.Random.Range(1, maze.Height - 1);
			maze.KnockDownWall(maze.Width - 1, indexC, MazeGenerator.kWestWall);
			
			// West and east gaps lie in vertical walls, so the boulder is turned 90 degrees to lie
			// across them.
			boulderLocalPosition = CellPositionLocal(maze.Width - 2, indexC) + new Vector3(+CellWidth * 0.5f, 0, kEnvironmentBoulderZ);
			boulderLocalEulerAngles = new Vector3(0, 0, 90);

			boulderInnerCellPosition = new MazeGenerator.CellPosition(maze.Width - 2, indexC);
			boulderOutterCellPosition = new MazeGenerator.CellPosition(maze.Width - 1, indexC);

			Vector3 signLocalPosition3 = boulderLocalPosition + new Vector3(-400, -360, 0);
			signLocalPosition3.z = kEnvironmentSignZ;
			signController.transform.localPosition = signLocalPosition3;
			signController.transform.eulerAngles = new Vector3(0, 0, -120);

			NavigationPoints.eulerAngles = new Vector3(0, 0, -90);

			break;

		case TileSideEnum.EastSide:
			for (int y = 0; y < maze.Height; y++)
			{
				maze.AddWall(1, y, MazeGenerator.kWestWall);
			}
			int indexD = UnityEngine.Random.Range(1, maze.Height - 1);
			maze.KnockDownWall(1, indexD, MazeGenerator.kWestWall);

			boulderLocalPosition = CellPositionLocal(1, indexD) + new Vector3(-CellWidth * 0.5f, 0, kEnvironmentBoulderZ);
			boulderLocalEulerAngles = new Vector3(0, 0, 90);

			boulderInnerCellPosition = new MazeGenerator.CellPosition(1, indexD);
			boulderOutterCellPosition = new MazeGenerator.CellPosition(0, indexD);

			Vector3 signLocalPosition4 = boulderLocalPosition + new Vector3(400, 360, 0);
			signLocalPosition4.z = kEnvironmentSignZ;
			signController.transform.localPosition = signLocalPosition4;
			signController.transform.eulerAngles = new Vector3(0, 0, 60);

			NavigationPoints.eulerAngles = new Vector3(0, 0, 90);

			break;
		}

		// The maze goes to the base build only after the barrier and its single gap are in place.
		OnTileBuild(maze);

		// boulder

		boulder = Instantiate(BoulderPrefab) as GameObject;
		boulder.transform.parent = transform;
		boulder.transform.localPosition = boulderLocalPosition;
		boulder.transform.localEulerAngles = boulderLocalEulerAngles;

		// The burn mark is centred under the boulder at a fixed depth of -17 and given a random
		// spin, and each child rock gets its own random 3D rotation; explode later scatters these
		// children.
		Vector3 burnMarkLocalPosition = boulderLocalPosition;
		burnMarkLocalPosition.z = -17;

		BurnMark.SetActive(true);
		BurnMark.transform.localPosition = burnMarkLocalPosition;
		BurnMark.transform.Rotate(0, 0, UnityEngine.Random.value * 360);
		foreach (Transform burnMarkChild in BurnMark.transform)
		{
			burnMarkChild.Rotate(UnityEngine.Random.value * 360, UnityEngine.Random.value * 360, UnityEngine.Random.value * 360);
		}

		// The sign displays a clone of the switch's game object.
		GameObject signDisplayItem = Instantiate(switchController.gameObject) as GameObject;
		signController.DisplayItem = signDisplayItem;

		// foliage

		Vector3[] path = createPath();
		Vector3 startPosition = CellPosition(EntryPosition.X, EntryPosition.Y);
		populateFoliage(path, startPosition, boulder.transform.position, foliageGridSpacing, foliageMinSpacing, switchMinSpacing);

		// Subscribed last, after populateFoliage has moved the switch into place.
		switchController.OnSwitched += OnSwitched;
	}

	/// <summary>
	/// Builds control points for the ground path, equalizes them with
	/// PathController.EqualizeBezierPath, and drops one patch on every resulting point. Each patch
	/// gets up to 50 units of random x and y jitter, a random depth offset below 1 and a random
	/// spin. The returned points are the equalized path, not the jittered patch positions.
	/// </summary>
	Vector3[] createPath()
	{
		Vector3 entranceOutterPosition = CellPosition(EntryPosition.X, EntryPosition.Y);
		entranceOutterPosition.z = kEnvironmentGroundPatchZ;
		Vector3 entranceInnerPosition = entranceOutterPosition;
		// The inner entrance point is the cell one step into the tile from EntryPosition along the
		// entry side's axis.
		switch (EntrySide)
		{
		case TileSideEnum.SouthSide:
			entranceInnerPosition = CellPosition(EntryPosition.X, EntryPosition.Y + 1);
			entranceOutterPosition.z = kEnvironmentGroundPatchZ;
			break;
		case TileSideEnum.NorthSide:
			entranceInnerPosition = CellPosition(EntryPosition.X, EntryPosition.Y - 1);
			entranceOutterPosition.z = kEnvironmentGroundPatchZ;
			break;
		case TileSideEnum.WestSide:
			entranceInnerPosition = CellPosition(EntryPosition.X + 1, EntryPosition.Y);
			entranceOutterPosition.z = kEnvironmentGroundPatchZ;
			break;
		case TileSideEnum.EastSide:
			entranceInnerPosition = CellPosition(EntryPosition.X - 1, EntryPosition.Y);
			entranceOutterPosition.z = kEnvironmentGroundPatchZ;
			break;
		}

		// A fixed local point (2560, 2560) converted to world space; the path bends through it
		// between the entrance and the boulder.
		Vector3 centerPosition = transform.TransformPoint(new Vector3(2560, 2560, 0));
		centerPosition.z = kEnvironmentGroundPatchZ;

		Vector3 boulderPosition = boulder.transform.position;
		boulderPosition.z = kEnvironmentGroundPatchZ;

		// The order is: entrance twice, inner entrance, centre, boulder inner cell, boulder,
		// boulder outer cell, exit twice. This makes the route cross the barrier exactly at the
		// boulder gap.
		Vector3[] path = {
			entranceOutterPosition,

			entranceOutterPosition,
			entranceInnerPosition,
			centerPosition,

			CellPosition(boulderInnerCellPosition.x, boulderInnerCellPosition.y),
			boulderPosition,
			CellPosition(boulderOutterCellPosition.x, boulderOutterCellPosition.y),

			CellPosition(exitPosition.X, exitPosition.Y),

			CellPosition(exitPosition.X, exitPosition.Y),
		};

		// CellPosition results carry their own z, so indices 4 and 6 and both exit entries are
		// flattened onto the ground patch depth.
		path[4].z = kEnvironmentGroundPatchZ;
		path[6].z = kEnvironmentGroundPatchZ;
		path[path.Length - 2].z = kEnvironmentGroundPatchZ;
		path[path.Length - 1].z = kEnvironmentGroundPatchZ;

		path = PathController.EqualizeBezierPath(path);

		for (int i = 0; i < path.Length; i++)
		{
			GameObject patchObject = Instantiate(PatchPrefab) as GameObject;
			patchObject.transform.parent = ContentTransform;
			patchObject.transform.position = path[i] + new Vector3(UnityEngine.Random.Range(-50, 50), UnityEngine.Random.Range(-50, 50), UnityEngine.Random.value);
			patchObject.transform.Rotate(0, 0, UnityEngine.Random.value * 360);
		}

		return path;
	}

	/// <summary>
	/// Probes a grid over the tile and drops probes near the path, then shuffles and thins the rest
	/// by spacing. One survivor is picked for the switch and flowers are instantiated on all the
	/// others. startPosition and boulderPosition are Vector3 values, so setting their z below
	/// leaves the caller's copies unchanged.
	/// </summary>
	void populateFoliage(Vector3[] path, Vector3 startPosition, Vector3 boulderPosition, float foliageGridSpacing, float foliageMinSpacing, float switchMinSpacing)
	{
		// set up foliage bounds

		Vector3 foliageMin = BottomLeft;
		Vector3 foliageMax = TopRight;

		// The cell strip on the entry side is removed from the bounds, and then a quarter cell is
		// inset on every side.
		switch (EntrySide)
		{
		case TileSideEnum.SouthSide:
			foliageMax.y -= CellHeight;
			break;
		case TileSideEnum.NorthSide:
			foliageMin.y += CellHeight;
			break;
		case TileSideEnum.EastSide:
			foliageMin.x += CellWidth;
			break;
		case TileSideEnum.WestSide:
			foliageMax.x -= CellWidth;
			break;
		}

		foliageMin += new Vector3(CellWidth * 0.25f, CellHeight * 0.25f, 0);
		foliageMax -= new Vector3(CellWidth * 0.25f, CellHeight * 0.25f, 0);

		// create grid probe array

		int foliageGridSize = (int)((foliageMax - foliageMin).x / foliageGridSpacing);
		int foliageColumnSize = (int)((foliageMax - foliageMin).y / foliageGridSpacing);

		int foliageMaxCount = foliageGridSize * foliageColumnSize;
		Vector3[] foliageArray = new Vector3[foliageMaxCount];

		int foliageSize = 0;

		for (int gridColumn = 0; gridColumn < foliageGridSize; gridColumn++)
		{
			for (int gridRow = 0; gridRow < foliageColumnSize; gridRow++)
			{
				Vector3 position = foliageMin + new Vector3(gridColumn * foliageGridSpacing, gridRow * foliageGridSpacing, 0);
				position.z = kEnvironmentFlowerZ;

				bool canPlace = true;

				for (int pathIndex = 0; pathIndex < path.Length; pathIndex++)
				{
					Vector3 difference = path[pathIndex] - position;
					difference.z = 0;
					// Only x and y count, and a probe closer than 550 units to any path point is
					// dropped.
					if (difference.sqrMagnitude < kMinDistanceFromPathSqr)
					{
						canPlace = false;
						break;
					}
				}

				if (canPlace)
				{
					foliageArray[foliageSize] = position;
					foliageSize++;
				}
			}
		}

		// randomize foliage

		for (int index = 0; index < foliageSize; index++)
		{
			int randomIndex = UnityEngine.Random.Range(0, foliageSize);
			Vector3 temp = foliageArray[index];
			foliageArray[index] = foliageArray[randomIndex];
			foliageArray[randomIndex] = temp;
		}

		// thin out foliage for blocks that are within a certain distance from others

		float foliageMinSquared = foliageMinSpacing * foliageMinSpacing;

		Vector3[] foliageThinnedArray = new Vector3[foliageSize];
		int foliageThinnedSize = 0;

		// Walks from the end and keeps a point only if no lower-index point lies within
		// foliageMinSpacing. It compares against every lower-index candidate, whether or not that
		// candidate was itself kept, so index 0 is always kept and kept points end up in reverse
		// order.
		for (int i = foliageSize - 1; i >= 0; i--)
		{
			Vector3 position = foliageArray[i];
			bool canPlace = true;
			for (int j = i - 1; j >= 0; j--)
			{
				Vector3 difference = foliageArray[j] - position;
				difference.z = 0;
				if (difference.sqrMagnitude < foliageMinSquared)
				{
					canPlace = false;
					break;
				}
			}

			if (canPlace)
			{
				foliageThinnedArray[foliageThinnedSize] = position;
				foliageThinnedSize++;
			}
		}

		// set switch value

		float switchMinSquared = switchMinSpacing * switchMinSpacing;

		startPosition.z = kEnvironmentFlowerZ;
		boulderPosition.z = kEnvironmentFlowerZ;

		// -1 marks "none yet" in both trackers; scores are sums of squares and so are never
		// negative.
		int maxMinIndex = -1;
		float maxMinValue = -1;
		int selectedIndex = -1;
		float selectedValue = -1;

		for (int foliageIndex = 0; foliageIndex < foliageThinnedSize; foliageIndex++)
		{
			Vector3 position = foliageThinnedArray[foliageIndex];

			Vector3 difference0 = position - startPosition;
			difference0.z = 0;
			float differenceSquared0 = difference0.sqrMagnitude;

			Vector3 difference1 = position - boulderPosition;
			difference1.z = 0;
			// The score is the sum of squared distances to the entry and to the boulder. Example
			// with switchMinSpacing 2048: a slot 3000 from the entry and 2500 from the boulder
			// scores 9,000,000 + 6,250,000 = 15,250,000 and qualifies, since both squares exceed
			// 4,194,304.
			float value = differenceSquared0 + difference1.sqrMagnitude;

			// The highest-scoring slot is tracked as a fallback.
			if (value > maxMinValue)
			{
				maxMinIndex = foliageIndex;
				maxMinValue = value;
			}

			// Among slots farther than switchMinSpacing from both the entry and the boulder, the
			// lowest score wins, which is the nearest slot that still clears both.
			if (differenceSquared0 > switchMinSquared && difference1.sqrMagnitude > switchMinSquared)
			{
				if (value < selectedValue || selectedValue == -1)
				{
					selectedIndex = foliageIndex;
					selectedValue = value;
				}
			}
		}

		// If no slot qualifies, the switch goes to the slot with the highest score.
		if (selectedIndex == -1)
		{
			selectedIndex = maxMinIndex;
		}

		// The chosen slot gets depth -25 and hosts the switch instead of a flower; the
		// instantiation loop below skips it.
		foliageThinnedArray[selectedIndex].z = -25;
		switchController.transform.position = foliageThinnedArray[selectedIndex];

		// instantiate foliage

		ParallaxManager parallaxManager = gameController.CameraController.GetComponent<ParallaxManager>();

		for (int foliageIndex = 0; foliageIndex < foliageThinnedSize; foliageIndex++)
		{
			if (foliageIndex != selectedIndex)
			{
				GameObject foliageObject = Instantiate(FlowerPrefab) as GameObject;
				foliageObject.transform.parent = ContentTransform;
				foliageObject.transform.position = foliageThinnedArray[foliageIndex];

				foliageObject.GetComponent<GardenFlowerController>().ParallaxManager = parallaxManager;
			}
		}
	}

	void OnSwitched(AdventureSwitchController switchController)
	{
		// Running explode as a coroutine lets the handler return at once while the sequence spans
		// many frames.
		StartCoroutine(explode());
	}

	IEnumerator explode()
	{
		// The flame route runs over NavigationPoints, whose rotation was matched to the entry side
		// in OnTileBuild, from the switch to the boulder. The duration is the path length over
		// kTileSpacing, so the flame covers kTileSpacing units per second.
		Vector3[] path = PathController.FindPath(NavigationPoints, switchController.transform.position, boulder.transform.position, true, true, false, -20);
		path = PathController.EqualizeBezierPath(path);

		float distance = PathController.PathLength(path);

		float duration = distance / kTileSpacing;

		// Tracking and input stay off until the camera has returned at the end of the sequence.
		gameController.IsTracking = false;
		gameController.IsEnabled = false;

		yield return StartCoroutine(gameController.CameraController.MoveTo(path[0], kTileSpacing, Vector3Easing.EaseTypeEnum.EaseInQuad, 0f, false));

		FireParticle.SetActive(true);
		FireParticle.transform.position = path[0];

		AudioManager.PlayLoop("Fuse");

		// move camera with flames
		float time = 0;
		// time is clamped to 1, so the loop always finishes with the flame on the path's end. Each
		// frame the camera moves Time.deltaTime*4 of the remaining gap, so it trails the flame
		// smoothly.
		while (time < 1)
		{
			time = Mathf.Clamp01(time + Time.deltaTime / duration);
			FireParticle.transform.position = Vector3Easing.InterpolatePath(path, time);

			Vector3 cameraPosition = gameController.CameraController.transform.position;
			Vector3 flamePosition = FireParticle.transform.position;

			Vector3 moveToPosition = Vector3.Lerp(cameraPosition, flamePosition, Time.deltaTime * 4);
			gameController.CameraController.SetPosition(moveToPosition);

			yield return null;
		}

		AudioManager.StopLoop("Fuse");

		FireParticle.SetActive(false);

		// The explosion is placed at the boulder and shifted 600 units toward negative z.
		ExplosionParticle.transform.position = boulder.transform.position;
		ExplosionParticle.transform.Translate(0, 0, -600);
		ExplosionParticle.SetActive(true);

		AudioManager.PlayLoop("Explosion");

		yield return new WaitForSeconds(0.35f);

		// Each burn mark child has an 80 percent chance to fly outward; the rest stay where they
		// are.
		foreach (Transform smallRock in BurnMark.transform)
		{
			if (UnityEngine.Random.value < 0.8f)
			{
				StartCoroutine(explodeSmallRock(BurnMark.transform.position, smallRock));
			}
		}

		// The boulder shrinks to zero over 0.1 s but is only deactivated after the show delay.
		StartCoroutine(Vector3Easing.ScaleTo(boulder.transform, Vector3.zero, 0.1f, Vector3Easing.EaseTypeEnum.Linear));

		yield return new WaitForSeconds(kCameraShowDuration);

		AudioManager.StopLoop("Explosion");

		StartCoroutine(NarrationController.Manager.GoodJob(delay: 0.25f));

		boulder.SetActive(false);

		// The camera returns to GameController.Bug before control is restored and the sign is
		// switched off.
		yield return StartCoroutine(gameController.CameraController.MoveTo(GameController.Bug.transform.position, kCameraPanSpeed, Vector3Easing.EaseTypeEnum.EaseInOutQuad, 0f, false));

		gameController.IsTracking = true;
		gameController.IsEnabled = true;
		signController.IsEnabled = false;
	}

	/// <summary>
	/// Waits 0.05 to 0.35 s, then flies the rock away from the centre. The distance is half the
	/// square root of a value from 10,000 to 262,144, so 50 to 256 units, and the duration is
	/// distance/128, about 0.39 to 2 s. A rock exactly at the centre has a zero direction and
	/// neither moves nor turns.
	/// </summary>
	IEnumerator explodeSmallRock(Vector3 centerPosition, Transform smallRock)
	{
		float delay = UnityEngine.Random.Range(0.05f, 0.35f);

		yield return new WaitForSeconds(delay);

		Vector3 startPosition = smallRock.position;

		Vector3 direction = startPosition - centerPosition;
		direction.z = 0;

		float distance = Mathf.Sqrt(UnityEngine.Random.Range(10000f, 512f * 512f)) * 0.5f;
		float duration = distance / 128.0f;

		Vector3 endPosition = startPosition + direction.normalized * distance;

		StartCoroutine(Vector3Easing.MoveTo(smallRock, endPosition, duration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		StartCoroutine(Vector3Easing.RotateBy(smallRock, direction * 5, duration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
	}

	public void SignApproached(AdventureSignController signController)
	{
		// Only before the switch is flipped, and only on levels below 4, does approaching the sign
		// pan the camera to the switch.
		if (!switchController.IsSwitched && (int)gameController.Adventure.Level < 4)
		{
			StartCoroutine(locateSwitch());
		}
	}

	/// <summary>
	/// Holds control for 2 seconds, then pans via HelperPanAndReturn to the switch position as
	/// clamped by ConstrainPosition.
	/// </summary>
	IEnumerator locateSwitch()
	{
		gameController.IsEnabled = false;
		gameController.IsTracking = false;

		yield return new WaitForSeconds(2);

		Vector3 endPosition = cameraController.ConstrainPosition(switchController.transform.position);
		yield return StartCoroutine(HelperPanAndReturn(endPosition));

		gameController.IsEnabled = true;
		gameController.IsTracking = true;
	}

	/// <summary>
	/// Before the switch is flipped, help leads to the switch's cell; afterwards it leads to the
	/// end cell of the maze solution.
	/// </summary>
	public override IEnumerator ShowHelp()
	{
		if (!switchController.IsSwitched)
		{
			Vector2 switchCellPosition = CellForWorldPosition(switchController.transform.position);
			yield return StartCoroutine(HelperPathShowTo(switchCellPosition));
		}
		else
		{
			Vector2 endCell = new Vector2(mazeController.Maze.Solution.EndCellPosition.x, mazeController.Maze.Solution.EndCellPosition.y);
			yield return StartCoroutine(HelperPathShowTo(endCell));
		}
	}
}
