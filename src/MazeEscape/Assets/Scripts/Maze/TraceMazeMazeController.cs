/*
 * Builds the visible pieces of a trace maze on top of the base MazeController. Build calls
 * base.Build, fills each maze cell with a randomly varied stone block, static-batches those
 * blocks, and places an entrance arrow facing the first step of the solution. It then places one
 * exit object at the solution's end cell: an arrow, a jewel or a coin. AddBoundary is called once
 * per wall segment and adds a rod, endpoint connectors and a barrier. Touching the exit arrow ends
 * the maze straight away, while a jewel or coin disables the game, plays narration and then starts
 * the award sequence.
 */
using UnityEngine;
using System.Collections;

public class TraceMazeMazeController : MazeController {
	private const float kFrameZ = -10.0f;
	private const float kBarrierWidth = 100;
	
	public TraceMazeTileController TileController;
	public GameObject BlockPrefab;
	public GameObject RodPrefab;
	public GameObject ConnectorPrefab;
	public GameObject StarPrefab;
	public GameObject ArrowPrefab;
	public GameObject CoinPrefab;
	public GameObject JewelPrefab;

	private CoinController coin;
	private JewelController jewel;

	/// <summary>
	/// The isInitialized guard makes the prefab hiding run only once; the block template is
	/// switched off and each clone is switched back on in Build.
	/// </summary>
	protected override void initialize()
	{
		if (isInitialized) {
			return;
		}
		BlockPrefab.SetActive(false);
		base.initialize();
	}
	
