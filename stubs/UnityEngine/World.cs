// Stand-in for Unity's player loop (no Unity type of its own): the scene's objects, messages, coroutines, Invoke,
// Instantiate, Destroy, level loads, the plain motion of rigid bodies and trigger/collision contacts. Driven by Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class World
	{
		private class Invocation
		{
			public MonoBehaviour target;
			public string method;
			public float time;
		}

		private class Contact
		{
			public Collider a;
			public Collider b;
			public bool trigger;
		}

		internal static bool creatingAsset;
		private static List<GameObject> objects = new List<GameObject>();
		private static List<Coroutine> coroutines = new List<Coroutine>();
		private static List<Invocation> invocations = new List<Invocation>();
		private static List<Object> destroyQueue = new List<Object>();
		private static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
		private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		private static readonly List<string> levels = new List<string>();
		private static string pendingLevel;
		private static List<AsyncOperation> pendingLoads = new List<AsyncOperation>();

		internal static void Clear()
		{
			// as Unity when the player quits: the scene's objects get OnDisable and OnDestroy
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null) DestroyTree(go);
			foreach (GameObject go in objects) MarkDestroyed(go);
			objects = new List<GameObject>();
			coroutines = new List<Coroutine>();
			invocations = new List<Invocation>();
			destroyQueue = new List<Object>();
			contacts = new Dictionary<long, Contact>();
			pendingLevel = null;
			pendingLoads = new List<AsyncOperation>();
		}

		private static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component component in go.components) component.destroyed = true;
			foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
		}

		// ---- objects ----

		internal static void Register(GameObject go)
		{
			if (!go.isAsset) objects.Add(go);
		}

		internal static List<GameObject> SceneObjects()
		{
			List<GameObject> live = new List<GameObject>();
			foreach (GameObject go in objects)
				if (!go.destroyed) live.Add(go);
			return live;
		}

		// takes an object tree out of the scene, as a prefab in the asset database
		internal static void Park(GameObject go)
		{
			go.isAsset = true;
			objects.Remove(go);
			foreach (Transform child in go.transform.children) Park(child.gameObject);
		}

		internal static Component NewComponent(GameObject go, Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.owner = go;
			go.components.Add(component);
			return component;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.GetComponent(require.required) == null) AddComponent(go, require.required);
			Component component = NewComponent(go, type);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null) RefreshBehaviour(behaviour);
			return component;
		}

		internal static Type FindType(string name)
		{
			Type type = typeof(Object).Assembly.GetType("UnityEngine." + name);
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				if (type == null) type = assembly.GetType(name);
			if (type == null) throw new ArgumentException("No component type " + name);
			return type;
		}

		internal static List<Object> FindObjectsOfType(Type type, bool firstOnly)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in objects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component component in go.components)
					if (type.IsInstanceOfType(component)) found.Add(component);
				if (firstOnly && found.Count > 0) break;
			}
			return found;
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go == null) return;
			while (go.transform.parentTransform != null) go = go.transform.parentTransform.gameObject;
			go.keepOnLoad = true;
		}

		// ---- enabling and messages ----

		internal static void RefreshTree(GameObject go)
		{
			foreach (Component component in go.components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null) RefreshBehaviour(behaviour);
			}
			foreach (Transform child in go.transform.children.ToArray()) RefreshTree(child.gameObject);
		}

		// Awake when the object is first active; OnEnable/OnDisable when enabled-and-active changes; coroutines stop with the object
		internal static void RefreshBehaviour(MonoBehaviour behaviour)
		{
			GameObject go = behaviour.gameObject;
			if (behaviour.destroyed || go.destroyed || go.isAsset) return;
			if (!behaviour.awoken && go.activeInHierarchy)
			{
				behaviour.awoken = true;
				Send(behaviour, "Awake", null);
			}
			bool on = behaviour.awoken && behaviour.isEnabled && go.activeInHierarchy && !behaviour.destroyed;
			if (on && !behaviour.onEnableSent)
			{
				behaviour.onEnableSent = true;
				Send(behaviour, "OnEnable", null);
			}
			else if (!on && behaviour.onEnableSent)
			{
				behaviour.onEnableSent = false;
				Send(behaviour, "OnDisable", null);
			}
			if (!go.activeInHierarchy) StopCoroutines(behaviour);
		}

		private static MethodInfo FindMethod(Type type, string name)
		{
			(Type, string) key = (type, name);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (method.Name == name && method.GetParameters().Length <= 1) { found = method; break; }
			methods[key] = found;
			return found;
		}

		// calls a Unity message if the script has it; an IEnumerator result runs as a coroutine
		internal static void Send(MonoBehaviour behaviour, string name, object argument)
		{
			MethodInfo method = FindMethod(behaviour.GetType(), name);
			if (method == null) return;
			object result;
			try
			{
				result = method.Invoke(behaviour, method.GetParameters().Length == 1 ? new object[] { argument } : null);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException);
				return;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null) StartCoroutine(behaviour, routine);
		}

		internal static void LogException(Exception e)
		{
			Host.Errors.Add(e);
			Console.Error.WriteLine(e);
		}

		private static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> found = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component component in go.components)
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if (behaviour != null) found.Add(behaviour);
				}
			}
			return found;
		}

		private static void SendToStarted(string name)
		{
			foreach (MonoBehaviour behaviour in Behaviours())
				if (behaviour.started && behaviour.onEnableSent && !behaviour.destroyed) Send(behaviour, name, null);
		}

		private static void SendToObject(GameObject go, string name, object argument)
		{
			foreach (Component component in go.components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && behaviour.awoken && !behaviour.destroyed) Send(behaviour, name, argument);
			}
		}

		// ---- the frame ----

		internal static void Frame()
		{
			Time.Advance();
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				if (behaviour.started || !behaviour.onEnableSent || behaviour.destroyed) continue;
				behaviour.started = true;
				Send(behaviour, "Start", null);
			}
			MoveBodies();
			UpdateContacts();
			// FixedUpdate, the physics step and WaitForFixedUpdate coroutines run exactly once
			// each frame, where Unity runs them zero or more times a frame on its own fixed
			// timestep.
			SendToStarted("FixedUpdate");
			ResumeCoroutines(typeof(WaitForFixedUpdate));
			SendToStarted("Update");
			RunInvocations();
			ResumeCoroutines(null);
			SendToStarted("LateUpdate");
			SendToStarted("OnGUI");
			ResumeCoroutines(typeof(WaitForEndOfFrame));
			// Objects destroyed during the frame go only after the end-of-frame coroutines have
			// run, while Unity removes them before rendering, which comes before WaitForEndOfFrame
			// resumes.
			ProcessDestroys();
			if (pendingLevel != null) LoadPendingLevel();
		}

		private static void RunInvocations()
		{
			foreach (Invocation invocation in invocations.ToArray())
			{
				if (invocation.target.destroyed) { invocations.Remove(invocation); continue; }
				if (Time.time < invocation.time) continue;
				invocations.Remove(invocation);
				Send(invocation.target, invocation.method, null);
			}
		}

		internal static void Invoke(MonoBehaviour target, string method, float delay)
		{
			invocations.Add(new Invocation { target = target, method = method, time = Time.time + delay });
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (owner.destroyed || owner.gameObject.isAsset || !owner.gameObject.activeInHierarchy)
			{
				Debug.Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(owner, routine);
			coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		private static void Step(Coroutine coroutine)
		{
			coroutine.steppedFrame = Time.frameCount;
			coroutine.waitFor = null;
			bool more;
			try
			{
				more = coroutine.routine.MoveNext();
			}
			catch (Exception e)
			{
				LogException(e);
				more = false;
			}
			if (coroutine.done) return;
			if (!more)
			{
				Finish(coroutine);
				return;
			}
			object yielded = coroutine.routine.Current;
			IEnumerator nested = yielded as IEnumerator;
			if (nested != null) yielded = StartCoroutine(coroutine.owner, nested);
			WaitForSeconds seconds = yielded as WaitForSeconds;
			if (seconds != null) coroutine.resumeTime = Time.time + seconds.seconds;
			Coroutine child = yielded as Coroutine;
			if (child != null)
			{
				if (child.done) yielded = null;
				else child.waiting.Add(coroutine);
			}
			coroutine.waitFor = yielded;
		}

		private static void Finish(Coroutine coroutine)
		{
			coroutine.done = true;
			coroutines.Remove(coroutine);
			foreach (Coroutine waiting in coroutine.waiting)
				if (!waiting.done && waiting.waitFor == coroutine) Step(waiting);
		}

		private static void ResumeCoroutines(Type phase)
		{
			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (coroutine.done) continue;
				object wait = coroutine.waitFor;
				bool ready;
				// A WWW wait blocks the whole loop until its download ends and then resumes the
				// coroutine on the next frame, while Unity keeps running frames while the request
				// is pending.
				if (phase == typeof(WaitForEndOfFrame)) ready = wait is WaitForEndOfFrame;
				else if (coroutine.steppedFrame == Time.frameCount) ready = false;
				else if (phase == typeof(WaitForFixedUpdate)) ready = wait is WaitForFixedUpdate;
				else if (wait is WaitForFixedUpdate || wait is WaitForEndOfFrame || wait is Coroutine) ready = false;
				else if (wait is WaitForSeconds) ready = Time.time >= coroutine.resumeTime;
				else if (wait is WWW) { ((WWW)wait).WaitDone(); ready = true; }
				else if (wait is AsyncOperation) ready = ((AsyncOperation)wait).isDone;
				else ready = true;
				if (ready) Step(coroutine);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine coroutine in coroutines.ToArray())
				if (ReferenceEquals(coroutine.owner, owner)) StopCoroutine(coroutine);
		}

		internal static void StopCoroutine(Coroutine coroutine)
		{
			coroutine.done = true;
			coroutines.Remove(coroutine);
		}

		// ---- Destroy and level loads ----

		internal static void Destroy(Object obj)
		{
			if ((object)obj != null && !obj.destroyed && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
		}

		private static void ProcessDestroys()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] queue = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object obj in queue) DestroyNow(obj);
			}
		}

		private static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				DestroyTree(go);
				go.transform.SetParentRaw(null);
			}
			else if (component != null)
			{
				// Unity refuses to destroy a Transform and logs an error, but this stub returns
				// without a message.
				if (component is Transform) return;
				DestroyComponent(component);
				component.gameObject.components.Remove(component);
			}
			else obj.destroyed = true;
		}

		private static void DestroyTree(GameObject go)
		{
			foreach (Component component in go.components.ToArray())
				if (!(component is Transform)) DestroyComponent(component);
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			go.transform.destroyed = true;
			go.destroyed = true;
			objects.Remove(go);
		}

		private static void DestroyComponent(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null && !behaviour.destroyed)
			{
				if (behaviour.onEnableSent)
				{
					behaviour.onEnableSent = false;
					Send(behaviour, "OnDisable", null);
				}
				if (behaviour.awoken) Send(behaviour, "OnDestroy", null);
				StopCoroutines(behaviour);
				invocations.RemoveAll(i => ReferenceEquals(i.target, behaviour));
			}
			component.destroyed = true;
		}

		/// <summary>
		/// Every load, async or not, takes effect at the end of the current frame, and all pending
		/// operations finish together; only the last level asked for in that frame is loaded.
		/// Unity's asynchronous loads can span several frames.
		/// </summary>
		internal static AsyncOperation LoadLevel(string name)
		{
			pendingLevel = name;
			AsyncOperation operation = new AsyncOperation();
			pendingLoads.Add(operation);
			return operation;
		}

		private static void LoadPendingLevel()
		{
			string level = pendingLevel;
			pendingLevel = null;
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || go.transform.parentTransform != null || go.keepOnLoad) continue;
				DestroyTree(go);
			}
			// OnLevelWasLoaded gets the level's place in the order this stub first loaded levels
			// (0 for the first), where Unity passes the level's build index.
			if (!levels.Contains(level)) levels.Add(level);
			Application.loadedLevelName = level;
			Time.LevelLoaded();
			foreach (AsyncOperation operation in pendingLoads) operation.isDone = true;
			pendingLoads.Clear();
			foreach (MonoBehaviour behaviour in Behaviours())
				if (behaviour.awoken && !behaviour.destroyed) Send(behaviour, "OnLevelWasLoaded", levels.IndexOf(level));
		}

		// ---- Instantiate ----

		internal static Object Instantiate(Object original)
		{
			GameObject source = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (source == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<Object, Object>(), typeof(Object));
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, typeof(Component));
			clone.transform.PlaceAtWorldOf(source.transform);
			clone.name = source.name + "(Clone)";
			RefreshTree(clone);
			return map[original];
		}

		private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(source.name);
			clone.tag = source.tag;
			clone.layer = source.layer;
			clone.activeSelf = source.activeSelf;
			clone.transform.CopyLocal(source.transform);
			clone.transform.SetParentRaw(parent);
			map[source] = clone;
			map[source.transform] = clone.transform;
			foreach (Component component in source.components)
				if (!(component is Transform)) map[component] = NewComponent(clone, component.GetType());
			foreach (Transform child in source.transform.children) CloneTree(child.gameObject, clone.transform, map);
			return clone;
		}

		// copies what Unity serializes: a script's public fields (the stand-in's own state in full), with
		// references into the copied tree re-pointed to their copies; other fields keep their initial values
		private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map, Type stopAt)
		{
			for (Type type = from.GetType(); type != stopAt; type = type.BaseType)
			{
				if (type == typeof(MonoBehaviour)) continue;
				bool engineType = type.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Private script fields are never copied here, though Unity also copies
					// private fields that it serializes, such as those marked SerializeField.
					if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || (!engineType && !field.IsPublic)) continue;
					bool copied;
					object value = CloneValue(field.GetValue(from), map, out copied);
					if (copied) field.SetValue(to, value);
				}
			}
		}

		private static object CloneValue(object value, Dictionary<Object, Object> map, out bool copied)
		{
			copied = true;
			if (value == null) return null;
			Object obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			if (type.IsValueType || value is string) return value;
			if (value is Delegate) { copied = false; return null; }
			Array array = value as Array;
			if (array != null)
			{
				if (array.Rank != 1) { copied = false; return null; }
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, out copied), i);
				copied = true;
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(CloneValue(item, map, out copied));
				copied = true;
				return list;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false))
			{
				object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				// Every field of a Serializable class is copied, private and NonSerialized ones
				// included, where Unity copies only the fields it serializes.
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					bool fieldCopied;
					object fieldValue = CloneValue(field.GetValue(value), map, out fieldCopied);
					if (fieldCopied) field.SetValue(copy, fieldValue);
				}
				return copy;
			}
			copied = false;
			return null;
		}

		// ---- the physics step: plain motion, then trigger and collision messages ----

		// each non-kinematic body moves by its velocity and turns by its angular velocity (radians a second); no collision response, drag or gravity
		private static void MoveBodies()
		{
			foreach (GameObject go in objects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				Rigidbody body = go.GetComponent<Rigidbody>();
				if (body == null || body.isKinematic) continue;
				go.transform.position = go.transform.position + body.velocity * Time.deltaTime;
				go.transform.TurnInWorld(body.angularVelocity * Time.deltaTime);
			}
		}

		private static void UpdateContacts()
		{
			// Contacts come from every layer, with no layer collision matrix as in Unity, and two
			// colliders touch when their axis-aligned bounds overlap rather than their shapes.
			List<Collider> colliders = ActiveColliders(~0);
			Bounds[] bounds = new Bounds[colliders.Count];
			bool[] moving = new bool[colliders.Count];
			for (int i = 0; i < colliders.Count; i++)
			{
				bounds[i] = colliders[i].bounds;
				moving[i] = colliders[i].attachedRigidbody != null;
			}
			Dictionary<long, Contact> current = new Dictionary<long, Contact>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					if (ReferenceEquals(a.gameObject, b.gameObject)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!moving[i] && !moving[j]) continue;
					if (!bounds[i].Intersects(bounds[j])) continue;
					if (a.id > b.id) { Collider s = a; a = b; b = s; }
					current[((long)a.id << 32) | (uint)b.id] = new Contact { a = a, b = b, trigger = trigger };
				}
			}
			Dictionary<long, Contact> previous = contacts;
			contacts = current;
			// Only Enter and Exit messages are sent, while Unity also sends OnTriggerStay and
			// OnCollisionStay for each physics step a contact lasts.
			foreach (KeyValuePair<long, Contact> pair in current)
			{
				Contact known;
				if (previous.TryGetValue(pair.Key, out known)) { pair.Value.trigger = known.trigger; continue; }
				SendContact(pair.Value, true);
			}
			foreach (KeyValuePair<long, Contact> pair in previous)
			{
				if (current.ContainsKey(pair.Key)) continue;
				Contact gone = pair.Value;
				if (StillThere(gone.a) && StillThere(gone.b)) SendContact(gone, false);
			}
		}

		private static bool StillThere(Collider collider)
		{
			return !collider.destroyed && collider.enabled && collider.gameObject.activeInHierarchy;
		}

		private static void SendContact(Contact contact, bool enter)
		{
			if (contact.trigger)
			{
				string message = enter ? "OnTriggerEnter" : "OnTriggerExit";
				SendToObject(contact.a.gameObject, message, contact.b);
				SendToObject(contact.b.gameObject, message, contact.a);
			}
			else
			{
				string message = enter ? "OnCollisionEnter" : "OnCollisionExit";
				SendToObject(contact.a.gameObject, message, new Collision(contact.b, Velocity(contact.b) - Velocity(contact.a)));
				SendToObject(contact.b.gameObject, message, new Collision(contact.a, Velocity(contact.a) - Velocity(contact.b)));
			}
		}

		private static Vector3 Velocity(Collider collider)
		{
			Rigidbody body = collider.attachedRigidbody;
			return body != null ? body.velocity : Vector3.zero;
		}

		internal static List<Collider> ActiveColliders(int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (GameObject go in objects)
			{
				if (go.destroyed || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Component component in go.components)
				{
					Collider collider = component as Collider;
					if (collider != null && collider.enabled) found.Add(collider);
				}
			}
			return found;
		}
	}
}
