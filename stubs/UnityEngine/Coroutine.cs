// Stand-in for Unity's Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate and AsyncOperation: what a coroutine can wait on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly List<Coroutine> waiting = new List<Coroutine>();
		internal object waitFor;
		internal float resumeTime;
		internal int steppedFrame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame
	{
	}

	public sealed class WaitForFixedUpdate
	{
	}

	// what Application.LoadLevelAsync returns: done once the level is loaded
	public sealed class AsyncOperation
	{
		internal bool isDone;
	}
}
