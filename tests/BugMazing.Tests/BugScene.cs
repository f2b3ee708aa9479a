// Scene pieces that the bug character tests share: the hero bug and what the adventure scene holds around it.
public static class BugScene
{
	// "Bug", the hero as the activity scenes hold it: IndyBug walking, its actor with the sounds the tests listen
	// to, hit stars, sleep Z's and the touch controller that moves it
	public static ActorController Hero(Vector3 position)
	{
		var bug = new GameObject("Bug");
		// inactive until every component and child is in place, then activated as a whole
		bug.SetActive(false);
		bug.transform.position = position;
		bug.AddComponent<BoxCollider>().size = new Vector3(200f, 200f, 10f);
		bug.AddComponent<Animation>().clip = new AnimationClip { name = "IndyBugWalk" };
		bug.AddComponent<IndyBugController>();
		UiScene.Child("Stars", bug.transform, Vector3.zero).AddComponent<Renderer>();
		bug.AddComponent<BugHitController>();
		var sleep = UiScene.Child("Sleep", bug.transform, Vector3.zero);
		UiScene.Child("SleepZoneDisturb", sleep.transform, Vector3.zero);
		UiScene.Child("SleepZoneWake", sleep.transform, Vector3.zero);
		// the Z template sits up and right of the bug, one unit in front of it
		bug.AddComponent<BugSleepController>().SleepZTemplate = UiScene.Child("Z", sleep.transform, new Vector3(60f, 60f, -1f));
		var actor = bug.AddComponent<ActorController>();
		actor.AudioHit = new[] { UiScene.Sound("Hit", bug.transform) };
		actor.AudioDizzy = new[] { UiScene.Sound("Dizzy", bug.transform) };
		actor.AudioSleeping = new[] { UiScene.Sound("Snore", bug.transform) };
		actor.ExclamationBubblePrefab = UiScene.ExclamationBubble();
		var touch = bug.AddComponent<BugTouchController>();
		touch.Actor = actor;
		// the touch starts on when the game allows it
		touch.DefaultIsEnabled = true;
		bug.SetActive(true);
		return actor;
	}

	// the adventure scene run on one tile (AdventureTestGameController): a tile with no maze, its exit
	// transition, and the wake helper prefab whose jester blows his horn at a sleeping bug
	public static AdventureGameController Adventure(BugTouchController bug)
	{
		var tile = new GameObject("Tile").AddComponent<AdventureTileController>();
		// no environment set, so the tile holds no maze
		tile.EnvironmentDesert = tile.EnvironmentForest = tile.EnvironmentGarden = tile.EnvironmentPraire = false;
		tile.TransitionPrefabs = new[] { Host.Prefab("Transition") };
		tile.TransitionPrefabs[0].AddComponent<AdventureTransitionController>();

		var helper = Host.Prefab("WakeHelper");
		var jesterBug = UiScene.Jester(helper.transform);
		// kept inactive; the wake helper brings it out when the bug sleeps
		jesterBug.gameObject.SetActive(false);
		jesterBug.Horn = UiScene.Child("Horn", jesterBug.transform, Vector3.zero).transform;
		jesterBug.Horn.gameObject.AddComponent<Renderer>();
		jesterBug.HornAudio = UiScene.Sound("Horn", jesterBug.transform);
		helper.AddComponent<AdventureHelperWakeController>().Jester = jesterBug;

		var game = new GameObject("Game");
		// inactive until Bug and WakeHelperPrefab are set
		game.SetActive(false);
		var controller = game.AddComponent<AdventureTestGameController>();
		controller.Bug = bug;
		controller.WakeHelperPrefab = helper;
		game.SetActive(true);
		return controller;
	}

	public static Vector2 ScreenPoint(Vector3 world)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(world);
		// the screen depth is dropped; touches carry only x and y
		return new Vector2(screen.x, screen.y);
	}
}
