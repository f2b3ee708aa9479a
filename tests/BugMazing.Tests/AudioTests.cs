/*
 * Drives the sound managers through the Host frame loop. Each test resets Host, builds game
 * objects and sources with the ServicesScene helpers, and registers clips with Art so they can be
 * loaded. It then advances frames or seconds and asserts on the resulting AudioSource state:
 * playing, pitch, volume, and which child objects exist. AudioManager is covered by named sounds,
 * pause and resume, and resource loading; MusicManager by style changes and fades;
 * NarrationController by one-line-at-a-time speech; EnvironmentalSoundController by random
 * replays.
 */
using System;
using System.Collections;
using static ServicesScene;

public class AudioTests
{
	/// <summary>
	/// Only one start track exists, so the track MusicManager picks at startup is known in advance.
	/// </summary>
	static readonly string[] kStartTracks = { "My_Little_Adventure__Loop" };
	static readonly string[] kFastTracks = { "A_Lively_Playful_Mood__2_Min_Loop", "Buccaneers_Song", "Funny_Hectic__Loop", "Mr_Jolly_and_Mrs_Fun__1_Min_Loop" };
	static readonly string[] kCaveTracks = { "Mischievous_Deeds__1_Min_Bouncy_Loop", "Quirky_Little_Tale__2_Min_Loop" };

	// the camera's sound bank: an AudioManager with its background music and a source per named sound
	static AudioManager SoundBank(out AudioSource background, params string[] sounds)
	{
		// The bank hangs under the main camera, which is why GetComponentInChildren on Camera.main
		// finds the manager.
		GameObject bank = Part(MainCamera(), "AudioManager");
		background = Sound(bank, "AudioManager", true);
		// Only "Gear" gets true, like the background; those are the two sources these tests keep
		// playing as loops.
		foreach (string sound in sounds) Sound(bank, sound, sound == "Gear");
		return bank.AddComponent<AudioManager>();
	}

	/// <summary>
	/// A missing child makes FindChild return null, so `.audio` throws rather than returning null.
	/// </summary>
	static AudioSource Source(Component owner, string name) { return owner.transform.FindChild(name).audio; }

	/// <summary>
	/// Runs the routine to its end before calling done, which gives a test a flag it can poll.
	/// </summary>
	static IEnumerator Then(IEnumerator routine, Action done)
	{
		yield return routine;
		done();
	}

	[Fact]
	public void AudioManagerPlaysLoopsPausesResumesAndStopsItsSoundsByName()
	{
		Host.Reset();
		AudioSource background;
		AudioManager manager = SoundBank(out background, "Right", "Gear");
		AudioSource right = Source(manager, "Right"), gear = Source(manager, "Gear");
		Assert.Same(manager, Camera.main.GetComponentInChildren<AudioManager>());

		manager.PlayBackground();
		manager.Play("Right");
		manager.PlayLoop("Gear", 0.8f);
		// An unknown name is expected to do nothing, leaving the other sources unaffected.
		manager.Play("Nothing");
		Assert.True(background.isPlaying && right.isPlaying && gear.isPlaying);
		Assert.Equal(0.8f, gear.pitch);

		// With false, the background keeps playing; the parameterless Pause also stops the
		// background.
		manager.Pause(false);
		Assert.False(right.isPlaying || gear.isPlaying);
		Assert.True(background.isPlaying);
		Host.RunFor(2f);
		manager.Resume();
		Assert.True(right.isPlaying && gear.isPlaying);
		// Two more seconds after the resume, the one-shot Right has finished while the looped Gear
		// continues until StopLoop.
		Host.RunFor(2f);
		Assert.False(right.isPlaying);
		Assert.True(gear.isPlaying);
		manager.StopLoop("Gear");
		Assert.False(gear.isPlaying);
	}

