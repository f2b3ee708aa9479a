// Stand-in for Unity's UnityEngine.Object: base of engine objects (name, destroyed objects compare equal to null, Instantiate, Destroy, FindObjectOfType).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static int lastId;

		[NonSerialized] internal readonly int id = ++lastId;
		[NonSerialized] internal bool destroyed;
		private string objectName = "";

		public string name
		{
			get
			{
				Component component = this as Component;
				return component != null && (object)component.gameObject != null ? component.gameObject.name : objectName;
			}
			set
			{
				Component component = this as Component;
				if (component != null && (object)component.gameObject != null) component.gameObject.name = value;
				else objectName = value;
			}
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		public override int GetHashCode() { return id; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>
		/// Unity also has an Instantiate overload taking a position and a rotation, which is
		/// missing here.
		/// </summary>
		public static Object Instantiate(Object original) { return World.Instantiate(original); }

		/// <summary>
		/// Unity also has a Destroy overload taking a delay, which this stub lacks.
		/// </summary>
		public static void Destroy(Object obj) { World.Destroy(obj); }

		public static void DontDestroyOnLoad(Object target) { World.DontDestroyOnLoad(target); }

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = World.FindObjectsOfType(type, true);
			return found.Count > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> found = World.FindObjectsOfType(typeof(T), false);
			T[] result = new T[found.Count];
			for (int i = 0; i < result.Length; i++) result[i] = (T)found[i];
			return result;
		}
	}
}
