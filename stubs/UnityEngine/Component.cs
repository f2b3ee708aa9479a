// Stand-in for Unity's Component and Behaviour: parts of a GameObject, with Unity 4's shortcut look-ups (.renderer, .collider ...).
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }

		public Renderer renderer { get { return owner.GetComponent<Renderer>(); } }
		public Collider collider { get { return owner.GetComponent<Collider>(); } }
		public AudioSource audio { get { return owner.GetComponent<AudioSource>(); } }
		public Camera camera { get { return owner.GetComponent<Camera>(); } }
		public Rigidbody rigidbody { get { return owner.GetComponent<Rigidbody>(); } }
		public Animation animation { get { return owner.GetComponent<Animation>(); } }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				MonoBehaviour behaviour = this as MonoBehaviour;
				if (behaviour != null) World.RefreshBehaviour(behaviour);
			}
		}
	}
}
