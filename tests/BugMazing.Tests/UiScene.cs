// Scene pieces that the touch, camera, menu, dialog, pause, kid-lock and catalog tests share, and the helper
// jester and exclamation bubble that the adventure, maze and bug scenes hold.
using com.galbevex.toolkit.kidlock;

public static class UiScene
{
	// the camera every scene holds: Camera, CameraController and TouchController on "Main Camera"
	public static GameObject MainCamera()
	{
		var camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraController>();
		camera.AddComponent<TouchController>();
		return camera;
	}

	// the second camera that the activities hold for their interface
	public static GameObject UICamera()
	{
		// Untagged, so Camera.main stays the main camera; it has no TouchController.
		var camera = new GameObject("UI Camera");
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraController>();
		return camera;
	}

	public static GameObject Child(string name, Transform parent, Vector3 localPosition)
	{
		var child = new GameObject(name);
		child.transform.parent = parent;
		child.transform.localPosition = localPosition;
		return child;
	}

	public static BoxCollider Box(string name, Transform parent, Vector3 localPosition, float size = 100f)
	{
		var box = Child(name, parent, localPosition).AddComponent<BoxCollider>();
		// The box is only 10 deep, whatever its width.
		box.size = new Vector3(size, size, 10f);
		return box;
	}

	public static GameObject Inactive(string name, Transform parent)
	{
		var child = Child(name, parent, Vector3.zero);
		child.SetActive(false);
		return child;
	}

	// the loader that each scene holds under a camera, with its coins, blobs and closure panel
	public static LoaderController Loader(Transform camera)
	{
		// The root stays inactive while its fields are wired, so LoaderController's Awake runs
		// only once they are set, at the activation below.
		var root = Inactive("Loader", camera);
		var loader = root.AddComponent<LoaderController>();
		loader.LoaderCoin = Inactive("LoaderCoin", root.transform);
		loader.LoaderMiniCoin = Inactive("LoaderMiniCoin", root.transform);
		loader.LoaderBlobPrefab = Host.Prefab("LoaderBlob");
		loader.ClosurePanel = Inactive("ClosurePanel", root.transform);
		loader.ClosureLightBurst = Inactive("LightBurst", loader.ClosurePanel.transform);
		loader.ClosureGoodTryEN = Inactive("GoodTryEN", loader.ClosurePanel.transform);
		loader.ClosureText = Text("Text", loader.ClosurePanel.transform, Vector3.zero);
		loader.ClosureTextShadow = Text("TextShadow", loader.ClosurePanel.transform, Vector3.zero);
		// The closure texts start hidden, as the other closure parts do.
		loader.ClosureText.gameObject.SetActive(false);
		loader.ClosureTextShadow.gameObject.SetActive(false);
		Sound("Success", root.transform);
		Sound("Failure", root.transform);
		root.SetActive(true);
		return loader;
	}

	// a sound as the scene holds it: an AudioSource with its clip, not playing on its own
	public static AudioSource Sound(string name, Transform parent)
	{
		var source = Child(name, parent, Vector3.zero).AddComponent<AudioSource>();
		source.clip = Resources.Load<AudioClip>(name);
		// Otherwise each clip would play as soon as its object is active.
		source.playOnAwake = false;
		return source;
	}

	// a text mesh with the renderer that draws it
	public static TextMesh Text(string name, Transform parent, Vector3 localPosition)
	{
		var text = Child(name, parent, localPosition).AddComponent<TextMesh>();
		text.gameObject.AddComponent<Renderer>();
		return text;
	}

	// a tk2d sprite with the renderer that draws it
	public static tk2dSprite Sprite(string name, Transform parent, Vector3 localPosition)
	{
		var sprite = Child(name, parent, localPosition).AddComponent<tk2dSprite>();
		sprite.gameObject.AddComponent<Renderer>();
		return sprite;
	}

