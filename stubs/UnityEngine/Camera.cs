// Stand-in for Unity's Camera: an orthographic view over the whole screen; maps screen and world points; renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool isOrthoGraphic = true;
		public RenderTexture targetTexture;

		// the first enabled camera tagged "MainCamera"
		public static Camera main
		{
			get
			{
				foreach (Object found in World.FindObjectsOfType(typeof(Camera), false))
				{
					Camera camera = (Camera)found;
					if (camera.enabled && camera.gameObject.tag == "MainCamera") return camera;
				}
				return null;
			}
		}

		/// <summary>
		/// Draws nothing, unlike Unity's Render.
		/// </summary>
		public void Render()
		{
		}

		private float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

		/// <summary>
		/// Treats every camera as orthographic over the full screen, whatever isOrthoGraphic says,
		/// unlike Unity.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unit = UnitsPerPixel;
			Vector3 offset = new Vector3((position.x - Screen.width * 0.5f) * unit, (position.y - Screen.height * 0.5f) * unit, position.z);
			return transform.position + transform.TransformDirection(offset);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 offset = transform.InverseTransformDirection(position - transform.position);
			float unit = UnitsPerPixel;
			return new Vector3(offset.x / unit + Screen.width * 0.5f, offset.y / unit + Screen.height * 0.5f, offset.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.TransformDirection(new Vector3(0f, 0f, 1f)));
		}
	}
}
