/*
 * Builds the river ride tile and runs its obstacle stream. OnTileBuild rotates the content to the
 * entry side and records the matching current direction. It removes the maze background and the
 * patches over the water, then sets Level, which derives speeds, forces and launch delay and
 * pushes them to Boat and Water. Only after that does it start currentFlow, which pools 50
 * obstacles, prefills the river and then launches one per delay, taking them back through
 * RecycleObstacle. ShowHelp picks its hint path from the boat's progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureRiverRideTileController : AdventureTileEmptyController {
	/// <summary>
	/// Pool size; when every obstacle is out, launches are skipped until one is recycled.
	/// </summary>
	const int kCacheCount = 50;
	public AdventureRiverRideBoatController Boat;
	public GameObject[] ObstaclePrefabs;
	public AdventureRiverRideWaterController Water;
	
	private Transform contentTransform;
	private Transform obstacleCacheTransform;
	/// <summary>
	/// Must be set before Level, since the Level setter multiplies it into every force; otherwise
	/// those forces would be zero.
	/// </summary>
	private Vector3 currentDirection = Vector3.zero;
	private LevelEnum level = LevelEnum.WoodLevel;	
	private List<AdventureRiverRideObstacleController> obstacleCache = new List<AdventureRiverRideObstacleController>();
	private float levelingCurrentSpeed = 0.25f;
	private Vector3 levelingCurrentForce = Vector3.zero;
	private float levelingLaunchDelay = 1f;
	private Vector3 levelingObstacleForce = Vector3.zero;
	private float levelingObstacleSpeed = 0f;
	
	public static new TileMetaDataStruct MetaData {
		get {
			return new TileMetaDataStruct(
				TileIdEnum.RiverRideTileId,	// id
				TileIdEnum.RiverRideTileId, // previewId
				1,							// progressCost
				LevelEnum.CopperLevel,		// levelRequired
				false,						// isEntrance
				false,						// isExit
				true,						// allowOtherTile
				null						// allowFromSide
			);
		}
	}

	protected override void OnTileBuild() {
		contentTransform = transform.FindChild("Content");

		// Rotate based on the entry rotation
		switch (EntrySide) {
		// Content rotation and current direction stay paired, so the content's local +x always
		// points downstream, e.g. entry from north rotates 180 and the current flows along world
		// -x.
		case TileSideEnum.NorthSide:
			contentTransform.Rotate(0, 0, 180f);
			currentDirection = new Vector3(-1, 0, 0);
			break;
		case TileSideEnum.SouthSide:
			contentTransform.Rotate(0, 0, 0);
			currentDirection = new Vector3(1, 0, 0);
			break;
		case TileSideEnum.EastSide:
			contentTransform.Rotate(0, 0, 90f);
			currentDirection = new Vector3(0, 1, 0);
			break;
		case TileSideEnum.WestSide:
			contentTransform.Rotate(0, 0, -90f);
			currentDirection = new Vector3(0, -1, 0);
			break;
		}
		
		exitPosition = FurthestExitPosition(ExitSide, EntrySide, EntryPosition);
		base.OnTileBuild();
				
		Transform maze_background = mazeController.transform.FindChild("Background");
		if (maze_background != null) {
			Object.Destroy(maze_background.gameObject);
		}

		Bounds water_bounds = contentTransform.FindChild("Water/Surfacewater").renderer.bounds;
		Vector3 water_center = water_bounds.center;

		// Each patch's bounds are moved to the water's z first, so only x/y overlap decides
		// whether it is destroyed.
		tk2dSprite[] patches = mazeController.GetComponentsInChildren<tk2dSprite>();
		for (int i = 0; i < patches.Length; i++) {
			if (patches[i].name == "Patch") {
				Bounds patch_bounds = patches[i].renderer.bounds;
				Vector3 patch_center = patch_bounds.center;
				patch_center.z = water_center.z;
				patch_bounds.center = patch_center;
				if (patch_bounds.Intersects(water_bounds)) {
					Object.Destroy(patches[i].gameObject);
				}
			}
		}

		// Has to precede currentFlow, because prefill spacing reads levelingObstacleSpeed and
		// levelingLaunchDelay.
		Level = gameController.Adventure.Level;
		StartCoroutine(currentFlow());
		ShadowLayerRemove();
	}

	/// <summary>
	/// Before boarding the hint leads to the start dock through a point 350 below it in the dock's
	/// space; before unloading it leads to the end dock; after that it leads straight to the exit
	/// cell. Every path is equalized at spacing 100.
	/// </summary>
	public override IEnumerator ShowHelp() {
		if (!Boat.HasEntered) {
			Vector3[] path = new Vector3[3];
			Transform dockStart = transform.FindChild("Content/DockStart");
			path[0] = gameController.Bug.transform.position;
			path[1] = dockStart.TransformPoint(new Vector3(0, -350f, 0));
			path[2] = dockStart.transform.position;
			path = PathController.EqualizeBezierPath(path, 100f);

			yield return StartCoroutine(HelperPathShow(path));
		}
		else if (!Boat.HasExited) {
			Vector3[] path = new Vector3[3];
			Transform dockEnd = transform.FindChild("Content/DockEnd");
			path[0] = gameController.Bug.transform.position;
			path[1] = dockEnd.TransformPoint(new Vector3(0, 0, 0));
			path[2] = dockEnd.transform.position;
			path = PathController.EqualizeBezierPath(path, 100f);

			yield return StartCoroutine(HelperPathShow(path, 2f, false));
		}
		else {
			Vector3 exitPosition = CellPosition(ExitPosition.X, ExitPosition.Y);

			Vector3[] path = new Vector3[2];
			path[0] = gameController.Bug.transform.position;
			path[1] = exitPosition;
			path = PathController.EqualizeBezierPath(path, 100f);

			yield return StartCoroutine(HelperPathShow(path));
		}
	}
	
	/// <summary>
	/// The collider is re-enabled because the obstacle disabled it at the barrier.
	/// </summary>
	public void RecycleObstacle(AdventureRiverRideObstacleController obstacleController) {
		obstacleController.gameObject.SetActive(false);
		obstacleController.collider.enabled = true;
		obstacleCache.Add(obstacleController);
	}
	
	private void currentCreateObstacles() {
		obstacleCacheTransform = new GameObject("ObstacleCache").transform;
		obstacleCacheTransform.parent = transform;
		for (int i = 0; i < kCacheCount; i++) {
			// Each slot gets a random prefab, so the mix is fixed when the pool is created.
			GameObject go = Instantiate(ObstaclePrefabs[Random.Range(0, ObstaclePrefabs.Length)]) as GameObject;
			go.SetActive(false);
			go.transform.parent = obstacleCacheTransform;
			AdventureRiverRideObstacleController obstacleController = go.GetComponent<AdventureRiverRideObstacleController>();
			obstacleCache.Add(obstacleController);
		}
	}
	
	private void currentPrefillObstacles() {
		// Spacing equals the distance an obstacle covers between launches at its speed cap, e.g.
		// Wood: 100 × 3 = 300, giving offsets 0 to 4800, i.e. 17 obstacles.
		float delay = levelingObstacleSpeed * levelingLaunchDelay;
		float offset = 0f;
		while (offset < 5000) {
			currentLaunchObstacle(offset);
			offset += delay;
		}
	}
	
	private void currentLaunchObstacle(float offset) {
		if (obstacleCache.Count < 1) {
			return;
		}
		
		// Local x starts 2550 upstream and the offset moves it downstream; y is an integer from
		// -1500 to 1499.
		Vector3 offsetPosition = new Vector3(-2550f + offset, Random.Range(-1500, 1500), 0f);
		Vector3 newPosition = contentTransform.TransformPoint(offsetPosition);
		
		AdventureRiverRideObstacleController obstacleController = obstacleCache[Random.Range(0, obstacleCache.Count)];
		obstacleCache.Remove(obstacleController);
		
		obstacleController.Force = levelingObstacleForce;
		obstacleController.Speed = levelingObstacleSpeed;
		obstacleController.transform.position = newPosition;
		// Rotate adds to whatever rotation the pooled object kept from its last use.
		obstacleController.transform.Rotate(0, 0, Random.value * 360);
		obstacleController.gameObject.SetActive(true);
	}
	
	IEnumerator currentFlow() {
		currentCreateObstacles();
		currentPrefillObstacles();
		
		float timeLastLaunch = 0f;
		
		while (true) {
			// timeLastLaunch starts at 0, so the first regular launch waits until the level-load
			// time reaches the delay.
			float elapsedTimeSinceLastLaunch = Time.timeSinceLevelLoad - timeLastLaunch;
			if (elapsedTimeSinceLastLaunch >= levelingLaunchDelay) {
				currentLaunchObstacle(0f);
				timeLastLaunch = Time.timeSinceLevelLoad;
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Obstacle force is always 1000 along the current, and the obstacle speed cap is current speed
	/// × 1000, e.g. Silver 0.2 gives 200. Water receives the raw current speed. A level outside the
	/// switch keeps the previous current values.
	/// </summary>
	private LevelEnum Level { 
		get {
			return level;
		}

		set {
			if ((int)level < 1) {
				level = LevelEnum.WoodLevel;
			}
			
			level = value;
			switch(level) {
			case LevelEnum.WoodLevel:
				levelingCurrentSpeed = 0.100f;
				levelingLaunchDelay = 3.000f;
				levelingCurrentForce = currentDirection * 100f;
				break;
			case LevelEnum.CopperLevel:
				levelingCurrentSpeed = 0.150f;
				levelingLaunchDelay = 2.500f;
				levelingCurrentForce = currentDirection * 110f;
				break;
			case LevelEnum.SilverLevel:
				levelingCurrentSpeed = 0.200f;
				levelingLaunchDelay = 2.000f;
				levelingCurrentForce = currentDirection * 120f;
				break;
			case LevelEnum.PlatinumLevel:
				levelingCurrentSpeed = 0.250f;
				levelingLaunchDelay = 1.500f;
				levelingCurrentForce = currentDirection * 135f;
				break;
			case LevelEnum.GoldLevel:
				levelingCurrentSpeed = 0.300f;
				levelingLaunchDelay = 1.000f;
				levelingCurrentForce = currentDirection * 150f;
				break;
			}
			levelingObstacleForce = currentDirection * 1000f;
			levelingObstacleSpeed = levelingCurrentSpeed * 1000;
			Boat.CurrentForce = levelingCurrentForce;
			Water.Speed = levelingCurrentSpeed;
		}
	}
}
