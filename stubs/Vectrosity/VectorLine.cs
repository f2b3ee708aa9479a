// Stand-in for Vectrosity's VectorLine, LineType and Joins: a line that keeps the settings its callers set and draws nothing.
using UnityEngine;

namespace Vectrosity
{
	public enum LineType
	{
		Continuous
	}

	public enum Joins
	{
		Fill,
		Weld
	}

	public class VectorLine
	{
		public Transform drawTransform;
		public float textureScale;

		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
		{
		}

		public static void Destroy(ref VectorLine line)
		{
			line = null;
		}

		public void Draw3D()
		{
		}

		public void Draw3DAuto()
		{
		}

		public void Resize(Vector3[] points)
		{
		}
	}
}
