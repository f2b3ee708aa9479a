/*
 * Runs an adventure as a chain of maze tiles, building each tile from the adventure's tile list
 * and handing the camera and bug from one tile to the next. initialize wires up the bug, UI
 * controllers and colliders and, in the "Adventure" scene, reuses the tile already placed there as
 * the first current tile. Start launches Advance, and each later call to Advance finishes the
 * current tile, builds the next one with tileBuild, moves the camera over, transitions, and starts
 * the new tile. The camera-tracking coroutines and the help flow share the tracking flags,
 * tileCurrent and tileCurrentIndex.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Vectrosity;

public class AdventureGameController : GameController
{
	// Unity Public Fields
	public BugTouchController Bug;

	public GameObject PathHelperPrefab;
	public GameObject MoveHelperPrefab;
	public GameObject WakeHelperPrefab;

	// Unity Private Fields
	[HideInInspector]
	public AdventureExploreController Explore;

	[HideInInspector]
	public AdventureHelpController Help;

	[HideInInspector]
	public PauseController Pause;

	[HideInInspector]
	public AudioManager AudioManager;

	// Protected Fields
	protected bool isEnabled;

	protected bool isTracking;
	protected bool isTrackingSoft;

	/// <summary>
	/// The tile the bug is on, and its position in adventure.Tiles; the index starts at -1 so the
	/// first Advance builds tile 0.
	/// </summary>
	protected AdventureTileController tileCurrent;
	protected int tileCurrentIndex = -1;
	/// <summary>
	/// Exit cell of the last built tile, which tileBuild uses to line up the next tile's entry.
	/// </summary>
	protected TilePositionStruct tileCurrentExitPosition = new TilePositionStruct(0, 0);
	/// <summary>
	/// World position of grid cell (0,0); a tile at grid (X,Y) is placed at this plus 5632 units
	/// per step.
	/// </summary>
	protected Vector3 offsetPosition = Vector3.zero;

	protected bool isHelping;

	protected Collider pauseCollider;
	protected Collider helpCollider;
	protected Collider exploreCollider;

	protected Camera uiCamera;

	protected Adventure adventure;
	public Adventure Adventure
	{
		get { return this.adventure; }
	}

	protected AdventurePropertyBagController propertyBag;
	public AdventurePropertyBagController PropertyBag
	{
		get { return this.propertyBag; }
	}

	// Initialization
	protected override void initialize()
	{
		GameObject cameraObject = GameObject.Find("UI Camera");
		if (cameraObject != null)
		{
			this.uiCamera = cameraObject.camera;
		}

		this.propertyBag = FindObjectOfType<AdventurePropertyBagController>();

		GameObject bugObject = GameObject.Find("Bug");
		AdventureTileController tileController = FindObjectOfType<AdventureTileController>();
		bool runTile = false;

		// The scene tile is reused only in the "Adventure" scene and only when both a "Bug" object
		// and a tile exist there.
		if (Application.loadedLevelName == "Adventure" && bugObject != null && tileController != null)
			runTile = true;

		if (BugMazing.Adventure != null)
		{
			this.adventure = BugMazing.Adventure;
		}
		else
		{
			// With no adventure in BugMazing.Adventure, a wood-level adventure is created so the
			// scene can still run.
			this.adventure = AdventureFactory.CreateAdventure(ActivityEnum.Adventure, LevelEnum.WoodLevel);
		}

		if (runTile)
		{
			if (this.Bug != null)
				Destroy(this.Bug.gameObject);

			this.Bug = bugObject.GetComponent<BugTouchController>();
			this.Bug.UpdateCamera();
			this.tileCurrent = tileController;
			this.tileCurrent.GameController = this;
			this.tileCurrent.UpdateCamera();
			this.StartCoroutine(this.tileCurrent.ConstrainCamera(true));

			if (runTile)
				this.cameraController.SetPosition(this.Bug.transform.position);

			// Example: scene tile at x=0 and Tiles[0] at grid (2,1) gives an offset of (-5632,
			// -5632), so tileBuild(0) places tile 0 at (5632, 0), one step east of the scene tile.
			this.offsetPosition = this.tileCurrent.transform.position;
			this.offsetPosition.x += 5632;
			this.offsetPosition.z = 0;
			this.offsetPosition.x -= this.adventure.Tiles[0].X * 5632;
			this.offsetPosition.y -= this.adventure.Tiles[0].Y * 5632;
		}

		if (this.Bug != null)
			this.Bug.gameObject.SetActive(true);

		// UI Controllers
		this.Explore = FindObjectOfType<AdventureExploreController>();
		this.Pause = FindObjectOfType<PauseController>();
		this.Help = FindObjectOfType<AdventureHelpController>();

		if (this.Help != null)
			this.Help.RechargeDuration = (int)this.Adventure.Level * 5;

		// Colliders
		GameObject pauseObject = GameObject.Find("UI Camera/Pause");
		if (pauseObject != null)
		{
			this.pauseCollider = pauseObject.collider;
		}

		GameObject exploreObject = GameObject.Find("UI Camera/Explore");
		if (exploreObject != null)
		{
			this.exploreCollider = exploreObject.collider;
		}

		GameObject helpObject = GameObject.Find("UI Camera/Help");
		if (helpObject != null)
		{
			this.helpCollider = helpObject.collider;
		}

		// Others
		this.AudioManager = Camera.main.GetComponentInChildren<AudioManager>();

		if (this.Bug != null)
		{
			this.Bug.GameController = this;
		}
	}

	public CameraController CameraController
	{
		get
		{
			return this.cameraController;
		}
	}

	public CameraController UICameraController
	{
		get
		{
			return this.uiCamera.GetComponent<CameraController>();
		}
	}

	/// <summary>
	/// True when the touch lands on the pause, help or explore button, each tested with the UI
	/// camera.
	/// </summary>
	public bool HitsUI(TouchManagerTouch touch)
	{
		if (TouchManager.HitsCollider(touch, this.pauseCollider, this.uiCamera))
		{
			return true;
		}

		if (TouchManager.HitsCollider(touch, this.helpCollider, this.uiCamera))
		{
			return true;
		}

		if (TouchManager.HitsCollider(touch, this.exploreCollider, this.uiCamera))
		{
			return true;
		}

		return false;
	}

	// Start Method
	protected virtual IEnumerator Start()
	{
		// Advance runs as its own coroutine, so Start returns at once.
		this.StartCoroutine(this.Advance());

		yield break;
	}

	public int TileCurrentIndex
	{
		get
		{
			return this.tileCurrentIndex;
		}
	}

	public bool IsEnabled
	{
		get
		{
			return this.isEnabled;
		}

		set
		{
			// Help.IsEnabled is pushed only when the value changes.
			if (this.isEnabled == value)
			{
				return;
			}

			this.isEnabled = value;

			if (this.Help != null)
			{
				this.Help.IsEnabled = this.isEnabled;
			}
		}
	}

	public bool IsTracking
	{
		get
		{
			return this.isTracking;
		}

		set
		{
			// Turning tracking off also clears soft tracking, which ends whichever follow loop is
			// running on its next frame.
			if (!value)
			{
				this.isTrackingSoft = false;
				this.isTracking = false;
			}

			if (value == this.isTracking)
				return;

			// The track coroutine clears isTrackingSoft itself, so switching from soft tracking to
			// hard tracking stops the soft loop.
			if (value)
			{
				this.StartCoroutine(this.track());
			}
		}
	}

	public bool IsTrackingSoft
	{
		get
		{
			return this.isTrackingSoft;
		}

		set
		{
			if (!value)
			{
				this.isTrackingSoft = false;
				this.isTracking = false;
			}

			if (value == this.isTrackingSoft)
				return;

			// trackSoft clears isTracking, which ends any running hard-tracking loop.
			if (value)
				this.StartCoroutine(this.trackSoft());
		}
	}

	protected IEnumerator track()
	{
		// Each follow loop refuses to start if its flag is already set, so one loop of a kind runs
		// at a time.
		if (this.isTracking)
			yield break;

		if (this.Bug == null)
			yield break;

		this.isTrackingSoft = false;
		this.isTracking = true;
		Transform bugTransform = this.Bug.transform;

		// The camera is snapped to the bug every frame until isTracking is cleared.
		while (this.isTracking)
		{
			Vector3 moveToPosition = bugTransform.position;
			this.cameraController.SetPosition(moveToPosition);

			yield return null;
		}
	}

	protected IEnumerator trackSoft()
	{
		if (this.isTrackingSoft)
			yield break;

		if (this.Bug == null)
			yield break;

		this.isTracking = false;
		this.isTrackingSoft = true;
		Transform bugTransform = this.Bug.transform;
		Transform cameraTransform = this.cameraController.camera.transform;

		while (this.isTrackingSoft)
		{
			Vector3 cameraPosition = cameraTransform.position;
			Vector3 bugPosition = bugTransform.position;
			// The camera moves a fraction of the remaining gap each frame (deltaTime × 4, about
			// 6.7% at 60 fps), so it eases toward the bug instead of snapping.
			Vector3 moveToPosition = Vector3.Lerp(cameraPosition, bugPosition, (Time.deltaTime * 4));
			this.cameraController.SetPosition(moveToPosition);

			yield return null;
		}
	}

	public IEnumerator ExpandCameraConstraint(AdventureTileController previousTile, AdventureTileController nextTile)
	{
		Vector3 startPosition = this.cameraController.transform.position;

		Vector3 tile1BottomLeft = this.tileCurrent.BottomLeft;
		Vector3 tile1TopRight = this.tileCurrent.TopRight;

		Vector3 tile2BottomLeft = nextTile.BottomLeft;
		Vector3 tile2TopRight = nextTile.TopRight;

		// The new bounds are the union of the current tile and the next one, so the camera can pan
		// across both during the handover.
		Vector3 bottomLeft = new Vector3(
			(tile1BottomLeft.x < tile2BottomLeft.x) ? tile1BottomLeft.x : tile2BottomLeft.x,
			(tile1BottomLeft.y < tile2BottomLeft.y) ? tile1BottomLeft.y : tile2BottomLeft.y,
			0
		);

		Vector3 topRight = new Vector3(
			(tile1TopRight.x > tile2TopRight.x) ? tile1TopRight.x : tile2TopRight.x,
			(tile1TopRight.y > tile2TopRight.y) ? tile1TopRight.y : tile2TopRight.y,
			0
		);

		this.cameraController.Constrain(bottomLeft, topRight);
		Vector3 endPosition = this.cameraController.ConstrainPosition(this.Bug.transform.position);

		float distance = (endPosition - startPosition).magnitude;
		float speed = 1024.0f;
		// The pan runs at a fixed 1024 units per second; for example, a 2048-unit move lasts 2
		// seconds.
		float duration = distance / speed;

		yield return this.StartCoroutine(this.cameraController.MoveTo(endPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
	}

	public virtual IEnumerator Advance()
	{
		// Input is off while tiles change, and IsEnabled is set back to true only after the new
		// tile is ready.
		this.IsEnabled = false;
		this.IsTracking = true;

		this.Bug.IsEnabled = true;
		this.Bug.GetComponent<BugTouchController>().CanSleep = true;

		LoaderController.Loader.ShowMini();
		yield return null;

		if (this.CurrentTile != null)
		{
			yield return this.StartCoroutine(this.CurrentTile.Finished());
		}

		// The index is advanced before building, so after this line tileCurrentIndex points at
		// nextTile's configuration.
		AdventureTileController nextTile = this.tileBuild(++this.tileCurrentIndex);
		// A current tile means a handover; without one this is the first tile and only needs its
		// camera bounds and pre-start.
		if (this.tileCurrent != null)
		{
			// Soft tracking lets the camera drift toward the bug while the bounds widen.
			this.IsTrackingSoft = true;

			yield return this.StartCoroutine(this.ExpandCameraConstraint(this.tileCurrent, nextTile));
			yield return this.StartCoroutine(nextTile.TilePreStart());

			// The old and new tiles both exist at this point; the old one is destroyed after the
			// transition.
			System.GC.Collect();

			TileConfigurationStruct configuration = this.adventure.Tiles[this.tileCurrentIndex];
			if (configuration.MetaData.PreferredMusicTrack != null)
			{
				// The tile's preferred track, if set, is cast to a music style; otherwise any
				// style is chosen.
				MusicManager.Manager.ChangeTrack((MusicManager.StyleEnum)configuration.MetaData.PreferredMusicTrack);
			}
			else
			{
				MusicManager.Manager.ChangeTrack(MusicManager.StyleEnum.AnyStyle);
			}

			yield return this.StartCoroutine(this.tileCurrent.Transition());
			// The old tile's transition is handed to the next tile before the old tile is
			// destroyed.
			nextTile.PreserveEntryTransition(this.tileCurrent.TransitionController);
			yield return this.StartCoroutine(nextTile.ConstrainCamera(false));
			Destroy(this.tileCurrent.gameObject);

			this.IsTracking = true;
		}
		else
		{
			yield return this.StartCoroutine(nextTile.ConstrainCamera(true));
			yield return this.StartCoroutine(nextTile.TilePreStart());
		}

		LoaderController.Loader.HideMini();
		Resources.UnloadUnusedAssets();

		// tileCurrent is replaced only after the old tile is gone, so CurrentTile points at the
		// outgoing tile during the handover.
		this.tileCurrent = nextTile;

		// The UI buttons are shown while Explore is not visible; tutorial tiles get no pause
		// button.
		if ((Explore != null) && (Explore.IsVisible == false))
		{
			bool isTutorial = typeof(AdventureMazeTutorialTileController).IsInstanceOfType(nextTile);
			if (Pause != null && !isTutorial)
			{
				this.StartCoroutine(Pause.Show());
			}

			if (Explore != null)
			{
				this.StartCoroutine(Explore.Show());
			}

			if (Help != null)
			{
				this.StartCoroutine(Help.Show());
			}
		}

		this.IsEnabled = true;
		yield return this.StartCoroutine(nextTile.TileStart());
	}

	/// <summary>
	/// Returns null for an index outside Tiles. Otherwise it loads the prefab named in the tile's
	/// metadata, parents and places it on the grid, sets its sides and entry cell, builds it, and
	/// queues its area for preloading.
	/// </summary>
	protected virtual AdventureTileController tileBuild(int index)
	{
		if (index < 0)
		{
			return null;
		}

		if (index >= this.adventure.Tiles.Length)
		{
			return null;
		}

		TileConfigurationStruct tileConfiguration = this.adventure.Tiles[index];

		// Get
		string tileName = tileConfiguration.MetaData.Name;
		GameObject tilePrefab = Resources.Load(tileName) as GameObject;

		GameObject tileInstance = Instantiate(tilePrefab) as GameObject;

		Transform transform = tileInstance.transform;

		AdventureTileController adventureTile = tileInstance.GetComponent<AdventureTileController>();
		adventureTile.GameController = this;

		// set tile sides
		transform.parent = this.transform;
		Vector3 position = this.offsetPosition;
		position.x += 5632 * tileConfiguration.X;
		position.y += 5632 * tileConfiguration.Y;
		transform.position = position;

		TilePositionStruct position2;
		// Tiles after the first enter at a cell derived from the previous tile's exit, so the
		// paths join; the first tile enters at (0,0).
		if (index > 0)
		{
			position2 = AdventureTileController.CalculateEntryPosition(adventureTile, tileConfiguration.EntrySide, this.tileCurrentExitPosition);
		}
		else
		{
			position2 = new TilePositionStruct(0, 0);
		}

		adventureTile.EntrySide = tileConfiguration.EntrySide;
		adventureTile.EntryPosition = position2;

		adventureTile.ExitSide = tileConfiguration.ExitSide;

		adventureTile.Build();

		// The bug is placed at the adventure's start cell only when building the first tile from
		// scratch; in the "Adventure" scene the bug keeps its scene position.
		if (index == 0 && this.tileCurrent == null)
		{
			Vector3 startPosition = adventureTile.CellPosition(this.adventure.StartPosition.X, this.adventure.StartPosition.Y);
			// z = -50 puts the bug in front of the tile.
			startPosition.z = -50;
			this.Bug.transform.position = startPosition;
		}

		// The exit is recorded after Build, and the next tileBuild call relies on it.
		this.tileCurrentExitPosition = adventureTile.ExitPosition;

		AssetGPULoader assetLoader = AssetGPULoader.Loader;
		if (assetLoader != null)
		{
			assetLoader.PreLoadPosition(adventureTile.Center);
			Vector3 preLoadOffset = adventureTile.transform.position;
			// Preload points are spaced every 512 units across the tile; for example, a 1024×1024
			// tile gives four corners, at 0 and 512 on each axis, plus the center.
			for (float x = 0.0f; x < adventureTile.SizeWidth; x += 512.0f)
			{
				for (float y = 0.0f; y < adventureTile.SizeHeight; y += 512.0f)
				{
					Vector3 preLoadPosition = new Vector3(preLoadOffset.x + x, preLoadOffset.y + y, preLoadOffset.z);
					assetLoader.PreLoadPosition(preLoadPosition);
				}
			}

			if (adventureTile.TransitionController != null)
			{
				assetLoader.PreLoadObject(adventureTile.TransitionController.gameObject);
			}

			ShadowLayerController shadowLayer = adventureTile.ShadowLayer;
			if (shadowLayer != null)
			{
				assetLoader.PreLoadObject(shadowLayer.gameObject);
			}
		}

		return adventureTile;
	}

	public IEnumerator ShowHelp()
	{
		yield return this.StartCoroutine(this.showHelp());
	}

	/// <summary>
	/// Help runs only while input is enabled and a tile exists. isHelping blocks a second request
	/// until the tile's help finishes.
	/// </summary>
	protected IEnumerator showHelp()
	{
		if (this.isEnabled == false)
		{
			yield break;
		}

		if (this.tileCurrent == null)
		{
			yield break;
		}

		if (this.isHelping)
		{
			yield break;
		}

		this.isHelping = true;

		yield return this.StartCoroutine(this.tileCurrent.ShowHelp());

		this.isHelping = false;
	}

	public bool IsHelping
	{
		get { return this.isHelping; }
	}

	public AdventureTileController CurrentTile
	{
		get
		{
			return this.tileCurrent;
		}
	}
}