	[Fact]
	public void APauseWithTheBackgroundHoldsASoundBeingWaitedOnUntilResumed()
	{
		Host.Reset();
		AudioSource background;
		AudioManager manager = SoundBank(out background, "Right");
		AudioSource right = Source(manager, "Right");
		manager.PlayBackground();
		bool done = false;
		// A pitch of 1.5 is held while waiting, and done flips only after the wait ends.
		manager.StartCoroutine(Then(manager.PlayAndWait("Right", 1.5f), () => done = true));
		Host.Frames(10);
		manager.Pause();
		Assert.False(background.isPlaying || right.isPlaying);
		// Three paused seconds must not finish the wait; the sound is held, not dropped.
		Host.RunFor(3f);
		Assert.False(done);
		Assert.Equal(1.5f, right.pitch);

		manager.Resume();
		Assert.True(background.isPlaying);
		Assert.True(Host.RunUntil(() => done, 120));
		// Pitch returns to 1 once the wait completes.
		Assert.Equal(1f, right.pitch);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ASoundLoadedFromResourcesIsAddedOnceUnderItsNameAndUnloadedAgain()
	{
		Host.Reset();
		Art<AudioClip>("en/voice-number-7");
		AudioSource background;
		AudioManager manager = SoundBank(out background);
		AudioSource seven = manager.LoadResource("7", "en/voice-number-7");
		// A second load under the same name returns the existing source instead of adding another
		// child.
		Assert.Same(seven, manager.LoadResource("7", "en/voice-number-7"));
		Assert.Equal("voice-number-7", seven.clip.name);
		// A path never registered with Art loads nothing, giving null.
		Assert.Null(manager.LoadResource("8", "en/voice-number-8"));
		manager.Play("7");
		Assert.True(seven.isPlaying);

		manager.UnloadResource("7");
		// Removal lands only after a frame passes, so both lookups are checked afterwards.
		Host.Frame();
		Assert.Null(manager.AudioSource("7"));
		Assert.Null(manager.transform.FindChild("7"));
	}

	[Fact]
	public void MusicManagerPlaysOneStartTrackAcrossLevelsAndChangesAndFadesByStyle()
	{
		Host.Reset();
		Art<AudioClip>(kStartTracks);
		Art<AudioClip>(kFastTracks);
		// The manager starts its start track on being added, looping at volume 0.2.
		MusicManager music = Part(null, "MusicManager").AddComponent<MusicManager>();
		Assert.Equal("My_Little_Adventure__Loop", music.ActiveTrackName);
		AudioSource start = Source(music, music.ActiveTrackName);
		Assert.True(start.isPlaying && start.loop);
		Assert.Equal(0.2f, start.volume);

		Application.LoadLevel("Main");
		Host.Frame();
		// A second manager created after the level load must be discarded, leaving the first one
		// as MusicManager.Manager.
		Part(null, "MusicManager").AddComponent<MusicManager>();
		Host.Frame();
		Assert.Single(UnityEngine.Object.FindObjectsOfType<MusicManager>());
		Assert.Same(music, MusicManager.Manager);

		music.ChangeTrack(MusicManager.StyleEnum.FastStyle);
		Host.RunFor(1.5f);
		Assert.Contains(music.ActiveTrackName, kFastTracks);
		AudioSource fast = Source(music, music.ActiveTrackName);
		Assert.True(fast.isPlaying);
		Assert.Equal(0.2f, fast.volume, 3);
		// Only the new track's child remains after the switch.
		Assert.Equal(1, music.transform.childCount);

		music.FadeOutAndPause();
		Host.RunFor(1f);
		Assert.True(music.IsPaused);
		Assert.False(fast.isPlaying);
		// The volume is back at 0.2 while paused, so the resume starts from full level.
		Assert.Equal(0.2f, fast.volume, 3);
		music.FadeInAndResume();
		Host.RunFor(1f);
		Assert.False(music.IsPaused);
		Assert.True(fast.isPlaying);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AChangeAskedDuringAChangeIsDroppedAndATrackCanBeAskedBackByName()
	{
		Host.Reset();
		Art<AudioClip>(kStartTracks);
		Art<AudioClip>(kCaveTracks);
		MusicManager music = Part(null, "MusicManager").AddComponent<MusicManager>();
		string previous = music.ActiveTrackName;

		music.ChangeTrack(MusicManager.StyleEnum.CaveStyle);
		// This request arrives while the cave change is still running, so it is dropped.
		music.ChangeTrack(MusicManager.StyleEnum.FastStyle);
		Host.RunFor(1.5f);
		Assert.Contains(music.ActiveTrackName, kCaveTracks);

		music.ChangeTrack(previous);
		Host.RunFor(1.5f);
		Assert.Equal(previous, music.ActiveTrackName);
		Assert.True(Source(music, previous).isPlaying);
	}

	// what the narrator is saying: the clip playing under it, or nothing
	static string Saying(NarrationController narration)
	{
		// The narrator is expected to hold at most one child, named by the resource path of the
		// line being spoken.
		return narration.transform.childCount == 0 ? null : narration.transform.GetChild(0).name;
	}

	[Fact]
	public void NarrationSpeaksItsLinesOneAtATime()
	{
		Host.Reset();
		// The language loads first, which is what gives line paths their "en/" prefix.
		Localization.LoadLanguage();
		Art<AudioClip>("en/Welcome to bug mazing", "en/Careful it looks delicate");
		NarrationController narration = Part(null, "NarrationController").AddComponent<NarrationController>();
		Assert.Same(narration, NarrationController.Manager);

		narration.StartCoroutine(narration.Welcome(0.5f, true));
		Host.RunFor(0.6f);
		Assert.Equal("en/Welcome to bug mazing", Saying(narration));
		Assert.True(narration.transform.GetChild(0).audio.isPlaying);
		// Asked while a line is playing, CompassTap adds no second child.
		narration.StartCoroutine(narration.CompassTap());
		Host.Frame();
		Assert.Equal(1, narration.transform.childCount);

		Host.RunFor(1.5f);
		Assert.Null(Saying(narration));
		narration.StartCoroutine(narration.CompassTap());
		// Checked with no frame in between, so the line begins as soon as the coroutine starts.
		Assert.Equal("en/Careful it looks delicate", Saying(narration));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheJesterIsFirstConsoledThenRemindedThenTeasedUntilTwoMinutesPass()
	{
		Host.Reset();
		Localization.LoadLanguage();
		string[] teases = { "en/That didn't look very pleasant", "en/I hope no on saw that", "en/Brush it off young hero", "en/Even a hero can cry" };
		Art<AudioClip>("en/Even a hero needs saving", "en/I did say once in a while");
		Art<AudioClip>(teases);
		NarrationController narration = Part(null, "NarrationController").AddComponent<NarrationController>();
		// Each save reads the line one frame in, then waits 1.5 s so it ends before the next call.
		Func<string> saved = () =>
		{
			narration.StartCoroutine(narration.JesterSaved(0f));
			Host.Frame();
			string line = Saying(narration);
			Host.RunFor(1.5f);
			return line;
		};
		Assert.Equal("en/Even a hero needs saving", saved());
		Assert.Equal("en/I did say once in a while", saved());
		Assert.Contains(saved(), teases);
		// With one-second frames, 121 s takes 121 frames instead of 7260. After two minutes the
		// sequence restarts at the consoling line.
		Host.FrameTime = 1f;
		Host.RunFor(121f);
		Host.FrameTime = 1f / 60f;
		Assert.Equal("en/Even a hero needs saving", saved());
	}

	[Fact]
	public void EnvironmentalSoundsPlayAtRandomPitchesAndIntervalsUntilStopped()
	{
		Host.Reset();
		GameObject crickets = Part(null, "Crickets");
		// The object stays inactive until delays and pitches are set, so the controller's
		// enable-time code sees them.
		crickets.SetActive(false);
		AudioSource source = Sound(crickets, "Crickets");
		EnvironmentalSoundController sound = crickets.AddComponent<EnvironmentalSoundController>();
		sound.MinDelay = 2f;
		sound.MaxDelay = 4f;
		sound.MinPitch = 0.8f;
		sound.MaxPitch = 1.2f;
		crickets.SetActive(true);

		// Counts the starts of play (not-playing to playing) over the span and checks each start's
		// pitch.
		Func<float, int> plays = seconds =>
		{
			int count = 0;
			bool wasPlaying = source.isPlaying;
			for (float end = Time.realtimeSinceStartup + seconds; Time.realtimeSinceStartup < end; Host.Frame())
			{
				if (source.isPlaying && !wasPlaying)
				{
					count++;
					Assert.InRange(source.pitch, 0.8f, 1.2f);
				}
				wasPlaying = source.isPlaying;
			}
			return count;
		};
		// Gaps of 2 to 4 s over 20 s give 20/4 = 5 up to 20/2 = 10 plays.
		Assert.InRange(plays(20f), 5, 10);
		sound.Stop();
		// After Stop, no new play may begin.
		Assert.Equal(0, plays(20f));
		Assert.Empty(Host.Errors);
	}
}
