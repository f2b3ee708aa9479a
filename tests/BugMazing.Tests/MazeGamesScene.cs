// Scene parts for the colour, letter, number and trace maze tests: what the activity scenes hold around the game
// controller, and the tile, block and reward prefabs that Unity's asset database holds for the games to load.
using System.Linq;

public static class MazeGamesScene
{
	// the activity scene: the game camera with the game's sounds, the interface camera with the loader and the
	// history bar, the narrator, the hero bug and the game controller on "Game" with its rescuing jester
	public static T Activity<T>() where T : AdventureGameController
	{
		var camera = UiScene.MainCamera();
		var sounds = UiScene.Child("AudioManager", camera.transform, Vector3.zero);
		foreach (string name in new[] { "Caught", "Right", "BlockCollapse", "BlockSplash" })
			UiScene.Sound(name, sounds.transform);
		// The manager is added only once its four sounds are in place beneath it.
		sounds.AddComponent<AudioManager>();
		var ui = UiScene.UICamera();
		UiScene.Loader(ui.transform);
		// The bar stays inactive until its value and spacer prefabs are set, and is switched on
		// after.
		var bar = UiScene.Inactive("HistoryBar", ui.transform).AddComponent<HistoryBarController>();
		bar.ValuePrefab = Host.Prefab("HistoryBarValue");
		var value = bar.ValuePrefab.AddComponent<HistoryBarValueController>();
		value.Label = UiScene.Text("Label", bar.ValuePrefab.transform, Vector3.zero);
		value.CenterSprite = UiScene.Sprite("Center", bar.ValuePrefab.transform, Vector3.zero);
		bar.SpacerPrefab = Host.Prefab("HistoryBarSpacer");
		bar.SpacerPrefab.AddComponent<HistoryBarSpacerController>();
		bar.gameObject.SetActive(true);
		new GameObject("Narration").AddComponent<NarrationController>();

		var game = new GameObject("Game");
		// The bug and the helper are wired before the controller is switched on.
		game.SetActive(false);
		var controller = game.AddComponent<T>();
		controller.Bug = bug();
		controller.MoveHelperPrefab = moveHelper();
		game.SetActive(true);
		return controller;
	}

	// "Bug", the hero as the maze scenes hold it: its kinematic rigid body, IndyBug walking, the stars it shows when dizzy, its actor with the
	// exclamation bubble, and the touch controller, off at the start: in a maze the bug is never dragged
	private static BugTouchController bug()
	{
		var bug = new GameObject("Bug");
		bug.SetActive(false);
		bug.AddComponent<BoxCollider>().size = new Vector3(200f, 200f, 10f);
		// Kinematic, so physics never moves the bug; only the code places it.
		bug.AddComponent<Rigidbody>().isKinematic = true;
		bug.AddComponent<Animation>().clip = new AnimationClip { name = "IndyBugWalk" };
		bug.AddComponent<IndyBugController>();
		UiScene.Child("Stars", bug.transform, Vector3.zero).AddComponent<Renderer>();
		bug.AddComponent<BugHitController>();
		var actor = bug.AddComponent<ActorController>();
		actor.ExclamationBubblePrefab = UiScene.ExclamationBubble();
		var touch = bug.AddComponent<BugTouchController>();
		// The actor is set before the bug goes active.
		touch.Actor = actor;
		bug.SetActive(true);
		return touch;
	}

	// the jester that flies in, carries the bug and flies off again
	private static GameObject moveHelper()
	{
		var helper = Host.Prefab("MoveHelper");
		var jester = UiScene.Jester(helper.transform);
		UiScene.Child("Sparkles", jester.transform, Vector3.zero).AddComponent<ParticleEmitter>();
		helper.AddComponent<AdventureHelperMoveController>().Jester = jester;
		return helper;
	}

	// the dialog that shows a letter or number maze's rule before it starts
	public static IntroductionDialogController Introduction()
	{
		var dialog = UiScene.Inactive("IntroductionDialog", null);
		dialog.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>("swoosh");
		var controller = dialog.AddComponent<IntroductionDialogController>();
		controller.Text = UiScene.Text("Text", dialog.transform, Vector3.zero);
		return controller;
	}

	// the dialog that plays a colour maze's pattern, with its two, three and four colour sets and its arrow
	public static ColorIntroductionDialogController ColorIntroduction()
	{
		var dialog = UiScene.Inactive("ColorIntroductionDialog", null);
		dialog.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>("swoosh");
		var controller = dialog.AddComponent<ColorIntroductionDialogController>();
		controller.Arrow = UiScene.Inactive("Arrow", dialog.transform).AddComponent<TutorialArrowController>();
		GameObject[][] sets = new GameObject[3][];
		for (int count = 2; count <= 4; count++)
		{
			// Set sizes are 2, 3 and 4, stored at index count - 2; items within a set sit 100
			// apart.
			sets[count - 2] = new GameObject[count];
			for (int i = 0; i < count; i++)
			{
				var item = UiScene.Child("Set" + count + "Value" + i, dialog.transform, new Vector3(100f * i, 0f, 0f));
				var value = item.AddComponent<HistoryBarValueController>();
				value.Label = UiScene.Text("Label", item.transform, Vector3.zero);
				value.CenterSprite = UiScene.Sprite("Center", item.transform, Vector3.zero);
				sets[count - 2][i] = item;
			}
		}
		controller.Set2 = sets[0];
		controller.Set3 = sets[1];
		controller.Set4 = sets[2];
		return controller;
	}

