// Stand-in for Unity's Input, Touch, TouchPhase, KeyCode, Compass, TouchScreenKeyboard and Handheld: what the host feeds in.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static List<Touch> pendingTouches = new List<Touch>();
		internal static List<KeyCode> pendingKeys = new List<KeyCode>();
		private static Touch[] frameTouches = new Touch[0];
		private static List<KeyCode> frameKeys = new List<KeyCode>();
		private static readonly Compass deviceCompass = new Compass();

		public static Touch[] touches { get { return (Touch[])frameTouches.Clone(); } }
		public static Compass compass { get { return deviceCompass; } }

		public static bool GetKeyDown(KeyCode key) { return frameKeys.Contains(key); }

		// what the host queued becomes this frame's input
		internal static void NextFrame()
		{
			frameTouches = pendingTouches.ToArray();
			frameKeys = pendingKeys;
			pendingTouches = new List<Touch>();
			pendingKeys = new List<KeyCode>();
		}

		internal static void Clear()
		{
			pendingTouches.Clear();
			pendingKeys.Clear();
			frameTouches = new Touch[0];
			frameKeys = new List<KeyCode>();
		}
	}

	public struct Touch
	{
		internal int id;
		internal Vector2 screenPosition;
		internal TouchPhase touchPhase;

		public int fingerId { get { return id; } }
		public Vector2 position { get { return screenPosition; } }
		public TouchPhase phase { get { return touchPhase; } }
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public enum KeyCode
	{
		Escape = 27
	}

	public sealed class Compass
	{
		public bool enabled;
		// the device lies facing north
		public float magneticHeading { get { return 0f; } }
	}

	public enum TouchScreenKeyboardType
	{
		NamePhonePad = 6
	}

	public sealed class TouchScreenKeyboard
	{
		public string text;
		public bool done { get; internal set; }

		private TouchScreenKeyboard(string text) { this.text = text; }

		/// <summary>
		/// Only stores the text; keyboardType and the other flags are ignored and no keyboard
		/// appears, unlike Unity.
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			Host.Keyboard = new TouchScreenKeyboard(text);
			return Host.Keyboard;
		}
	}

	public static class Handheld
	{
		/// <summary>
		/// Only counts calls for the host; nothing vibrates, unlike Unity.
		/// </summary>
		public static void Vibrate() { Host.Vibrations++; }

		// the movie shows nothing and ends at once
		public static void PlayFullScreenMovie(string path)
		{
		}
	}
}