	/// <summary>
	/// Moves the connector one unit nearer the camera. It creates nothing if a direct child of this
	/// transform named Connector already lies within 20 units of that adjusted position.
	/// </summary>
	private void addConnector(Vector3 localPosition)
	{
		localPosition.z--;
		
		// Don't put them close to one another or it will mess up the alpha BlendMode
		foreach (Transform childTransform in transform)
		{
			if (childTransform.name == "Connector")
			{
				var offset = localPosition - childTransform.localPosition;
				if (offset.magnitude < 20f)
				{
					return;
				}
			}
		}
		
		var connectorObject = Instantiate(ConnectorPrefab) as GameObject;
		connectorObject.SetActive(true);
		connectorObject.name = "Connector";
		connectorObject.transform.parent = boundaryTransform;
		connectorObject.transform.localPosition = localPosition;
		// A random spin about z makes neighbouring connectors look different.
		connectorObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, Random.value * 360.0f);
	}
	
	// Public
	
	public override void AddBoundary(Vector3 fromPosition, Vector3 toPosition)
	{
		// Both endpoints are forced to z = -450, whatever z the caller passed, so the rod and
		// barrier share that depth and the connectors sit at -451.
		fromPosition.z = -450f;
		toPosition.z = -450f;
		
		var rodObject = Instantiate(RodPrefab) as GameObject;
		rodObject.SetActive(true);
		rodObject.transform.parent = boundaryTransform;
		rodObject.GetComponent<GrassRodController>().ConnectLocal(fromPosition, toPosition);
		
		// Given the connectors, may not need to add an instantiated rod shadow
		
		addConnector(fromPosition);
		addConnector(toPosition);
		
		// The barrier spans the same endpoints as the rod, with a fixed width of kBarrierWidth
		// (100).
		var barrier = (GameObject)Instantiate(BarrierPrefab);
		barrier.name = "Barrier";
		barrier.transform.parent = barrierTransform;
		barrier.GetComponent<MazeBarrierController>().Connect(fromPosition, toPosition, kBarrierWidth);
	}
	
	public override void Build(Vector2 size, MazeGenerator.Maze maze)
	{
		base.Build(size, maze);
		
		// Background
		var blockWidth = CellWidth / 440.0f;
		var blockHeight = CellHeight / 440.0f;
		
		var backgroundTransform = transform.FindChild("GrassBackground");
		var backgroundMaterial = backgroundTransform.renderer.material;
		backgroundTransform.localScale = new Vector3(size.x, size.y, 1.0f);
		// The grass texture repeats once per 512 units, so a 1024 by 512 maze tiles it 2 by 1.
		backgroundMaterial.mainTextureScale = new Vector2(size.x / 512.0f, size.y / 512.0f);
		
		// Blocks
		for (var ix = 0; ix < maze.Width; ix++) {
			for (var iy = 0; iy < maze.Height; iy++) {
				var position = PositionOfCellLocal(ix, iy);
				position.z = -1.0f;
				
				var blockObject = Instantiate(BlockPrefab) as GameObject;
				blockObject.SetActive(true);
				blockObject.transform.parent = boundaryTransform;
				blockObject.transform.localPosition = position;
				blockObject.transform.localScale = new Vector3(blockWidth, blockHeight, 1.0f);
				
				var sprite = blockObject.GetComponent<tk2dSprite>();
				// The integer Random.Range excludes its upper bound, so the name ends in 1 to 5.
				sprite.SetSprite("block-stone" + Random.Range(1, 6));//count of images for blocks
				
				var stainObject = blockObject.transform.FindChild("Stain");
				var stainSprite = stainObject.GetComponent<tk2dSprite>();
				// The roll is 1 to 7, so 3 in 7 blocks get a randomly rotated stain and the rest
				// hide the Stain child.
				var stain = Random.Range(1, 8);
				switch (stain) {
				case 1:
				case 2:
				case 3:
					stainSprite.SetSprite("block-stain" + stain);
					stainSprite.transform.eulerAngles = new Vector3(0.0f, 0.0f, Random.value * 360.0f);
					break;
				default:
					stainSprite.gameObject.SetActive(false);
					break;
				}
				
				if (Random.value < 0.5f) {
					sprite.FlipX = true;
				}
				if (Random.value < 0.5f) {
					sprite.FlipY = true;
				}
			}
		}
		// Batching runs only after every block has been parented under boundaryTransform.
		StaticBatch(boundaryTransform.gameObject);
		
		var startCellPosition = maze.Solution.StartCellPosition;
		var startX = startCellPosition.x;
		var startY = startCellPosition.y;
		
		var endCellPosition = maze.Solution.EndCellPosition;
		var endX = endCellPosition.x;
		var endY = endCellPosition.y;
		
		
		// Index 1 is the second cell of the solution path, so the path needs at least two cells;
		// the entrance arrow points from the start cell toward it.
		var nextCellPosition = maze.Solution.CellPositionArray[1];
		
		var nextPosition = PositionOfCellLocal( nextCellPosition.x, nextCellPosition.y);
		var startPosition = PositionOfCellLocal(startX, startY);
		
		
		
		var angle = PathController.AngleBetween(startPosition, nextPosition);
		
		// Arrow Entrance
		var gForwardArrowObject = Instantiate(ArrowPrefab) as GameObject;
		gForwardArrowObject.transform.parent = transform;
		gForwardArrowObject.transform.localPosition = startPosition + new Vector3(0f, 0f, -5f);
		gForwardArrowObject.transform.eulerAngles = new Vector3(0f, 0f, angle);
		
		// Star or Arrow Exit
		var doExit = TileController.ExitSide == TileSideEnum.UnknownSide;
		var doCash = BugMazing.ActivityLevel(ActivityEnum.TraceMaze) < TileController.GameController.Adventure.Level;
		if (!doExit) {
			var targetArrowObject = Instantiate(ArrowPrefab) as GameObject;
			targetArrowObject.transform.parent = transform;
			targetArrowObject.transform.localPosition = PositionOfCellLocal(endX, endY) + new Vector3(0f, 0f, -5f);
			targetArrowObject.transform.eulerAngles = new Vector3(0f, 0f, TileController.ExitSide.Angle());
			var sticker = targetArrowObject.GetComponent<ArrowStickerController>();
			sticker.OnHit += finishMaze;
		}

		// Trace Job Exit
		if (doExit && !doCash) {
			var jewelObject = Instantiate(JewelPrefab) as GameObject;
			jewelObject.transform.parent = transform;
			jewelObject.transform.localPosition = PositionOfCellLocal(endX, endY) + new Vector3(0f, 0f, -5f);
			jewelObject.transform.eulerAngles = new Vector3(0f, 0f, TileController.ExitSide.Angle());
			jewel = jewelObject.GetComponent<JewelController>();
			// Random.Range(0, 4) chooses one of the first four ColorEnum values.
			jewel.Color = (JewelController.ColorEnum)Random.Range(0, 4);
			jewel.Level = TileController.GameController.Adventure.Level;
			jewel.OnHit += finishJewel;
			jewelObject.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
		}

		// Count Job Exit
		if (doExit && doCash) {
			var coinObject = Instantiate(CoinPrefab) as GameObject;
			coinObject.transform.parent = transform;
			coinObject.transform.localScale = new Vector3(1f, 1f, 1f);
			coinObject.transform.localPosition = PositionOfCellLocal(endX, endY) + new Vector3(0f, 0f, -5f);
			coinObject.transform.eulerAngles = new Vector3(0f, 0f, TileController.ExitSide.Angle());
			coin = coinObject.GetComponent<CoinController>();
			coin.Level = TileController.GameController.Adventure.Level;
			coin.OnHit += finishCoin;
		}
	}

	// Completion
	
	private void finishMaze(ArrowStickerController star, ActorController bug)
	{
		// Hits are ignored while the game is disabled, for example after finishWithObject has
		// started.
		if (TileController.GameController.IsEnabled == false) return;
		TileController.FinishedMaze();
	}

	/// <summary>
	/// Disables the game first so that later arrow hits are ignored. It waits for the GoodJob
	/// narration only when a narration manager exists, then starts the award without waiting for
	/// it, passing both cameras and the collected object.
	/// </summary>
	private IEnumerator finishWithObject(Transform obj) {
		TileController.GameController.IsEnabled = false;
		if (NarrationController.Manager != null) {
			yield return StartCoroutine(NarrationController.Manager.GoodJob(0f));
		}
		
		CameraController gameCameraController = GameObject.Find("Main Camera").GetComponent<CameraController>();
		CameraController uiCameraController = GameObject.Find("UI Camera").GetComponent<CameraController>();
		StartCoroutine(LoaderController.Loader.Award(ActivityEnum.TraceMaze, gameCameraController, uiCameraController, obj));
	}

	/// <summary>
	/// Only the hit jewel's transform is passed on to the shared finishing sequence.
	/// </summary>
	private void finishJewel(JewelController jewel, ActorController bug) {
		StartCoroutine(finishWithObject(jewel.transform));
	}

	/// <summary>
	/// Only the hit coin's transform is passed on to the shared finishing sequence.
	/// </summary>
	private void finishCoin(CoinController coin, ActorController bug) {
		StartCoroutine(finishWithObject(coin.transform));
	}
}