	public static void Near(Vector3 expected, Vector3 actual)
	{
		// Vectors count as equal within 0.01, which absorbs float error in positions.
		Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + " but was " + actual);
	}

	// the parts of an adventure dialog (the activity setup and the adventure's pause): its buttons, sounds,
	// activity tags and map; its root must be inactive or a prefab while they are wired
	public static void AdventureDialog(AdventureDialogController dialog)
	{
		Transform root = dialog.transform;
		dialog.ContinueButton = Box("Continue", root, new Vector3(500f, -400f, -10f));
		dialog.HomeButton = Box("Home", root, new Vector3(-500f, -400f, -10f));
		dialog.RandomButton = Box("Random", root, new Vector3(500f, 100f, -10f));
		dialog.FXWhoosh = Sound("Whoosh", root);
		dialog.FXWhooshing = Sound("Whooshing", root);
		var tags = Child("Tag", root, new Vector3(0f, 400f, 0f)).transform;
		// One empty child per activity tag, under a single "Tag" parent.
		foreach (string tag in new[] { "Adventure", "Colors", "Letters", "Numbers", "Trace" }) Child(tag, tags, Vector3.zero);
		var map = Child("Map", root, new Vector3(0f, 100f, 0f)).AddComponent<AdventureDialogMapController>();
		map.Pin = Sprite("Pin", map.transform, Vector3.zero).transform;
		map.TilePrefab = Sprite("Tile", map.transform, Vector3.zero).gameObject;
		map.DotPrefab = Sprite("Dot", map.transform, Vector3.zero).gameObject;
		map.FinishCircle = Sprite("FinishCircle", map.transform, Vector3.zero).transform;
		map.StartArrow = Sprite("StartArrow", map.transform, Vector3.zero).transform;
		dialog.Map = map;
	}

	// the jester who flies in to help, as the helper prefabs hold him: his wings, shadow and antennae
	public static JesterBugController Jester(Transform helper)
	{
		var jester = Child("Jester", helper, Vector3.zero);
		jester.AddComponent<Animation>();
		Child("Shadow", jester.transform, Vector3.zero);
		foreach (string wing in new[] { "WingLeft", "WingRight", "WingLeftBlur", "WingRightBlur" })
			Child(wing, jester.transform, Vector3.zero).AddComponent<Renderer>();
		var jesterBug = jester.AddComponent<JesterBugController>();
		jesterBug.AntennaLeft = Child("AntennaLeft", jester.transform, Vector3.zero).transform;
		jesterBug.AntennaRight = Child("AntennaRight", jester.transform, Vector3.zero).transform;
		return jesterBug;
	}

	// the bubble an actor exclaims in
	public static GameObject ExclamationBubble()
	{
		var bubble = Host.Prefab("ExclamationBubble");
		Child("Bubble", bubble.transform, Vector3.zero);
		Child("Text", bubble.transform, Vector3.zero);
		bubble.AddComponent<ExclamationBubbleController>();
		return bubble;
	}

	// the kid lock panel as the Settings and Catalog scenes hold it (inactive until shown)
	public static KidLockController KidLock()
	{
		var root = new GameObject("KidLock");
		// Inactive from the start, so the controller does not wake before its fields are set.
		root.SetActive(false);
		root.AddComponent<BoxCollider>().size = new Vector3(1200f, 900f, 10f);
		root.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>("Click");
		var kidLock = root.AddComponent<KidLockController>();
		kidLock.QuestionText = Text("QuestionText", root.transform, new Vector3(0f, 300f, 0f));
		kidLock.AnswerText = Text("AnswerText", root.transform, new Vector3(0f, 150f, 0f));
		kidLock.TitleText = Text("TitleText", root.transform, new Vector3(0f, 400f, 0f));
		kidLock.CloseCollider = Box("Close", root.transform, new Vector3(550f, 400f, 0f));
		kidLock.ClearCollider = Box("Clear", root.transform, new Vector3(400f, -300f, 0f));
		kidLock.NumberColliders = new Collider[10];
		for (int i = 0; i < 10; i++)
			kidLock.NumberColliders[i] = Box("Number" + i, root.transform, new Vector3(-450f + i * 100f, 0f, 0f), 80f);
		kidLock.WrongSprite = Sprite("Wrong", root.transform, new Vector3(0f, 150f, -5f));
		// The dimming layer sits 50 behind the panel; its collider, 4096 across, is twice the 2048
		// design width.
		kidLock.DimmingLayer = Sprite("Dimming", root.transform, new Vector3(0f, 0f, 50f)).transform;
		kidLock.DimmingLayer.gameObject.AddComponent<BoxCollider>().size = new Vector3(4096f, 4096f, 1f);
		kidLock.CorrectAudio = Sound("Correct", root.transform);
		kidLock.WrongAudio = Sound("Wrong", root.transform);
		return kidLock;
	}

	// the kid lock's sum, worked out as a grown-up would
	public static int KidLockAnswer(KidLockController kidLock)
	{
		// The question reads as "6x7=": the "=" is trimmed and the rest split on 'x', giving 42;
		// any other form throws.
		string[] factors = kidLock.QuestionText.text.TrimEnd('=').Split('x');
		return int.Parse(factors[0]) * int.Parse(factors[1]);
	}

	// a finger down and up on a world point, seen through the main camera
	public static void Tap(Vector3 world, int fingerId = 0)
	{
		// The screen point's depth is dropped by TapScreen.
		TapScreen(Camera.main.WorldToScreenPoint(world), fingerId);
	}

	public static void Tap(Component target, int fingerId = 0)
	{
		Tap(target.transform.position, fingerId);
	}

	// a finger down and up on an interface object, seen through its own camera
	public static void Tap(Camera camera, Component target, int fingerId = 0)
	{
		TapScreen(camera.WorldToScreenPoint(target.transform.position), fingerId);
	}

	public static void TapScreen(Vector3 screen, int fingerId = 0)
	{
		Host.Touch(fingerId, new Vector2(screen.x, screen.y), TouchPhase.Began);
		// A frame between the phases lets the controller see the touch begin before it ends.
		Host.Frame();
		Host.Touch(fingerId, new Vector2(screen.x, screen.y), TouchPhase.Ended);
		Host.Frame();
	}
}
