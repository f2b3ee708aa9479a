// Stand-in for Unity's rendering types (Renderer, Material, Shader, Texture, Texture2D, RenderTexture, TextMesh, Font, GUI, GUISkin): they hold their state and draw nothing.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool isEnabled = true;
		private Material shared;
		[NonSerialized] private bool ownsMaterial;

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

		public Material sharedMaterial { get { return shared; } set { shared = value; ownsMaterial = false; } }

		// as Unity: the first use gives this renderer its own copy of the shared material
		public Material material
		{
			get
			{
				if (!ownsMaterial)
				{
					shared = shared != null ? (Material)Object.Instantiate(shared) : new Material();
					ownsMaterial = true;
				}
				return shared;
			}
			set { sharedMaterial = value; }
		}

		// a unit square (or the text's extent for a TextMesh) in local space, enclosed in world space
		public Bounds bounds
		{
			get
			{
				Vector3 half = new Vector3(0.5f, 0.5f, 0f);
				TextMesh textMesh = GetComponent<TextMesh>();
				if (textMesh != null)
				{
					string[] lines = (textMesh.text ?? "").Split('\n');
					int longest = 0;
					foreach (string line in lines) longest = Math.Max(longest, line.Length);
					half = new Vector3(longest * TextMesh.kCharacterWidth * 0.5f, lines.Length * TextMesh.kLineHeight * 0.5f, 0f);
				}
				Vector3[] corners = new Vector3[4];
				for (int i = 0; i < 4; i++)
					corners[i] = transform.TransformPoint(new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, 0f));
				return Bounds.Enclosing(corners);
			}
		}
	}

	public class Material : Object
	{
		private Color materialColor = Color.white;
		private Texture texture;
		private Vector2 offset = Vector2.zero;
		private Vector2 scale = new Vector2(1f, 1f);
		private Shader materialShader;

		internal Material() { }

		public Color color { get { return materialColor; } set { materialColor = value; } }
		public Texture mainTexture { get { return texture; } set { texture = value; } }
		public Vector2 mainTextureOffset { get { return offset; } set { offset = value; } }
		public Vector2 mainTextureScale { get { return scale; } set { scale = value; } }
		public Shader shader { get { return materialShader; } set { materialShader = value; } }

		// a shader property, which nothing here draws with
		public void SetFloat(string propertyName, float value)
		{
		}
	}

	public sealed class Shader : Object
	{
		private Shader() { }

		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
		internal Texture2D() { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
		}

		// says whether there was an image to load
		public bool LoadImage(byte[] data)
		{
			return data != null && data.Length > 0;
		}
	}

	public enum TextureFormat
	{
		ARGB32 = 5
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
		}
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	public class TextMesh : Component
	{
		internal const float kCharacterWidth = 0.5f;
		internal const float kLineHeight = 1f;

		private string meshText = "";
		private Font meshFont;
		private bool isRichText = true;

		public string text { get { return meshText; } set { meshText = value; } }
		public Font font { get { return meshFont; } set { meshFont = value; } }
		public bool richText { get { return isRichText; } set { isRichText = value; } }
	}

	public sealed class Font : Object
	{
		internal Font() { }
	}

	public static class GUI
	{
		public static GUISkin skin;
	}

	public sealed class GUISkin : Object
	{
	}
}
