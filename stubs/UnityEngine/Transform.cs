// Stand-in for Unity's Transform: position, rotation (Unity's Z-X-Y Euler order) and scale in a parent/child tree.
using System;
using System.Collections;
using System.Collections.Generic;
using Num = System.Numerics;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		private Vector3 position0;
		private Num.Quaternion rotation0 = Num.Quaternion.Identity;
		private Vector3 scale0 = Vector3.one;
		private Vector3 eulerHint;
		private bool eulerHintValid = true;

		public Vector3 localPosition { get { return position0; } set { position0 = value; } }

		public Vector3 localScale { get { return scale0; } set { scale0 = value; } }

		public Vector3 position
		{
			get { return parentTransform == null ? position0 : parentTransform.TransformPoint(position0); }
			set { position0 = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Vector3 localEulerAngles
		{
			get
			{
				if (!eulerHintValid) { eulerHint = ToEuler(rotation0); eulerHintValid = true; }
				return eulerHint;
			}
			set
			{
				rotation0 = FromEuler(value);
				eulerHint = new Vector3(Normalize(value.x), Normalize(value.y), Normalize(value.z));
				eulerHintValid = true;
			}
		}

		public Vector3 eulerAngles
		{
			get { return parentTransform == null ? localEulerAngles : ToEuler(WorldRotation); }
			set
			{
				if (parentTransform == null) localEulerAngles = value;
				else WorldRotation = FromEuler(value);
			}
		}

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (ReferenceEquals(value, parentTransform)) return;
				Vector3 worldPosition = position;
				Num.Quaternion worldRotation = WorldRotation;
				Vector3 worldScale = LossyScale;
				bool wasActive = gameObject.activeInHierarchy;
				SetParentRaw(value);
				position = worldPosition;
				WorldRotation = worldRotation;
				Vector3 parentScale = parentTransform == null ? Vector3.one : parentTransform.LossyScale;
				scale0 = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
				if (parentTransform != null && parentTransform.gameObject.isAsset && !gameObject.isAsset) World.Park(gameObject);
				if (wasActive != gameObject.activeInHierarchy) World.RefreshTree(gameObject);
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		public Transform Find(string name) { return FindChild(name); }

		public Transform FindChild(string name)
		{
			Transform found = this;
			foreach (string part in name.Split('/'))
			{
				found = found.Child(part, false);
				if (found == null) return null;
			}
			return found;
		}

		// the first child of that name (an active one, when activeOnly)
		internal Transform Child(string name, bool activeOnly)
		{
			foreach (Transform child in children)
				if (child.gameObject.name == name && (!activeOnly || child.gameObject.activeInHierarchy)) return child;
			return null;
		}

		/// <summary>
		/// Walks a copy of the child list, so children added or reparented inside the loop don't
		/// change it, whereas Unity's enumerator reads the live list by index, so such changes
		/// there shift or skip children.
		/// </summary>
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

		public Vector3 TransformPoint(Vector3 point) { return FromNum(Num.Vector3.Transform(ToNum(point), WorldMatrix)); }

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Num.Matrix4x4 inverse;
			Num.Matrix4x4.Invert(WorldMatrix, out inverse);
			return FromNum(Num.Vector3.Transform(ToNum(point), inverse));
		}

		// self space, as Unity's default
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Vector3 hint = localEulerAngles;
			bool zOnly = xAngle == 0f && yAngle == 0f && hint.x == 0f && hint.y == 0f;
			rotation0 = rotation0 * FromEuler(new Vector3(xAngle, yAngle, zAngle));
			eulerHintValid = zOnly;
			if (zOnly) eulerHint = new Vector3(0f, 0f, Normalize(hint.z + zAngle));
		}

		// self space, as Unity's default: the move turns with the transform but is not scaled
		public void Translate(float x, float y, float z)
		{
			position = position + FromNum(Num.Vector3.Transform(new Num.Vector3(x, y, z), WorldRotation));
		}

		// turns about the world axis of turn by its length in radians
		internal void TurnInWorld(Vector3 turn)
		{
			float angle = turn.magnitude;
			if (angle == 0f) return;
			WorldRotation = Num.Quaternion.CreateFromAxisAngle(ToNum(turn / angle), angle) * WorldRotation;
		}

		internal Num.Quaternion WorldRotation
		{
			get { return parentTransform == null ? rotation0 : parentTransform.WorldRotation * rotation0; }
			set { SetLocalRotation(parentTransform == null ? value : Num.Quaternion.Inverse(parentTransform.WorldRotation) * value); }
		}

		internal Vector3 LossyScale
		{
			get
			{
				if (parentTransform == null) return scale0;
				Vector3 p = parentTransform.LossyScale;
				return new Vector3(p.x * scale0.x, p.y * scale0.y, p.z * scale0.z);
			}
		}

		internal Num.Matrix4x4 WorldMatrix
		{
			get
			{
				Num.Matrix4x4 local = Num.Matrix4x4.CreateScale(ToNum(scale0)) * Num.Matrix4x4.CreateFromQuaternion(rotation0) * Num.Matrix4x4.CreateTranslation(ToNum(position0));
				return parentTransform == null ? local : local * parentTransform.WorldMatrix;
			}
		}

		internal Vector3 TransformDirection(Vector3 direction) { return FromNum(Num.Vector3.Transform(ToNum(direction), WorldRotation)); }

		internal Vector3 InverseTransformDirection(Vector3 direction) { return FromNum(Num.Vector3.Transform(ToNum(direction), Num.Quaternion.Inverse(WorldRotation))); }

		internal void SetParentRaw(Transform newParent)
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
		}

		internal void CopyLocal(Transform other)
		{
			position0 = other.position0;
			rotation0 = other.rotation0;
			scale0 = other.scale0;
			eulerHint = other.eulerHint;
			eulerHintValid = other.eulerHintValid;
		}

		internal void PlaceAtWorldOf(Transform other)
		{
			position0 = other.position;
			SetLocalRotation(other.WorldRotation);
			scale0 = other.scale0;
		}

		private void SetLocalRotation(Num.Quaternion rotation)
		{
			rotation0 = Num.Quaternion.Normalize(rotation);
			eulerHintValid = false;
		}

		private static float Divide(float a, float b) { return b == 0f ? a : a / b; }

		private static float Normalize(float angle)
		{
			angle = Mathf.Repeat(angle, 360f);
			return angle >= 360f ? 0f : angle;
		}

		// Unity's order: Z first, then X, then Y
		private static Num.Quaternion FromEuler(Vector3 euler)
		{
			return Num.Quaternion.CreateFromYawPitchRoll(euler.y * Mathf.Deg2Rad, euler.x * Mathf.Deg2Rad, euler.z * Mathf.Deg2Rad);
		}

		private static Vector3 ToEuler(Num.Quaternion q)
		{
			Num.Matrix4x4 m = Num.Matrix4x4.CreateFromQuaternion(q);
			// m is row-vector form: the column-vector rotation element (r, c) is m[c, r]
			float m12 = m.M32, m02 = m.M31, m22 = m.M33, m10 = m.M12, m11 = m.M22, m20 = m.M13, m00 = m.M11;
			float x = (float)Math.Asin(Math.Clamp(-m12, -1f, 1f));
			float y, z;
			if (Math.Abs(m12) < 0.99999f)
			{
				y = (float)Math.Atan2(m02, m22);
				z = (float)Math.Atan2(m10, m11);
			}
			else
			{
				y = (float)Math.Atan2(-m20, m00);
				z = 0f;
			}
			return new Vector3(Snap(Normalize(x * Mathf.Rad2Deg)), Snap(Normalize(y * Mathf.Rad2Deg)), Snap(Normalize(z * Mathf.Rad2Deg)));
		}

		/// <summary>
		/// Unity returns the angles as computed, but this stub rounds any angle within 0.001 of a
		/// whole degree to that degree (89.9996 reads back as 90) and turns 360 into 0.
		/// </summary>
		private static float Snap(float angle)
		{
			float rounded = (float)Math.Round(angle);
			if (Math.Abs(angle - rounded) < 1E-3f) angle = rounded;
			return angle >= 360f ? 0f : angle;
		}

		private static Num.Vector3 ToNum(Vector3 v) { return new Num.Vector3(v.x, v.y, v.z); }

		private static Vector3 FromNum(Num.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
	}
}
