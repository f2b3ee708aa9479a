// Stand-in for Unity's legacy Animation, AnimationState, AnimationClip and ParticleEmitter: they hold their state and animate nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		public AnimationClip clip;
		private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		// a state per clip name, made on first use
		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				if (!states.TryGetValue(name, out state)) states[name] = state = new AnimationState();
				return state;
			}
		}

		public bool IsPlaying(string name) { return states.ContainsKey(name) && states[name].playing; }

		public bool Play() { return clip != null && Play(clip.name); }

		// plays one clip, stopping the others, as Unity's default play mode
		public bool Play(string name)
		{
			foreach (AnimationState state in states.Values) state.playing = false;
			AnimationState played = this[name];
			played.playing = true;
			played.enabled = true;
			played.time = 0f;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState state in states.Values) state.playing = false;
		}

		public void Stop(string name)
		{
			if (states.ContainsKey(name)) states[name].playing = false;
		}
	}

	public class TrackedReference
	{
	}

	public sealed class AnimationState : TrackedReference
	{
		internal bool playing;
		public bool enabled;
		public float speed = 1f;
		public float time;
		public float normalizedTime;
		public float weight = 1f;
		public WrapMode wrapMode;
		public AnimationBlendMode blendMode;

		internal AnimationState() { }
	}

	public sealed class AnimationClip : Object
	{
	}

	public enum AnimationBlendMode
	{
		Blend = 0
	}

	public enum WrapMode
	{
		Once = 1,
		Loop = 2
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true;
	}
}
