// Stand-in for Unity's Bounds, Ray and RaycastHit: an axis-aligned box, a ray and what a ray hit.
using System;

namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

		/// <summary>
		/// min and max are internal here, where Unity exposes them publicly.
		/// </summary>
		internal Vector3 min { get { return center - size * 0.5f; } }
		internal Vector3 max { get { return center + size * 0.5f; } }

		public bool Intersects(Bounds other)
		{
			Vector3 a0 = min, a1 = max, b0 = other.min, b1 = other.max;
			return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
		}

		// distance along the ray to the box, or -1 when missed
		internal float IntersectRay(Ray ray)
		{
			float tMin = 0f, tMax = float.MaxValue;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
			float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
			Vector3 mn = min, mx = max;
			float[] lo = { mn.x, mn.y, mn.z };
			float[] hi = { mx.x, mx.y, mx.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1E-9f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return -1f;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				tMin = Math.Max(tMin, t1);
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax) return -1f;
			}
			return tMin;
		}

		// squared distance from a point to the box
		internal float SqrDistance(Vector3 p)
		{
			Vector3 mn = min, mx = max;
			float dx = Math.Max(0f, Math.Max(mn.x - p.x, p.x - mx.x));
			float dy = Math.Max(0f, Math.Max(mn.y - p.y, p.y - mx.y));
			float dz = Math.Max(0f, Math.Max(mn.z - p.z, p.z - mx.z));
			return dx * dx + dy * dy + dz * dz;
		}

		internal static Bounds Enclosing(Vector3[] points)
		{
			Vector3 mn = points[0], mx = points[0];
			foreach (Vector3 p in points)
			{
				mn = new Vector3(Math.Min(mn.x, p.x), Math.Min(mn.y, p.y), Math.Min(mn.z, p.z));
				mx = new Vector3(Math.Max(mx.x, p.x), Math.Max(mx.y, p.y), Math.Max(mx.z, p.z));
			}
			return new Bounds((mn + mx) * 0.5f, mx - mn);
		}
	}

	public struct Ray
	{
		internal Vector3 origin;
		internal Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		internal Collider hitCollider;
		internal Vector3 hitPoint;
		internal float hitDistance;

		public Collider collider { get { return hitCollider; } }
		public Vector3 point { get { return hitPoint; } }
		public float distance { get { return hitDistance; } }
		/// <summary>
		/// Always the collider's transform here; Unity gives the transform of the hit collider's
		/// attached Rigidbody when there is one.
		/// </summary>
		public Transform transform { get { return hitCollider != null ? hitCollider.transform : null; } }
	}
}
