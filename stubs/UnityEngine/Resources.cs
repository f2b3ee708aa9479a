// Stand-in for Unity's Resources and TextAsset: registered prefabs, text data from Host.ResourcesFolder, blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string[] kTextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv" };
		internal static Dictionary<string, Object> registered = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		private static Object Load(string path, Type type)
		{
			Object asset;
			if (registered.TryGetValue(path, out asset) && asset != null && type.IsInstanceOfType(asset)) return asset;
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				foreach (string extension in kTextExtensions)
				{
					string file = Path.Combine(Host.ResourcesFolder, path + extension);
					if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
				}
			}
			if (type == typeof(Texture)) type = typeof(Texture2D);
			if (type == typeof(Texture2D) || type == typeof(AudioClip) || type == typeof(Font) || type == typeof(Material))
			{
				// Texture, AudioClip, Font and Material give a new blank object even when no asset
				// exists, unlike Unity, which returns null.
				Object placeholder = (Object)Activator.CreateInstance(type, true);
				placeholder.name = Path.GetFileName(path);
				return placeholder;
			}
			return null;
		}

		/// <summary>
		/// Empty body in this stub; Unity frees the asset.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static void UnloadUnusedAssets()
		{
		}
	}

	public class TextAsset : Object
	{
		private readonly byte[] data;

		internal TextAsset(byte[] data) { this.data = data; }

		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
	}
}
