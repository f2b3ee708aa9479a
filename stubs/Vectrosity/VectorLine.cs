// Stand-in for Vectrosity's VectorLine, LineType and Joins: a line that keeps its points and settings and draws nothing.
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
		public Vector3[] points3;
		private string name;
		private Material material;
		private float lineWidth;
		private LineType lineType;
		private Joins joins;
		public Transform drawTransform;
		public float textureScale;

		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
		{
			this.name = name;
			points3 = points;
			this.material = material;
			lineWidth = width;
			this.lineType = lineType;
			this.joins = joins;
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
			points3 = points;
		}
	}
}
