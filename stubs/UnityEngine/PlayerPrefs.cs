// Stand-in for Unity's PlayerPrefs: a key/value store saved to playerprefs.txt under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Unity keeps prefs in platform storage and also writes them out on quit; this stub writes
	/// only in Save, so Host.Restart loses values set since the last Save.
	/// </summary>
	public static class PlayerPrefs
	{
		private const string kFileName = "playerprefs.txt";
		private static Dictionary<string, object> values = new Dictionary<string, object>();

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }

		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value ?? ""; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object value; return values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue; }
		/// <summary>
		/// Unity also has a GetFloat(key) overload with no default; this stub lacks it.
		/// </summary>
		public static float GetFloat(string key, float defaultValue) { object value; return values.TryGetValue(key, out value) && value is float ? (float)value : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object value; return values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue; }

		// one line per key: type letter, then key and value each as base64 of UTF-8
		public static void Save()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in values)
			{
				string type = pair.Value is int ? "i" : (pair.Value is float ? "f" : "s");
				string value = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : pair.Value.ToString();
				text.Append(type).Append(' ').Append(Encode(pair.Key)).Append(' ').Append(Encode(value)).Append('\n');
			}
			File.WriteAllText(Path.Combine(Application.persistentDataPath, kFileName), text.ToString());
		}

		internal static void Clear() { values = new Dictionary<string, object>(); }

		internal static void Load()
		{
			Clear();
			string path = Path.Combine(Application.persistentDataPath, kFileName);
			if (!File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split(' ');
				if (parts.Length != 3) continue;
				string value = Decode(parts[2]);
				if (parts[0] == "i") values[Decode(parts[1])] = int.Parse(value, CultureInfo.InvariantCulture);
				else if (parts[0] == "f") values[Decode(parts[1])] = float.Parse(value, CultureInfo.InvariantCulture);
				else values[Decode(parts[1])] = value;
			}
		}

		private static string Encode(string text) { return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(text)); }
		private static string Decode(string text) { return Encoding.UTF8.GetString(System.Convert.FromBase64String(text)); }
	}
}
