// Stand-in for Unity's GameObject: name, tag, layer, active state and components; GameObject.Find by name or path through active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		public bool activeSelf { get; internal set; } = true;
		internal bool isAsset;
		internal bool keepOnLoad;
		private readonly Transform ownTransform;

		/// <summary>
		/// Takes any string, where Unity's tag setter throws for a tag that is not defined.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// Takes any int, where Unity's layer must lie in 0 to 31.
		/// </summary>
		public int layer;

		public GameObject(string name)
		{
			this.name = name;
			isAsset = World.creatingAsset;
			World.Register(this);
			ownTransform = (Transform)World.NewComponent(this, typeof(Transform));
		}

		public Transform transform { get { return ownTransform; } }
		public GameObject gameObject { get { return this; } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public bool activeInHierarchy
		{
			get { return activeSelf && (ownTransform.parentTransform == null || ownTransform.parentTransform.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (activeSelf == value) return;
			activeSelf = value;
			World.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component { return (T)World.AddComponent(this, typeof(T)); }

		public Component AddComponent(string className) { return World.AddComponent(this, World.FindType(className)); }

		public T GetComponent<T>()
		{
			foreach (Component component in components)
				if (component is T) return (T)(object)component;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in components)
				if (type.IsInstanceOfType(component)) return component;
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : default(T);
		}

		public Component GetComponentInChildren(Type type)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, found);
			return found.Count > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), found);
			T[] result = new T[found.Count];
			for (int i = 0; i < result.Length; i++) result[i] = (T)(object)found[i];
			return result;
		}

		// active objects only, as Unity's GetComponent(s)InChildren without includeInactive
		private void CollectInChildren(Type type, List<Component> found)
		{
			if (!activeInHierarchy) return;
			foreach (Component component in components)
				if (type.IsInstanceOfType(component)) found.Add(component);
			foreach (Transform child in ownTransform.children)
				child.gameObject.CollectInChildren(type, found);
		}

		public static GameObject Find(string name)
		{
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject candidate in World.SceneObjects())
			{
				if (candidate.name != parts[0] || !candidate.activeInHierarchy) continue;
				if (fromRoot && candidate.transform.parentTransform != null) continue;
				Transform found = candidate.transform;
				for (int i = 1; i < parts.Length && found != null; i++)
					found = found.Child(parts[i], true);
				if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
			}
			return null;
		}
	}
}
