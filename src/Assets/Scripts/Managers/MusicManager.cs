/*
 * Plays one looping background track at a time from a fixed list of track names loaded by name
 * from Resources, and survives scene loads as a single persistent object. Initialize shuffles the
 * list and starts the StartTrack style. ChangeTrack picks a track by exact name or by style and
 * hands it to the trackPlay coroutine, which cross-fades from the current track to a newly built
 * child AudioSource. Pause, resume and fade calls act on activeTrack, and the isPaused, isChanging
 * and activeTrack fields are shared by all of these paths. After each change the played name moves
 * to the end of trackNames, which the random pick in ChangeTrack(StyleEnum) favours.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;


public class MusicManager : MonoBehaviour
{
	// Is there a better way to get this game object? (which is the only instance of this script)
	public static MusicManager Manager {
		// Searches for a MusicManager on every access instead of caching one; the result is null
		// when none is loaded.
		get {
			return FindObjectOfType(typeof(MusicManager)) as MusicManager;
		}	
	}
	
	// Name of the singleton object. The object will not be destroyed if loading a new level.
	const string kPersistentName = "MusicManager (persistent)";

	/// <summary>
	/// Seconds that fadeOut and fadeIn take to ramp the volume; both measure it in real time.
	/// </summary>
	const float kFadeDuration = 0.5f;
	/// <summary>
	/// Volume given to every new track's AudioSource, which fadeIn then reads as its fade target.
	/// </summary>
	const float kDefaultVolume = 0.2f;
	
	/// <summary>
	/// Mirrors the paused state of activeTrack; the IsPaused setter, fadeOut, fadeIn and trackStop
	/// all write it.
	/// </summary>
	bool isPaused = false;
	bool isInitialized = false;
	/// <summary>
	/// Set while trackPlay is swapping tracks; any other trackPlay started meanwhile ends at once,
	/// so that request is dropped rather than queued.
	/// </summary>
	bool isChanging = false;
	
	/// <summary>
	/// Child GameObject named after the playing track and holding its AudioSource; null when
	/// nothing plays.
	/// </summary>
	GameObject activeTrack = null;
	/// <summary>
	/// The clip loaded for activeTrack, kept so trackStop can unload it along with the object.
	/// </summary>
	UnityEngine.Object activeAsset = null;
	
	/// <summary>
	/// Track resource names; their order matters, since played tracks are moved to the end and
	/// ChangeTrack(StyleEnum) favours later entries.
	/// </summary>
	List<string> trackNames = new List<string>();
	
	// Track Styles
		public enum StyleEnum 
	{
		/// <summary>
		/// Styles used to filter tracks in isTrackStyle; StartTrack matches only
		/// My_Little_Adventure__Loop, while AnyStyle matches every track and also bounds the name
		/// search in ChangeTrack(string).
		/// </summary>
		StartTrack,
		CaveStyle,
		SlowStyle,
		FastStyle,
		DeepStyle,
		WhimsicalStyle,
		SneakyStyle,
		AnyStyle,
	}
	
	/// <summary>
	/// Runs Initialize when the component loads; later calls, such as the one from Pause, return at
	/// once after it has completed.
	/// </summary>
	void Awake()
	{		
		Initialize();
	}
	
	public void Initialize()
	{		
		if (isInitialized) // Singleton pattern
			return;
		
		// Each name must match a Resources path for an AudioClip, or it plays no clip, and must
		// equal an entry in isTrackStyle, or it matches no style except AnyStyle.
		trackNames.Add("A_Lively_Playful_Mood__2_Min_Loop");
		trackNames.Add("Bard_in_the_Valley");
		trackNames.Add("Bouncy_on_Flowery_Meadow__90s");				
		trackNames.Add("Buccaneers_Song");
		trackNames.Add("Busy_Winter_Noon__2_Min_Loop");
		trackNames.Add("Dreamy_Fairy_Tale__2_Min");
		trackNames.Add("Funny_Hectic__Loop");
		trackNames.Add("Humpty_Dumpty_Doo__2_Min_Loop");
		trackNames.Add("Kings_Market_at_Noon");		
		trackNames.Add("Mischievous_Deeds__1_Min_Bouncy_Loop");
		trackNames.Add("Mr_Jolly_and_Mrs_Fun__1_Min_Loop");
		trackNames.Add("My_Little_Adventure__Loop");
		trackNames.Add("Playful_Stroll__1_Min_Jumpy_Flutes");
		trackNames.Add("Poor_Fishermans_Hut");		
		trackNames.Add("Quirky_Little_Tale__2_Min_Loop");
		trackNames.Add("Trickery_Tricks__1_Min_Loop");
		trackNames.Add("Tricky_Adventure__2_Min_Loop");			
		trackNames.Add("Whimsical_Winter_Story__90s");		
		
		// singleton pattern - only create and initialize this component if there isn't another instance created/initialized
		
		var persistentObject = GameObject.Find("/" + kPersistentName);
		// A leading slash makes GameObject.Find look only at root objects, so only a root object
		// carrying the persistent name counts.
		if (persistentObject != null) 
		{
			// there is already a copy of the singleton component each in the scene and initialized
			// destroy this new one immediately			
			Destroy(gameObject);
			// The duplicate returns before isInitialized is set and before any track is started.
			return;
		} 
		else 
		{
			// this the first music component in the scene
			// so make it persistent between scenes with the name: kPersistentName
			
			gameObject.name = kPersistentName;
       		// Keeps this object, and the track children parented under it, alive across scene
       		// loads.
       		DontDestroyOnLoad(gameObject);	
		}
				
		// initialize
		
		// Randomly swap some track names
			for (int id = 0; id < trackNames.Count; id++)
			{
				// Swaps each position with a random position anywhere in the list (the int Range
				// excludes the upper bound), so the starting order, and with it the later random
				// picks, differ per run.
				int randomId = UnityEngine.Random.Range(0, trackNames.Count);
				if (randomId != id) 
				{
					string tempString = trackNames[id];
					trackNames[id] = trackNames[randomId];
					trackNames[randomId] = tempString;
				}
			}	
		
		// Only My_Little_Adventure__Loop has the StartTrack style, so the first track is always
		// that one, provided background music is enabled in settings.
		ChangeTrack(StyleEnum.StartTrack);
					
		isInitialized = true;
	}
		
	// Methods
	
	public string ActiveTrackName 
	{
		get 
		{
			// trackPlay names the track's GameObject after its resource name, so this returns that
			// name.
			if (activeTrack == null)
			{
				return null;				
			}
			
			return activeTrack.name;
		}
	}
	
	public void Stop() 
	{
		// Stops immediately without a fade, destroying the track object and unloading its clip.
		trackStop();
	}
	
	public void Pause() 
	{		
		// Ensures the list and singleton setup exist before pausing; after the first run
		// Initialize returns at once.
		Initialize();
		IsPaused = true;				
	}
	
	public void Resume() 
	{		
		IsPaused = false;		
	}
	
	// Properties
	
	public bool IsPaused 
	{
		set {	
			
			// Setting the current value does nothing, so repeated calls neither restart nor
			// re-pause the source.
			if (value == isPaused) 
			{					
				return;
			}
			
			isPaused = value;								
			
			// With no track the flag is still stored; a later track change resets it to false
			// through trackStop.
			if (activeTrack != null) 
			{							
				if (isPaused) 
				{				
					activeTrack.audio.Pause();
				}
				else
				{								
					// Play after Pause continues from the paused position.
					activeTrack.audio.Play();
				}
			}		
		}
		
		get 
		{			
			return isPaused;
		}
	}
	
	public void FadeOutAndPause() 
	{			
        // The fade runs as a coroutine on this object and the caller continues at once.
        StartCoroutine(fadeOut(true));			
	}
	
	public IEnumerator FadeOutAndPauseAndWait() 
	{
		// Yield this from a caller's coroutine to wait until the fade finishes and the track is
		// paused.
		yield return StartCoroutine(fadeOut(true));
	}
	
	public void FadeInAndResume() 
	{			
        // Only a paused track is faded back in; fadeOut(true) and Pause both set the flag checked
        // here.
        if (!isPaused) 
		{			
			return;
		}
				
        StartCoroutine(fadeIn());
        
	}
	
	public IEnumerator FadeInAndResumeAndWait() 
	{
		if (!isPaused) 
		{
			yield break;
		}
			
		yield return StartCoroutine(fadeIn());
	}
	
	/// <summary>
	/// An exact track name plays that track; otherwise the string must equal a StyleEnum name
	/// exactly, e.g. "CaveStyle", or it falls back to AnyStyle and plays any track.
	/// </summary>
	public void ChangeTrack(string trackOrStyleName)
	{
		// is there a track with this name?
		foreach (string name in trackNames) 
		{
			if (name == trackOrStyleName) 
			{
				// play this track
				StartCoroutine(trackPlay(name));					
				return;
			}
		}
		
		// get the style even if part of the name is there
		StyleEnum style = StyleEnum.AnyStyle;
		
		// Is there a Style name in the track name?
		for (int value = 0; value < (int) StyleEnum.AnyStyle; value++) 
		{
			// AnyStyle itself is left out of the loop, but an unmatched string ends up as AnyStyle
			// anyway.
			if (trackOrStyleName.Equals(((StyleEnum) value).ToString())) 
			{
				style = (StyleEnum) value;
			}
		}
		
		ChangeTrack(style);
	}
	
	public void ChangeTrack(StyleEnum style) 
	{		
		// Keeps trackNames order, so the most recently played names stay at the end of this list.
		List<string> tracksOfStyle = new List<string>();
		foreach (string name in trackNames) 
		{
			if (isTrackStyle(name, style)) 
			{
				tracksOfStyle.Add(name);
			}
		}
				
		// With AnyStyle this list is never empty while trackNames has names; other styles depend
		// on isTrackStyle's table.
		if (tracksOfStyle.Count == 0) 
		{
			// no tracks were found of the requested style.
			return;
		}
	
	
		// Pick a random index (skewed towards the end of the list 
		// ie most recently used is most likely)
		int size = tracksOfStyle.Count;
		// The int Range excludes size*size, so the square root stays below size and the cast gives
		// 0..size-1. For size 4, values 0..15 map to index 0 once, 1 three times, 2 five times and
		// 3 seven times, so the last name is picked 7 times in 16.
		int randomInt = Mathf.Clamp((int) Mathf.Sqrt(Random.Range(0, size * size)), 0, size);
		
		string trackName = tracksOfStyle[randomInt];
		
		// play this track
		StartCoroutine(trackPlay(trackName));
	}
			
	/// <summary>
	/// isPause true pauses the track and keeps it for a later fadeIn; false stops it, as trackPlay
	/// does before replacing it. Without a track nothing happens.
	/// </summary>
	IEnumerator fadeOut(bool isPause) 
	{
		if (activeTrack != null) 
		{
			// Fade out the background audio volume.
			float startVolume = activeTrack.audio.volume;
			// Real time since startup ignores Time.timeScale, so the fade still completes when the
			// time scale is zero.
			float startTime =  Time.realtimeSinceStartup;			
			float time = 0.0f;
	        while (time < 1.0f) 
			{
				// Normalised progress from 0 to 1; e.g. 0.25 s into the 0.5 s fade gives 0.5,
				// which sets the volume to half the start volume.
				time = Mathf.Clamp01((Time.realtimeSinceStartup - startTime) / kFadeDuration);
	            activeTrack.audio.volume = Mathf.Lerp(startVolume, 0.0f, time);
            	yield return null;
			}
			
			// Restores the volume before pausing or stopping, so a later fadeIn finds the original
			// level as its target.
			activeTrack.audio.volume = startVolume;
			
			// Pause running audio sources.			
			if (isPause) 
				{
				isPaused = true;
				activeTrack.audio.Pause();			
			}
			else 
			{
				activeTrack.audio.Stop();	
			}
			
		}
	}
	
	/// <summary>
	/// Starts playback, reads the source's current volume as the target, then ramps from zero up to
	/// it; fadeOut restores that volume and trackPlay sets it to kDefaultVolume.
	/// </summary>
	IEnumerator fadeIn() 
	{	
		if (activeTrack != null) 
		{			
			activeTrack.audio.Play();
			isPaused = false;	
			
			// Fade in the background audio volume to the default volume based on the elapsed time.			
			float endVolume = activeTrack.audio.volume;
			float startTime =  Time.realtimeSinceStartup;			
			float time = 0.0f;
	        while (time < 1.0f) 
			{
				time = Mathf.Clamp01((Time.realtimeSinceStartup - startTime) / kFadeDuration);
	            activeTrack.audio.volume = Mathf.Lerp(0.0f, endVolume, time);
	            yield return null;
			}
		}
	}
		
	/// <summary>
	/// Deactivating first silences the source within this frame, since Destroy takes effect later;
	/// the clip is then unloaded.
	/// </summary>
	void trackStop() 
	{			
		if (activeTrack != null) 
		{
			activeTrack.SetActive(false);
			Destroy(activeTrack);
			Resources.UnloadAsset(activeAsset);	
		}
		// Clears the pause flag and the track reference even when no track existed.
		isPaused = false;						
		activeTrack = null;
	}
	
	/// <summary>
	/// Replaces the active track: checks the guards, starts fading the old track while building the
	/// new AudioSource, waits for the fade, tears down the old track, then starts the new one and
	/// moves its name to the end of trackNames. isChanging is held for the whole swap.
	/// </summary>
	IEnumerator trackPlay(string trackName) 
	{					
		// With music disabled the change is skipped entirely and no track object is created.
		if (!SettingsManager.PlayBackgroundMusic) 
		{		
			yield break;
		}

		if (isChanging) 
		{			
			yield break; // already playing something
		}
		
		if (trackName == null) 
		{
			yield break; // no new tune to play
		}
		
		// Requesting the track that is already playing leaves it running uninterrupted.
		if (activeTrack != null && trackName == activeTrack.name) 
		{
			yield break; // the same track is still playing so just return
		}
		
		isChanging = true;
	
        //deactivate any active tracks		
		
		Coroutine fadeOutRoutine = null;
		if (activeTrack != null) 
		{
			// Started here but awaited later, so the new track is built while the old one fades.
			fadeOutRoutine = StartCoroutine(fadeOut(false));
		}
		
		// Resources.Load gives null for an unknown name, which leaves a silent source with no
		// clip.
		UnityEngine.Object nextAsset = Resources.Load(trackName) as AudioClip;
		GameObject nextTrack = new GameObject(trackName);		
		// Parented to the persistent manager so it survives scene loads along with it.
		nextTrack.transform.parent = transform;
        AudioSource trackAudioSource = nextTrack.AddComponent("AudioSource") as AudioSource;  
		trackAudioSource.bypassEffects = true;
		trackAudioSource.bypassListenerEffects = true;		
		trackAudioSource.bypassReverbZones = true;					
		trackAudioSource.loop = true;
		trackAudioSource.playOnAwake = false;
		trackAudioSource.clip = nextAsset as AudioClip; // clip to play by default. this track can override this clip if needed.		
		trackAudioSource.volume = kDefaultVolume;
		
		if (activeTrack != null) 
		{
			yield return fadeOutRoutine;	
		}

		// Only the first track, which has no predecessor, starts at kDefaultVolume without a fade;
		// every later one fades in.
		bool isStartUp = (activeTrack == null);
		// Destroys the faded-out old track, unloads its clip and resets isPaused.
		trackStop();			
		activeTrack = null;		
		
		if (trackName != null) 
		{
			activeTrack = nextTrack;
			activeAsset = nextAsset;
						
			if (isStartUp) 
			{	
				activeTrack.audio.Play();
			}
			else 
			{	
				yield return StartCoroutine(fadeIn());		
			}
											
			// Moving the played name to the end makes it the likeliest pick within its style next
			// time, through the square-root skew.
			trackNames.Remove(activeTrack.name);
			trackNames.Insert(trackNames.Count, activeTrack.name);					
		}
		
		isChanging = false;
	}	
	
	/// <summary>
	/// Hard-coded style table: AnyStyle matches all names, each known name matches its listed
	/// styles, and any other name matches nothing. Names must equal the entries added in Initialize
	/// exactly.
	/// </summary>
	bool isTrackStyle(string trackName, StyleEnum style) 
	{
		if (style == StyleEnum.AnyStyle) 
		{
			return true;
		}
				
		if (trackName.Equals("A_Lively_Playful_Mood__2_Min_Loop")) 
		{		
			if (style == StyleEnum.FastStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Bard_in_the_Valley")) 
		{
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Bouncy_on_Flowery_Meadow__90s")) 
		{
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			if (style == StyleEnum.WhimsicalStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Buccaneers_Song")) 
		{
			if (style == StyleEnum.FastStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Busy_Winter_Noon__2_Min_Loop")) 
		{
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			if (style == StyleEnum.DeepStyle) 
			{
				return true;
			}
			if (style == StyleEnum.SneakyStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Dreamy_Fairy_Tale__2_Min")) 
		{
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Funny_Hectic__Loop")) 
		{
			if (style == StyleEnum.FastStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Humpty_Dumpty_Doo__2_Min_Loop")) 
		{
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			if (style == StyleEnum.WhimsicalStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Kings_Market_at_Noon")) 
		{
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			if (style == StyleEnum.WhimsicalStyle) 
			{
				return true;
			}
			return false;
		}		
		
		if (trackName.Equals("Mischievous_Deeds__1_Min_Bouncy_Loop")) 
		{ 	
			if (style == StyleEnum.CaveStyle) 
			{
				return true;
			}
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			if (style == StyleEnum.SneakyStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Mr_Jolly_and_Mrs_Fun__1_Min_Loop")) 
		{ 
			if (style == StyleEnum.FastStyle) 
			{
				return true;
			}
			if (style == StyleEnum.WhimsicalStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("My_Little_Adventure__Loop")) 
		{ 
			if (style == StyleEnum.StartTrack) 
			{
				return true;
			}
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			if (style == StyleEnum.SneakyStyle) 
			{
				return true;
			}
			return false;
		}
						
		if (trackName.Equals("Playful_Stroll__1_Min_Jumpy_Flutes")) 
		{ 
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			if (style == StyleEnum.WhimsicalStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Poor_Fishermans_Hut")) 
		{ 
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			if (style == StyleEnum.DeepStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Quirky_Little_Tale__2_Min_Loop")) 
		{ 
			if (style == StyleEnum.CaveStyle) 
			{
				return true;
			}
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			if (style == StyleEnum.DeepStyle) 
			{
				return true;
			}
			if (style == StyleEnum.SneakyStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Trickery_Tricks__1_Min_Loop")) 
		{ 
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			if (style == StyleEnum.DeepStyle) 
			{
				return true;
			}
			if (style == StyleEnum.SneakyStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Tricky_Adventure__2_Min_Loop")) 
		{ 
			if (style == StyleEnum.SlowStyle) 
			{
				return true;
			}
			if (style == StyleEnum.WhimsicalStyle) 
			{
				return true;
			}
			return false;
		}
		
		if (trackName.Equals("Whimsical_Winter_Story__90s")) 
		{ 
			if (style == StyleEnum.WhimsicalStyle) 
			{
				return true;
			}
			if (style == StyleEnum.DeepStyle) 
			{
				return true;
			}
			return false;		
		}
		
		// Names outside the table end here for every style except AnyStyle.
		return false;
	}
}
