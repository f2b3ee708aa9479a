// Stand-in for Unity's Collider, BoxCollider, SphereCollider, CapsuleCollider, Rigidbody, Collision and Physics: queries against collider bounds; World moves non-kinematic bodies by their velocities, with no collision response, drag or gravity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		private bool isEnabled = true;
		public bool isTrigger;

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

		public Bounds bounds { get { return WorldBounds(); } }

		internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

		// the Rigidbody on this object or above it
		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentTransform)
				{
					Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			if (destroyed || !isEnabled || !gameObject.activeInHierarchy) return false;
			// Tests the axis-aligned bounds, not the shape, and a ray starting inside them hits at
			// distance 0, where Unity tests the actual shape and misses colliders the ray starts
			// inside.
			float along = bounds.IntersectRay(ray);
			if (along < 0f || along > distance) return false;
			hitInfo.hitCollider = this;
			hitInfo.hitDistance = along;
			hitInfo.hitPoint = ray.origin + ray.direction * along;
			return true;
		}

		internal Bounds BoxBounds(Vector3 center, Vector3 size)
		{
			Vector3[] corners = new Vector3[8];
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
				corners[i] = transform.TransformPoint(center + new Vector3(corner.x * size.x, corner.y * size.y, corner.z * size.z));
			}
			return Bounds.Enclosing(corners);
		}

		internal float LargestScale()
		{
			Vector3 scale = transform.LossyScale;
			return Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Bounds WorldBounds() { return BoxBounds(center, size); }
	}

	public class SphereCollider : Collider
	{
		/// <summary>
		/// No center here, unlike Unity's SphereCollider; the bounds sit on the transform's
		/// position.
		/// </summary>
		public float radius = 0.5f;

		internal override Bounds WorldBounds()
		{
			float r = radius * LargestScale();
			return new Bounds(transform.position, new Vector3(2f * r, 2f * r, 2f * r));
		}
	}

	// upright along Y, as Unity's default
	public class CapsuleCollider : Collider
	{
		/// <summary>
		/// Height is fixed at 2 with no center, where Unity's capsule has settable height, center
		/// and direction.
		/// </summary>
		private const float kHeight = 2f;

		public float radius = 0.5f;

		internal override Bounds WorldBounds() { return BoxBounds(Vector3.zero, new Vector3(2f * radius, Math.Max(kHeight, 2f * radius), 2f * radius)); }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;

		// a force over one frame's time on a unit mass
		public void AddForce(Vector3 force) { velocity = velocity + force * Time.deltaTime; }
	}

	public class Collision
	{
		private readonly Collider other;
		private readonly Vector3 velocity;

		internal Collision(Collider other, Vector3 relativeVelocity)
		{
			this.other = other;
			velocity = relativeVelocity;
		}

		public Collider collider { get { return other; } }
		public GameObject gameObject { get { return other.gameObject; } }
		public Transform transform { get { return other.transform; } }
		public Vector3 relativeVelocity { get { return velocity; } }
	}

	public static class Physics
	{
		private const int kAllLayers = ~0;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Cast(ray, float.MaxValue, kAllLayers, out hitInfo); }

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			RaycastHit hitInfo;
			return Cast(new Ray(origin, direction), distance, layerMask, out hitInfo);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Cast(new Ray(origin, direction), distance, layerMask, out hitInfo);
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask) { return Overlapping(position, radius, layerMask).Count > 0; }

		public static Collider[] OverlapSphere(Vector3 position, float radius) { return Overlapping(position, radius, kAllLayers).ToArray(); }

		// the nearest hit
		private static bool Cast(Ray ray, float distance, int layerMask, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			bool hit = false;
			foreach (Collider collider in World.ActiveColliders(layerMask))
			{
				RaycastHit candidate;
				if (collider.Raycast(ray, out candidate, distance) && (!hit || candidate.distance < hitInfo.distance))
				{
					hitInfo = candidate;
					hit = true;
				}
			}
			return hit;
		}

		private static List<Collider> Overlapping(Vector3 position, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider collider in World.ActiveColliders(layerMask))
				if (collider.bounds.SqrDistance(position) <= radius * radius) found.Add(collider);
			return found;
		}
	}
}
