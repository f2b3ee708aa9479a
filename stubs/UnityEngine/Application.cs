// Stand-in for Unity's Application, Screen, SystemInfo, SystemLanguage, NetworkReachability and Debug.
using System;

namespace UnityEngine
{
	public static class Application
	{
		public static string loadedLevelName { get; internal set; }
		public static string persistentDataPath { get; internal set; }
		public static SystemLanguage systemLanguage { get { return Host.SystemLanguage; } }
		/// <summary>
		/// Always reports a local network here, where Unity reports the device's actual
		/// reachability.
		/// </summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		// the level loads at the end of the frame
		public static void LoadLevel(string name) { World.LoadLevel(name); }

		public static AsyncOperation LoadLevelAsync(string name) { return World.LoadLevel(name); }

		/// <summary>
		/// Only records the URL for the host; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Host.OpenedUrls.Add(url); }
	}

	public static class Screen
	{
		public static int width { get; internal set; }
		public static int height { get; internal set; }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in"; } }
		public static int systemMemorySize { get { return 2048; } }
	}

	public enum SystemLanguage
	{
		Chinese = 6,
		Danish = 8,
		Dutch = 9,
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
		Swedish = 35
	}

	public enum NetworkReachability
	{
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}
}