	// a tile prefab registered under its Resources name: no environment maze (the tile is its own maze), the
	// transition to the next tile, and the container that dropped blocks float off in
	public static GameObject Tile<TTile>(string name) where TTile : AdventureTileController
	{
		var tile = Host.Prefab(name);
		UiScene.Child("CurrentContainer", tile.transform, Vector3.zero);
		var controller = tile.AddComponent<TTile>();
		// With every environment off, the tile builds no environment board.
		controller.EnvironmentDesert = controller.EnvironmentForest = controller.EnvironmentGarden = controller.EnvironmentPraire = false;
		controller.TransitionPrefabs = new[] { Host.Prefab("Transition") };
		controller.TransitionPrefabs[0].AddComponent<AdventureTransitionController>();
		// Registered so a load by this name finds the prefab.
		Host.Register(name, tile);
		return tile;
	}

	public static GameObject Arrow() { return Host.Prefab("Arrow"); }

	// the coin at a last tile's exit, turned to the coin's level, that the bug picks up
	public static GameObject Coin()
	{
		var coin = Host.Prefab("Coin");
		UiScene.Child("model", UiScene.Child("pivot", coin.transform, Vector3.zero).transform, Vector3.zero).AddComponent<Renderer>();
		AdventureScene.Trigger(coin, 200f);
		coin.AddComponent<CoinController>();
		return coin;
	}

	public static GameObject Jewel()
	{
		var jewel = Host.Prefab("Jewel");
		UiScene.Sprite("Sprite", jewel.transform, Vector3.zero);
		AdventureScene.Trigger(jewel, 200f);
		jewel.AddComponent<JewelController>();
		return jewel;
	}

	// the water or lava under the blocks, with its own material
	public static Transform Pool(string name, GameObject tile)
	{
		var pool = UiScene.Child(name, tile.transform, Vector3.zero);
		pool.AddComponent<Renderer>();
		return pool.transform;
	}

	// a block's frame: a tappable box the size of the block, its highlight particle and its countdown bar
	public static BlockTimerController Block(GameObject block, float size)
	{
		block.AddComponent<BoxCollider>().size = new Vector3(size, size, 10f);
		UiScene.Inactive("HighlightParticle", block.transform);
		var timer = UiScene.Inactive("BlockTimer", block.transform);
		UiScene.Child("Bar", timer.transform, Vector3.zero).AddComponent<Renderer>();
		return timer.AddComponent<BlockTimerController>();
	}

	public static Transform Border(string name, GameObject block, params string[] sprites)
	{
		var border = UiScene.Child(name, block.transform, Vector3.zero);
		foreach (string sprite in sprites) UiScene.Sprite(sprite, border.transform, Vector3.zero);
		return border.transform;
	}

	// where the player can first go wrong: the index of the path cell to stand on and the open cell beside it that
	// is off the path (walls: 0 up, 1 down, 2 right, 3 left)
	public static int WrongTurn(MazeGenerator.Maze maze, Vector2[] path, out Vector2 wrong)
	{
		// The order must match the wall numbers, because the loop's index is passed to HasWall as
		// the wall.
		Vector2[] steps = { new Vector2(0f, 1f), new Vector2(0f, -1f), new Vector2(1f, 0f), new Vector2(-1f, 0f) };
		// The first and last path cells are never offered.
		for (int i = 1; i < path.Length - 1; i++)
		{
			for (int wall = 0; wall < 4; wall++)
			{
				wrong = path[i] + steps[wall];
				// A neighbour outside the board is skipped before its wall is tried.
				bool inside = wrong.x >= 0f && wrong.y >= 0f && wrong.x < maze.Width && wrong.y < maze.Height;
				if (inside && !maze.CellAt((int)path[i].x, (int)path[i].y).HasWall(wall) && !path.Contains(wrong)) return i;
			}
		}
		// On -1 the out value is zero, as when every side opening of the path's inner cells is a
		// wall or on the path.
		wrong = Vector2.zero;
		return -1;
	}

	// walks the bug along one step: a tap on the block, then the half second the bug takes to get there
	public static void Step(Component block)
	{
		UiScene.Tap(block);
		// The extra tenth of a second lets the move finish.
		Host.RunFor(0.6f);
	}
}
