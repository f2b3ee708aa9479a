// Scene parts for the Settings, Profiles, Localization and Audio tests: the objects their scenes hold, laid out
// as the editor would, and the player's taps.
using System;
using System.IO;

static class ServicesScene
{
	// the camera every scene holds: Camera, CameraController, TouchController and the click the screens play
	public static GameObject MainCamera()
	{
		GameObject camera = UiScene.MainCamera();
		// the click every screen plays on a tap
		camera.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>("click");
		return camera;
	}

	// an object under parent (a root when null), at a local position
	public static GameObject Part(GameObject parent, string name, float x = 0f, float y = 0f, float z = 0f)
	{
		// a null parent makes a root object
		return UiScene.Child(name, parent != null ? parent.transform : null, new Vector3(x, y, z));
	}

	// something to touch: a part with a box collider of the given size
	public static GameObject Button(GameObject parent, string name, float x, float y, float width, float height)
	{
		GameObject button = Part(parent, name, x, y);
		// every touch target gets a depth of 10
		button.AddComponent<BoxCollider>().size = new Vector3(width, height, 10f);
		return button;
	}

	public static TextMesh Label(GameObject parent, string name, string text, float x = 0f, float y = 0f)
	{
		TextMesh textMesh = UiScene.Text(name, parent.transform, new Vector3(x, y, 0f));
		textMesh.text = text;
		return textMesh;
	}

	public static GameObject Sprite(GameObject parent, string name, float x = 0f, float y = 0f, float z = 0f)
	{
		return UiScene.Sprite(name, parent.transform, new Vector3(x, y, z)).gameObject;
	}

	public static AudioSource Sound(GameObject parent, string name, bool loop = false)
	{
		// when the name is the parent's own, the sound goes on the parent itself, e.g.
		// Sound(kidLock, "KidLock")
		GameObject sound = parent.name == name ? parent : Part(parent, name);
		AudioSource source = sound.AddComponent<AudioSource>();
		source.clip = Resources.Load<AudioClip>(name);
		source.loop = loop;
		return source;
	}

	// a dialog waiting off the screen, with its title, message and buttons
	public static T Dialog<T>(string name, params string[] buttons) where T : MonoBehaviour
	{
		// off the 2048-wide screen to the right, and 500 in front of it, until shown
		GameObject dialog = Part(null, name, 3072f, 768f, -500f);
		dialog.SetActive(false);
		Label(dialog, "TitleText", "");
		Label(dialog, "MessageText", "");
		for (int i = 0; i < buttons.Length; i++)
			Label(Button(dialog, buttons[i], -300f + 600f * i, -300f, 300f, 150f), "Text", "");
		return dialog.AddComponent<T>();
	}

	public static string Message(Component dialog) { return dialog.transform.FindChild("MessageText").GetComponent<TextMesh>().text; }

	// what the asset database holds at these paths: blank art of type T
	public static void Art<T>(params string[] paths) where T : UnityEngine.Object
	{
		// each path is registered with what Resources holds under it
		foreach (string path in paths) Host.Register(path, Resources.Load<T>(path));
	}

	// a tap: the finger goes down on the collider in one frame and up in the next
	public static void Tap(Collider collider) { Tap(collider.bounds.center); }

	public static void Tap(GameObject button) { Tap(button.collider); }

	public static void Tap(Component button) { Tap(button.collider); }

	public static void Tap(Vector3 world) { UiScene.Tap(world); }

	// runs a test with the shipped strings plus a strings file for one more language, then goes back to English
	public static void WithLanguageFile(string code, string strings, Action test)
	{
		string shipped = Host.ResourcesFolder;
		string folder = Path.Combine(Application.persistentDataPath, "Resources");
		Directory.CreateDirectory(folder);
		// English is copied over so it still loads from the new folder
		File.Copy(Path.Combine(shipped, "en.txt"), Path.Combine(folder, "en.txt"));
		File.WriteAllText(Path.Combine(folder, code + ".txt"), strings);
		Host.ResourcesFolder = folder;
		try
		{
			test();
		}
		finally
		{
			Host.ResourcesFolder = shipped;
			Localization.LoadLanguage("en");
		}
	}
}
