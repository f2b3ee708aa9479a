// Not a Unity type: the host's side of the stand-in (what the example and tests use to play Unity's part). See README.md.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Host
	{
		private const int kSeed = 12345;

		public static float FrameTime = 1f / 60f;
		public static string ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static List<string> OpenedUrls = new List<string>();
		public static List<Exception> Errors = new List<Exception>();
		public static TouchScreenKeyboard Keyboard;
		public static int Vibrations;
		public static SystemLanguage SystemLanguage = SystemLanguage.English;

		static Host() { Reset(); }

		// a new, empty world on a device with default settings and a fresh empty data folder
		public static void Reset()
		{
			string folder = Path.Combine(Path.GetTempPath(), "unity-standin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Application.persistentDataPath = folder;
			FrameTime = 1f / 60f;
			SystemLanguage = SystemLanguage.English;
			ClearWorld();
			PlayerPrefs.Clear();
		}

		// a new launch of the app on the same device: same data folder, PlayerPrefs read back from it
		public static void Restart()
		{
			ClearWorld();
			PlayerPrefs.Load();
		}

		private static void ClearWorld()
		{
			World.Clear();
			Resources.registered.Clear();
			Input.Clear();
			Time.Reset();
			SetScreen(2048, 1536);
			Application.loadedLevelName = "";
			OpenedUrls.Clear();
			Errors.Clear();
			Keyboard = null;
			Vibrations = 0;
			Random.Seed(kSeed);
		}

		public static void SetScreen(int width, int height)
		{
			Screen.width = width;
			Screen.height = height;
		}

		public static void Frame()
		{
			Input.NextFrame();
			World.Frame();
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++) Frame();
		}

		public static void RunFor(float realSeconds)
		{
			float end = Time.realtimeSinceStartup + realSeconds;
			while (Time.realtimeSinceStartup < end) Frame();
		}

		public static bool RunUntil(Func<bool> done, int maxFrames = 20000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				Frame();
			}
			return done();
		}

		public static void Touch(int fingerId, Vector2 screenPosition, TouchPhase phase)
		{
			Input.pendingTouches.Add(new Touch { id = fingerId, screenPosition = screenPosition, touchPhase = phase });
		}

		public static void PressKey(KeyCode key) { Input.pendingKeys.Add(key); }

		// what Resources.Load(path) returns; a GameObject is parked out of the scene, as a prefab
		public static void Register(string resourcePath, Object asset)
		{
			GameObject go = asset as GameObject;
			if (go != null && !go.isAsset) World.Park(go);
			Resources.registered[resourcePath] = asset;
		}

		// a parked GameObject to build a prefab on
		public static GameObject Prefab(string name)
		{
			World.creatingAsset = true;
			try
			{
				return new GameObject(name);
			}
			finally
			{
				World.creatingAsset = false;
			}
		}

		public static void FinishKeyboard() { Keyboard.done = true; }
	}
}
