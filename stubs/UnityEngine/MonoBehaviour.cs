// Stand-in for Unity's MonoBehaviour: game scripts, with coroutines (start and stop), Invoke and print. Messages (Awake, Start, Update ...) are sent by World.
using System;
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
		[NonSerialized] internal bool onEnableSent;

		public Coroutine StartCoroutine(IEnumerator routine) { return World.StartCoroutine(this, routine); }

		public void StopCoroutine(Coroutine routine) { World.StopCoroutine(routine); }

		public void StopAllCoroutines() { World.StopCoroutines(this); }

		public void Invoke(string methodName, float time) { World.Invoke(this, methodName, time); }

		public static void print(object message) { Debug.Log(message); }
	}
}
