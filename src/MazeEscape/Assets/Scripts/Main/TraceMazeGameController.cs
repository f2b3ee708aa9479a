/*
 * Runs a trace-maze level as a chain of tiles. initialize adopts the Bug and tile already placed
 * in the TraceMaze scene, then wires up the camera, UI buttons, audio and the adventure data. Each
 * call to the Advance coroutine builds the next tile with tileBuild, moves the camera across from
 * the current tile, and destroys the old tile. tileBuild lays tiles on a grid using the
 * tilePositionX/Y cursor and moves the cursor toward the exit side. level starts at -1, so the
 * first Advance call works on level 0.
 */
using UnityEngine;
using System.Collections;

public class TraceMazeGameController : AdventureGameController
{
	private bool hasZoomed;
	private int tilePositionX;
	private int tilePositionY;
	private int level = -1;
	
	protected override void initialize()
	{
		var uiCameraObject = GameObject.Find("UI Camera");
		if (uiCameraObject != null) {
			uiCamera = uiCameraObject.camera;	
		}
		
		var bugObject = GameObject.Find("Bug");
		var tile = Object.FindObjectOfType<AdventureTileController>();
		var isTileFound = false;
		// The scene's Bug and tile are adopted only when the loaded scene is TraceMaze and both
		// objects exist.
		if (Application.loadedLevelName == "TraceMaze" && bugObject != null && tile != null) {
			isTileFound = true;
		}

		if (isTileFound) {
			if(Bug != null) {
				// Any previously held Bug object is destroyed before the reference is replaced
				// with the scene's Bug.
				Destroy(Bug.gameObject);
			}
			Bug = bugObject.GetComponent<BugTouchController>();
			Bug.UpdateCamera();
			tileCurrent = tile;
			tileCurrent.GameController = this;
			tileCurrent.UpdateCamera();
			StartCoroutine(tileCurrent.ConstrainCamera(true));
			if (isTileFound) {
				cameraController.SetPosition(Bug.transform.position);
			}
		}
		if(Bug != null) {
			Bug.gameObject.SetActive(true);
		}
		
		Explore = Object.FindObjectOfType<AdventureExploreController>();
		Help = Object.FindObjectOfType<AdventureHelpController>();
		Pause = Object.FindObjectOfType<PauseController>();
		
		var pauseCollisionObject = GameObject.Find("UI Camera/Pause");
		if (pauseCollisionObject != null) {
			pauseCollider = pauseCollisionObject.collider;
		}
		var exploreCollisionObject = GameObject.Find("UI Camera/Explore");
		if (exploreCollisionObject != null) {
			exploreCollider = exploreCollisionObject.collider;	
		}
		var helpCollisionObject = GameObject.Find("UI Camera/Help");
		if (helpCollisionObject != null) {
			helpCollider = helpCollisionObject.collider;	
		}
		AudioManager = Camera.main.GetComponentInChildren<AudioManager>();		
		
		if (Bug != null) {
			Bug.GameController = this;
		}
		
		// Without a global adventure, a TraceMaze gold-level adventure is built, and its first
		// tile's tag is set; tileBuild later copies that tag into MazeType.
		if (BugMazing.Adventure != null) {
			adventure = BugMazing.Adventure;
		} else {
			adventure = AdventureFactory.CreateAdventure(ActivityEnum.TraceMaze, LevelEnum.GoldLevel);
			adventure.Tiles[0].MetaData.Tag = "icon-tile-TraceMaze2";
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	// Public
	
	public override IEnumerator Advance()
	{
		tileCurrentIndex++;
		level++;
		// Input stays disabled for the whole transition and is re-enabled only after the new
		// tile's TileStart finishes.
		IsEnabled = false;
		IsTracking = true;
		Bug.IsEnabled = false;
		LoaderController.Loader.ShowMini();
		
		yield return null;
		
		var nextTile = tileBuild(tileCurrentIndex);
		if (tileCurrent != null) {
			// Tracking is switched off while the camera constraint grows to span both tiles, and
			// again while the new tile constrains the camera.
			IsTracking = false;
			yield return StartCoroutine(ExpandCameraConstraint(tileCurrent, nextTile));	
			IsTracking = true;
			yield return StartCoroutine(nextTile.TilePreStart());
			
			yield return StartCoroutine(tileCurrent.Transition());
			
			// The entry transition is taken from the old tile's transition controller before that
			// tile is destroyed.
			nextTile.PreserveEntryTransition(tileCurrent.TransitionController);
			IsTracking = false;

			yield return StartCoroutine(nextTile.ConstrainCamera(false));
			
			IsTracking = true;
			Destroy(tileCurrent.gameObject);
		} else {
			// With no current tile, the camera is constrained to the new tile at once, before
			// pre-start.
			yield return StartCoroutine(nextTile.ConstrainCamera(true));
			yield return StartCoroutine(nextTile.TilePreStart());
		}
		
		tileCurrent = nextTile;
		
		// The zoom to ZoomMin runs at most once per controller, over 2 seconds.
		if (!hasZoomed) {
			hasZoomed = true;
			if (cameraController.Zoom != cameraController.ZoomMin) {
				yield return StartCoroutine(cameraController.ZoomTo(cameraController.ZoomMin, 2f, FloatEasing.EaseTypeEnum.EaseInOutQuad));	
			}
		}

		if (Pause != null && Pause.IsVisible == false) {
			if (Pause != null) {
				StartCoroutine(Pause.Show());
			}
			if (Explore != null) {
				StartCoroutine(Explore.Show());
			}
			if (Help != null) {
				StartCoroutine(Help.Show());
			}
		}

		LoaderController.Loader.HideMini();
		
		yield return StartCoroutine(nextTile.TileStart());
		// This runs after the old tile is destroyed, so its assets are no longer referenced.
		Resources.UnloadUnusedAssets();
		IsEnabled = true;
	}
	
	// Building
	
	protected override AdventureTileController tileBuild(int index)
	{
		var tileObject = Instantiate(Resources.Load("TraceMazeTile")) as GameObject;
		tileObject.SetActive(true);
		var tileTransform = tileObject.transform;
		var tile = tileObject.GetComponent<AdventureTileController>();
		tile.GameController = this;
		tileTransform.parent = base.transform;
		
		var entrySide = adventure.Tiles[index].EntrySide;
		var entryPosition = adventure.StartPosition;
		// For level 0 the adventure's start position is used. Later levels derive the entry from
		// the current tile's exit position.
		if (level > 0) {
			entryPosition = AdventureTileController.CalculateEntryPosition(tile, entrySide, tileCurrent.ExitPosition);
		}
		var exitSide = adventure.Tiles[index].ExitSide;
		
		// The prefab's tile component must be a TraceMazeTileController, or this cast throws
		// InvalidCastException.
		var traceMazeTile = (TraceMazeTileController)tile;
		traceMazeTile.MazeType = adventure.Tiles[index].MetaData.Tag;
		
		tile.EntrySide = entrySide;
		tile.EntryPosition = entryPosition;
		tile.ExitSide = exitSide;
		tile.Build();
		
		// Position the tile
		if (level == 0 && tileCurrent != null) {
			// The anchor is recomputed only for level 0 when a tile already exists. For example,
			// with CellWidth 64 and EntryPosition.X 2, x becomes the transition controller's x +
			// 256 - 128.
			offsetPosition = tileCurrent.TransitionController.transform.position;
			offsetPosition.x += 256f;
			offsetPosition.x -= tile.CellWidth * tile.EntryPosition.X;
			offsetPosition.y -= tile.CellHeight * (tile.EntryPosition.Y + 0.5f);
			offsetPosition.z = 0;
		}
		var position = offsetPosition;
		// Each grid step adds the tile size plus a 512 gap. For example, SizeWidth 1024 with
		// tilePositionX 1 shifts x by 1536.
		position.x += (tile.SizeWidth + 512f) * tilePositionX;
		position.y += (tile.SizeHeight + 512f) * tilePositionY;
		tileTransform.position = position;
		
		// Position the actor (for first/initial tile)
		if (level == 0 && tileCurrent == null) {
			var bugPosition = tile.CellPosition(tile.EntryPosition.X, tile.EntryPosition.Y);
			bugPosition.z = -50f;
			Bug.transform.position = bugPosition;
		}
		
		tileCurrentExitPosition = tile.ExitPosition;
		
		var gpuLoader = AssetGPULoader.Loader;
		if (gpuLoader != null) {
			gpuLoader.PreLoadObject(tile.gameObject);
		}
		
		// Set up position for next tile
		switch (exitSide) {
		// The cursor moves after placement, so the next tile lands beside the current tile's exit
		// side. Any other side value leaves the cursor unchanged.
		case TileSideEnum.EastSide:
			tilePositionX++;
			break;
		case TileSideEnum.WestSide:
			tilePositionX--;
			break;
		case TileSideEnum.NorthSide:
			tilePositionY++;
			break;
		case TileSideEnum.SouthSide:
			tilePositionY--;
			break;
		}
		
		return tile;
	}
}
