// Stand-in for Unity's AudioSource, AudioClip and AudioListener: they hold their state and play nothing.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public float pitch = 1f;
		public bool playOnAwake = true;
		public bool bypassEffects;
		public bool bypassListenerEffects;
		public bool bypassReverbZones;
		private bool playing;
		private float endTime;
		private float pausedLeft = -1f;

		// playing until Stop(), or until the clip's length has passed in real time (a looping clip plays on)
		public bool isPlaying { get { return playing && (loop || Time.realtimeSinceStartup < endTime); } }

		public void Play()
		{
			if (clip == null) return;
			playing = true;
			// Pitch never changes play length here, unlike Unity, where it sets the speed.
			endTime = Time.realtimeSinceStartup + (pausedLeft >= 0f ? pausedLeft : clip.length);
			pausedLeft = -1f;
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip == null) return;
			playing = true;
			endTime = System.Math.Max(isPlaying ? endTime : 0f, Time.realtimeSinceStartup + clip.length);
		}

		public void Pause()
		{
			if (!isPlaying) return;
			pausedLeft = endTime - Time.realtimeSinceStartup;
			playing = false;
		}

		public void Stop()
		{
			playing = false;
			pausedLeft = -1f;
		}
	}

	public sealed class AudioClip : Object
	{
		// blank clips last one second
		internal float length = 1f;

		internal AudioClip() { }
	}

	public sealed class AudioListener : Behaviour
	{
	}
}
