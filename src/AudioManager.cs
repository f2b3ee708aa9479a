/*
 * Keeps a table from child object names to lists of AudioSources and plays, loops, fades, pauses
 * and resumes them by name, with the manager's own AudioSource used for background music.
 * Initialize fills the table once from the child AudioSources; LoadResource adds more children
 * built from Resources clips, and UnloadResource removes an entry and destroys its child. Most
 * name-based calls pick one source from the list at random, so a name with several sources acts as
 * a pool of variants. Pause records the playing sources for Resume to replay, and its isPaused
 * flag also holds PlayAndWait coroutines in their wait loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour {
	
	/// <summary>
	/// Table key under which LoadPositiveResources pools every localized positive voice clip.
	/// </summary>
	const string kPositiveName = "Positive";
	
	bool isPaused = false;
	bool isInitialized = false;
	/// <summary>
	/// Sources stopped by Pause, including the background source when it was playing; Resume calls
	/// Play on each and then clears the list.
	/// </summary>
	List<AudioSource> pausedAutioSourceList = new List<AudioSource>();
	/// <summary>
	/// Maps a child object name to a List&lt;AudioSource&gt;; values are stored as object and cast
	/// back at each lookup.
	/// </summary>
	KeyValueStore audioTable = new KeyValueStore();
	
	bool hasPositive = false;
	/// <summary>
	/// Counts calls to PlayPositive(int, float) and is never reset, so that method's interval test
	/// runs over the total number of calls.
	/// </summary>
	int positiveIndex = 0;
	
	/// <summary>
	/// Searches the scene for an AudioManager on every access, so callers that use it often should
	/// keep the result.
	/// </summary>
	public static AudioManager Manager {
		get {
			return (AudioManager)GameObject.FindObjectOfType(typeof(AudioManager));
		}
	}
	
	/// <summary>
	/// Runs its body only once; LoadResource also calls it, so children created by loading before
	/// Awake are not added to the table a second time when Awake runs.
	/// </summary>
	public void Initialize() {
		if (isInitialized)
			return;
		
		// With background music off in settings, the own source is disabled, which makes
		// PlayBackground and StopBackground do nothing.
		if (!SettingsManager.PlayBackgroundMusic && base.audio != null)
			base.audio.enabled = false;
		
		// GetComponentsInChildren includes this object itself, so the manager's own AudioSource is
		// also stored, under this object's name.
		AudioSource[] audios = base.transform.GetComponentsInChildren<AudioSource>();
		foreach (AudioSource audio in audios) {
			string name = audio.gameObject.name;
			List<AudioSource> audioSources = null;
			// Children sharing a name go into one list; for example, three children named Click
			// give a three-entry list from which later calls choose at random.
			if (audioTable.ContainsKey(name)) {
				audioSources = (List<AudioSource>)audioTable[name];
			}
			else {
				audioSources = new List<AudioSource>();
				audioTable.Add(name, audioSources);
			}
			
			audioSources.Add(audio);
		}
		
		isInitialized = true;
	}
	
	void Awake() {
		this.Initialize();
	}
	
	public void PlayBackground() {
		if (base.audio != null && base.audio.enabled)
			base.audio.Play();
	}
	
	public void StopBackground() {
		if (base.audio != null && base.audio.enabled)
			base.audio.Stop();
	}
	
	/// <summary>
	/// Checks one randomly chosen source from the list, so for a name with several sources the
	/// answer can differ between calls; an unknown name gives false.
	/// </summary>
	public bool IsPlaying(string name) {
		if (!audioTable.ContainsKey(name))
			return false;
		List<AudioSource> audioSources = (List<AudioSource>)audioTable[name];
		AudioSource source = audioSources[UnityEngine.Random.Range(0, audioSources.Count)];
		return source.isPlaying;
	}
		
	/// <summary>
	/// PlayOneShot lets repeated calls overlap on the same source instead of restarting it.
	/// </summary>
	public void Play(string name) {
		if (!audioTable.ContainsKey(name))
			return;
		List<AudioSource> audioSources = (List<AudioSource>)audioTable[name];
		AudioSource source = audioSources[UnityEngine.Random.Range(0, audioSources.Count)];
		if (source != null) {
			AudioClip clip = source.clip;
			source.PlayOneShot(clip);
		}
	}
	
	/// <summary>
	/// Sets the pitch, plays the clip and yields each frame while it plays or while the manager is
	/// paused, then restores pitch 1.0; an unknown name ends at once.
	/// </summary>
	public IEnumerator PlayAndWait(string name, float pitch) {
		if (!audioTable.ContainsKey(name))
			yield break;
		List<AudioSource> audioList = (List<AudioSource>)audioTable[name];
		AudioSource audioSource = audioList[UnityEngine.Random.Range(0, audioList.Count)];
		if (audioSource != null) {
			audioSource.pitch = pitch;
			audioSource.Play();
			// Testing isPaused keeps the wait going while Pause has stopped the source, because a
			// paused source reports isPlaying as false.
			while (audioSource.isPlaying || isPaused)
				yield return null;
			audioSource.pitch = 1.0f;
		}
	}
	
	public IEnumerator PlayAndWait(string name) {
		// Runs the pitched version as a nested coroutine, so the caller's yield finishes only when
		// that coroutine does.
		yield return StartCoroutine(this.PlayAndWait(name, 1.0f));
	}
	
	/// <summary>
	/// Returns at once when already paused, so only the sources playing at the first call are
	/// recorded.
	/// </summary>
	public void Pause(bool includeBackground) {
		if (isPaused)
			return;
		isPaused = true;
		if (includeBackground && base.audio != null && base.audio.isPlaying) {
			this.pausedAutioSourceList.Add(base.audio);
			base.audio.Pause();
		}
		
		foreach (string key in this.audioTable.Keys) {
			List<AudioSource> audioList = (List<AudioSource>)audioTable[key];
			foreach (AudioSource audio in audioList) {
				if (audio.isPlaying) {
					// When includeBackground is false, a source whose object is named AudioManager
					// is left playing.
					if (includeBackground || audio.name != "AudioManager") {
						this.pausedAutioSourceList.Add(audio);
						audio.Pause();
					}
				}
			}
		}
	}
	
	public void Pause() {
		this.Pause(true);
	}
	
	public void Resume() {
		if (!isPaused)
			return;
		isPaused = false;
		// Calls Play on each recorded source, then empties the list for the next Pause.
		foreach (AudioSource audio in this.pausedAutioSourceList) {
			audio.Play();
		}
		this.pausedAutioSourceList.Clear();
	}
	
	/// <summary>
	/// Returns a random source from the named list, or null when the name is unknown.
	/// </summary>
	public AudioSource AudioSource(string name) {
		if (!audioTable.ContainsKey(name))
			return null;
		List<AudioSource> audioSources = (List<AudioSource>)audioTable[name];
		return audioSources[UnityEngine.Random.Range(0, audioSources.Count)];
	}
	
	/// <summary>
	/// Lowers one random source from its current volume to zero over duration seconds, then stops
	/// it and restores that volume for the next play; with duration 2 at 60 frames a second, time
	/// grows by about 0.0083 a frame and reaches 1 after about 120 frames.
	/// </summary>
	public IEnumerator FadeOutLoop(string name, float duration) {
		if (!audioTable.ContainsKey(name))
			yield break;
		List<AudioSource> audioList = (List<AudioSource>)audioTable[name];
		AudioSource audioSource = audioList[UnityEngine.Random.Range(0, audioList.Count)];
		if (audioSource != null) {
			float startVolume = audioSource.volume;
			float time = 0.0f;
			while (time < 1.0f) {
				// Clamp01 caps time at exactly 1, so the last frame sets the volume to the end
				// value and the loop ends.
				time = Mathf.Clamp01(time + Time.deltaTime / duration);
				audioSource.volume = Mathf.Lerp(startVolume, 0.0f, time);
				yield return null;
			}
			audioSource.Stop();
			audioSource.volume = startVolume;
		}
	}
	
	/// <summary>
	/// Starts one random source at volume 0 and raises it, with the same per-frame step as
	/// FadeOutLoop, to the volume it had before the call.
	/// </summary>
	public IEnumerator FadeInLoop(string name, float duration) {
		if (!audioTable.ContainsKey(name))
			yield break;
		List<AudioSource> audioList = (List<AudioSource>)audioTable[name];
		AudioSource audioSource = audioList[UnityEngine.Random.Range(0, audioList.Count)];
		if (audioSource != null) {
			float endVolume = audioSource.volume;
			audioSource.volume = 0.0f;
			audioSource.Play();
			float time = 0.0f;
			while (time < 1.0f) {
				time = Mathf.Clamp01(time + Time.deltaTime / duration);
				audioSource.volume = Mathf.Lerp(0.0f, endVolume, time);
				yield return null;
			}
		}
	}
		
	/// <summary>
	/// Uses Play rather than PlayOneShot, so StopLoop can stop the clip later; the pitch stays as
	/// set.
	/// </summary>
	public void PlayLoop(string name, float pitch) {
		if (!audioTable.ContainsKey(name))
			return;
		List<AudioSource> audioList = (List<AudioSource>)audioTable[name];
		AudioSource audioSource = audioList[UnityEngine.Random.Range(0, audioList.Count)];
		if (audioSource != null) {
			audioSource.pitch = pitch;
			audioSource.Play();
		}
	}
	
	public void PlayLoop(string name) {
		this.PlayLoop(name, 1.0f);
	}
	
	/// <summary>
	/// Stops one randomly chosen source from the named list; an unknown name is ignored.
	/// </summary>
	public void StopLoop(string name) {
		if (!audioTable.ContainsKey(name))
			return;
		List<AudioSource> audioList = (List<AudioSource>)audioTable[name];
		AudioSource audioSource = audioList[UnityEngine.Random.Range(0, audioList.Count)];
		if (audioSource != null) {
			audioSource.Stop();
		}
	}
	
	/// <summary>
	/// Returns the first source in the list rather than a random one, or null for an unknown name.
	/// </summary>
	public AudioSource SourceByName(String name) {
		if (!audioTable.ContainsKey(name))
			return null;
		
		List<AudioSource> sources = (List<AudioSource>)audioTable[name];
		return sources[0];
	}
	
	/// <summary>
	/// Unlike Play(string), this sets the source's pitch and leaves it set, so later plays on that
	/// source keep it.
	/// </summary>
	public void Play(string name, float pitch) {
		if (!audioTable.ContainsKey(name))
			return;
		List<AudioSource> audioList = (List<AudioSource>)audioTable[name];
		AudioSource audioSource = audioList[UnityEngine.Random.Range(0, audioList.Count)];
		if (audioSource != null) {
			AudioClip clip = audioSource.clip;
			audioSource.pitch = pitch;
			audioSource.PlayOneShot(clip);
		}
	}
	
	/// <summary>
	/// Without allowDuplicates, an existing non-empty entry is returned as is; otherwise the clip
	/// is loaded from Resources onto a new child named after the key and appended to that key's
	/// list. Returns null when the resource is missing or is not an AudioClip.
	/// </summary>
	public AudioSource LoadResource(string name, string audioResourceName, bool allowDuplicates) {
		this.Initialize();
		
		bool previousExists = audioTable.ContainsKey(name);
		if (previousExists && !allowDuplicates) {
			List<AudioSource> previousSound = (List<AudioSource>)audioTable[name];
			if (previousSound.Count > 0) {
				return previousSound[0];
			}
		}
		
		AudioClip audioClip = Resources.Load(audioResourceName) as AudioClip;
		if (audioClip != null) {
			GameObject soundObject = new GameObject(name);
			soundObject.transform.parent = this.transform;
			
			AudioSource audioSource = soundObject.AddComponent<AudioSource>();
			audioSource.clip = audioClip;
			// These three flags keep effects, listener effects and reverb zones off the new
			// source.
			audioSource.bypassEffects = true;
			audioSource.bypassListenerEffects = true;
			audioSource.bypassReverbZones = true;
			
			List<AudioSource> sources = null;
			if (previousExists) {
				sources = (List<AudioSource>)audioTable[name];
				sources.Add(audioSource);
			}
			else {
				sources = new List<AudioSource>();
				sources.Add(audioSource);
				audioTable.Add(name, sources);
			}
			
			return audioSource;
		}
		
		return null;
	}
	
	// overload with the regular load resource
	public AudioSource LoadResource(string name, string audioResourceName) {
		return this.LoadResource(name, audioResourceName, false);
	}
	
	/// <summary>
	/// Removes the whole entry, then unloads the clip of one child with that name and destroys that
	/// child; a null name is ignored.
	/// </summary>
	public void UnloadResource(string name) {
		if (name == null)
			return;
		
		if (this.audioTable.ContainsKey(name))
			this.audioTable.Remove(name);
		
		Transform child = this.transform.FindChild(name);
		if (child != null) {
			if (child.audio != null) {
				AudioClip clip = child.audio.clip;
				Resources.UnloadAsset(clip);
			}
			
			Destroy(child.gameObject);
		}
	}
	
	public void LoadPositiveResources() {
		// Reads the clip count from the localized PositiveCount string, using 0 when it is not a
		// number; a value of 3 loads voice-positive-1 to voice-positive-3 as three sources for
		// PlayPositive to choose among.
		string positiveCountString = Localization.LocalizedString("PositiveCount");
		int positiveCount = 0;
		if (!Int32.TryParse(positiveCountString, out positiveCount))
			positiveCount = 0;
		
		for (int idx = 1; idx <= positiveCount; idx++) {
			string resourceName = Localization.LocalizedResource(String.Format("voice-positive-{0}", idx));
			// allowDuplicates is true, so each clip joins the same list instead of returning the
			// first one.
			this.LoadResource(kPositiveName, resourceName, true);			
		}
		// While this stays false, every PlayPositive variant does nothing, since each one reaches
		// this check.
		this.hasPositive = (positiveCount > 0);
	}
	
	public void PlayPositive() {
		if (!hasPositive)
			return;
		
		// Starts the coroutine without waiting, so the caller continues at once.
		StartCoroutine(PlayPositiveAndWait(0.0f));
	}
	
	public IEnumerator PlayPositiveAndWait(float delay) {
		if (!hasPositive)
			yield break;
		
		if (delay > 0.0f)
			yield return new WaitForSeconds(delay);
		
		yield return StartCoroutine(this.PlayAndWait(kPositiveName));
	}
	
	public void PlayPositive(int interval) {
		this.PlayPositive(interval, 0.0f);
	}
	
	/// <summary>
	/// The counter rises before the zero check, so interval 0 only counts; with interval 3,
	/// playback starts when the counter reaches 3, 6, 9 and so on.
	/// </summary>
	public void PlayPositive(int interval, float delay) {
		positiveIndex += 1;
		if (interval == 0)
			return;
		if (positiveIndex % interval == 0)
			StartCoroutine(PlayPositiveAndWait(delay));
	}
}
