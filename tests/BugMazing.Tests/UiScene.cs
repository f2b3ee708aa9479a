// Scene pieces that the touch, camera, menu, dialog, pause and kid-lock tests share.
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
		box.size = new Vector3(size, size, 10f);
		return box;
	}

	// a sound as the scene holds it: an AudioSource with its clip, not playing on its own
	public static AudioSource Sound(string name, Transform parent)
	{
		var source = Child(name, parent, Vector3.zero).AddComponent<AudioSource>();
		source.clip = Resources.Load<AudioClip>(name);
		source.playOnAwake = false;
		return source;
	}

	public static TextMesh Text(string name, Transform parent, Vector3 localPosition)
	{
		return Child(name, parent, localPosition).AddComponent<TextMesh>();
	}

	// a tk2d sprite with the renderer that draws it
	public static tk2dSprite Sprite(string name, Transform parent, Vector3 localPosition)
	{
		var sprite = Child(name, parent, localPosition).AddComponent<tk2dSprite>();
		sprite.gameObject.AddComponent<Renderer>();
		return sprite;
	}

	// a finger down and up on a world point, seen through the main camera
	public static void Tap(Vector3 world, int fingerId = 0)
	{
		TapScreen(Camera.main.WorldToScreenPoint(world), fingerId);
	}

	public static void Tap(Component target, int fingerId = 0)
	{
		Tap(target.transform.position, fingerId);
	}

	public static void TapScreen(Vector3 screen, int fingerId = 0)
	{
		Host.Touch(fingerId, screen, TouchPhase.Began);
		Host.Frame();
		Host.Touch(fingerId, screen, TouchPhase.Ended);
		Host.Frame();
	}
}
