/*
 * Plays spoken English narration lines for events across the game's scenes, loading them as
 * AudioClips from Resources under an "en/" path, from a single object kept alive across scene
 * loads. Each public coroutine waits its delay, picks a phrase (fixed, random, by parity or index,
 * or by a rotating counter) and yields to resourcePlay, which plays one clip on a temporary child
 * AudioSource. resourcePlay's isSpeaking flag lets only one line sound at a time and drops any
 * line requested meanwhile. The phrase-rotation counters are static, so they carry across scenes
 * and instances, while the jester counter and the speaking flag belong to the instance.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;


public class NarrationController : MonoBehaviour 
{
	// Is there a better way to get this game object? (which is the only instance of this script)
	public static NarrationController Manager {		
		get {
			// Searches for a controller on every access; the result is null when none is loaded.
			return FindObjectOfType(typeof(NarrationController)) as NarrationController;
		}
	}
	
	/// <summary>
	/// Volume for most lines; GoodJob plays two of its lines at 0.5 instead.
	/// </summary>
	const float kVolume = 1.0f;
	
	// Name of the singleton object. The object will not be destroyed if loading a new level.
	const string kPersistentName = "NarrationManager (persistent)";

	/// <summary>
	/// True while resourcePlay has a clip loaded or playing; any line requested during that time is
	/// skipped, not queued.
	/// </summary>
	bool isSpeaking = false;
	/// <summary>
	/// Time.time of the last JesterSaved call, used for its 120-second reset.
	/// </summary>
	float jesterSavedLastTime = 0.0f;
	int jesterSavedCount = -1; // haven't spoken yet
	
	
	/// <summary>
	/// Shuffled play order for Hit's six phrases, rebuilt by randomIndexArray each time hitIndex
	/// passes the end.
	/// </summary>
	static byte[] hitIndexOrder; // array of enums/bytes
	
	void Awake() 
	{		
		// An object that already has the persistent name keeps itself; any other copy is destroyed
		// if the persistent one exists, and otherwise takes the name and becomes persistent.
		if ( this.name != kPersistentName ) {
			var persistentObject = GameObject.Find(kPersistentName);
			if (persistentObject != null) {
				Destroy(gameObject);
				return;
			}
		} 
        this.name = kPersistentName;
		DontDestroyOnLoad(gameObject);
	}
	
			
	// All of the sentences are played during or following the appropriate scene.
	
	// WelcomeScene
	public IEnumerator Welcome(float delay, bool isFirstTime) 
	{						
		yield return new WaitForSeconds(delay);
	
		if (isFirstTime) 
		{
			yield return StartCoroutine(resourcePlay("en/Welcome to bug mazing", kVolume));					
		}
		else 
		{
			// Returning players hear one of two greetings with equal chance.
			if (Random.value < 0.5f) 
			{
				yield return StartCoroutine(resourcePlay("en/Welcome back young hero", kVolume));		
			}
			else 
			{
				yield return StartCoroutine(resourcePlay("en/Good to see you again young hero", kVolume));			
			}
		}	
	}
		
	
	// HeroScene
	public IEnumerator HeroUnlocked(float delay, int index)
	{						
		yield return new WaitForSeconds(delay);
		
		// Even and odd indices get different lines, so consecutive unlock indices alternate
		// between them.
		if (index % 2 == 0) 
		{
			yield return StartCoroutine(resourcePlay("en/Ah a new hero joins us", kVolume));	
		}
		else 
		{
			yield return StartCoroutine(resourcePlay("en/New Heroes are always welcome", kVolume));			
		}
	}
	
	// HeroScene
	public IEnumerator CompassTap() 
	{			
		yield return StartCoroutine(resourcePlay("en/Careful it looks delicate", kVolume));		
	}
			
	// HeroScene
	public IEnumerator CompassBreak() 
	{			
		yield return StartCoroutine(resourcePlay("en/I can't say I didn't warn you", kVolume));
	}
	
	// HeroScene
	
	static byte heroSelectedIndex = 99; // invalid enum
	
	/// <summary>
	/// Starts at a random phrase the first time, then steps through 0, 1, 2 in order; e.g. a start
	/// of 1 gives Good, Excellent, Great, Good and so on.
	/// </summary>
	public IEnumerator HeroSelected(float delay) 
	{				
		yield return new WaitForSeconds(delay);
	
		// Any value above 2, including the initial 99, triggers a fresh random start from 0..2
		// (the int Range excludes 3).
		if (heroSelectedIndex > 2) 
		{
			heroSelectedIndex = (byte) Random.Range(0, 3);
		}
		
		switch (heroSelectedIndex) 
		{
			case 0:
				yield return StartCoroutine(resourcePlay("en/Great choice", kVolume));
				break;
			
			case 1:
				yield return StartCoroutine(resourcePlay("en/Good choice", kVolume));
				break;
			
			case 2:
				yield return StartCoroutine(resourcePlay("en/Excellent choice", kVolume));
				break;
		}
		
		heroSelectedIndex = (byte) ((heroSelectedIndex + 1) % 3);
	}	
	
	// LevelScene
	public IEnumerator AdventureStart(float delay, bool isAdventureForCoin)
	{				
		yield return new WaitForSeconds(delay);
	
		// Adventures for coin always get the hurry line; the others get one of four lines at
		// random.
		if (isAdventureForCoin) 
		{
			yield return StartCoroutine(resourcePlay("en/There's no time to waste young hero", kVolume));	
		}
		else 
		{					
		switch (Random.Range(0, 4)) 
		{
			case 0:
				yield return StartCoroutine(resourcePlay("en/Go forth young hero", kVolume));
				break;
			
			case 1:
				yield return StartCoroutine(resourcePlay("en/Be Safe young hero", kVolume));
				break;

			case 2:
				yield return StartCoroutine(resourcePlay("en/Safe travels young hero", kVolume));
				break;
				
			case 3:
				yield return StartCoroutine(resourcePlay("en/Good luck young hero", kVolume));
				break;
		}
		}		
	}	
	
	// MazeScene
	public IEnumerator JesterSaved(float delay = 0f)
	{			
		yield return new WaitForSeconds(delay);
	
		// Time.time follows the time scale, so a slowed time scale stretches the 120-second window
		// in real seconds.
		float elapsedSinceLast = Time.time - jesterSavedLastTime;
		// The very first call counts as a long gap, so the counter restarts from 0.
		if (jesterSavedCount == -1) 
		{
			elapsedSinceLast = 999999.0f;
		}
		// Calls within 120 s of the previous one continue the sequence; e.g. calls at 10 s, 50 s
		// and 200 s give counts 1, 2 and then 1 again.
		if (elapsedSinceLast > 120.0f) 
		{
			jesterSavedCount = 0;
		}
	
		jesterSavedLastTime = Time.time;
		
		jesterSavedCount ++;
		
		// This one doesn't realy follow the below pattern
		if (jesterSavedCount == 1) 
		{			
			yield return StartCoroutine(resourcePlay("en/Even a hero needs saving", kVolume));	
			yield break;
		}
		
		if (jesterSavedCount == 2) 
		{						
			yield return StartCoroutine(resourcePlay("en/I did say once in a while", kVolume));			
			yield break;
		}

		// From the third save in a run of saves onwards, one of four lines is chosen at random
		// each time.
		switch (Random.Range(0, 4)) 
		{
			case 0:				
				yield return StartCoroutine(resourcePlay("en/That didn't look very pleasant", kVolume));
				break;
			
			case 1:
				yield return StartCoroutine(resourcePlay("en/I hope no on saw that", kVolume));
				break;
				
			case 2:
				yield return StartCoroutine(resourcePlay("en/Brush it off young hero", kVolume));
				break;

			case 3:
				yield return StartCoroutine(resourcePlay("en/Even a hero can cry", kVolume));
				break;

		}						
	}
		
	// MazeScene
	private byte[] randomIndexArray(int count) 
	{
		// Fills 0..count-1, then swaps every position with a random one; swaps keep each value
		// exactly once, so the result is a permutation. Byte values keep entries distinct only for
		// counts up to 256.
		byte[] array = new byte[count];
	
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = (byte) i;
        }
		
		for (int i = 0; i < array.Length; i++)
        {
			int randomInt = Random.Range(0, array.Length);
			
            if (randomInt != i) 
			{
				byte temp = array[i];
				array[i] = array[randomInt];
				array[randomInt] = temp;
			}
        }
		
		return array;
	}
	
	// MazeScene
	static float hitLastTime = -99999.0f;
	static byte hitIndex = 99;
	public IEnumerator Hit(float delay) 
	{		
		// Limit the rate of speech
		float timeSinceLast = Time.timeSinceLevelLoad - hitLastTime;
		// Calls less than 10 s after the previous Hit finished are dropped before any delay.
		if (timeSinceLast < 10.0f) 
		{
			yield break;
		}
		
		// The initial 99, or 6 after a full round, triggers a new shuffled order, so each of the
		// six lines is chosen once per round of six accepted calls.
		if (hitIndex >= 6) 
		{
			hitIndex = 0;			
			hitIndexOrder = randomIndexArray(6);
		}
		
		yield return new WaitForSeconds(delay);
	
		// Post-increment reads this round's entry and advances the index even if resourcePlay then
		// skips speaking.
		switch (hitIndexOrder[hitIndex++]) 
		{
			case 0:
				yield return StartCoroutine(resourcePlay("en/That would have hurt more", kVolume));
				break;
			
			case 1:
				yield return StartCoroutine(resourcePlay("en/That didn't look very pleasant", kVolume));
				break;
			
			case 2:
				yield return StartCoroutine(resourcePlay("en/I hope no on saw that", kVolume));
				break;

			case 3:
				yield return StartCoroutine(resourcePlay("en/That certainly wasn't very nice", kVolume));
				break;
				
			case 4:
				yield return StartCoroutine(resourcePlay("en/Brush it off young hero", kVolume));
				break;

			case 5:
				yield return StartCoroutine(resourcePlay("en/Even a hero can cry", kVolume));
				break;

		}
		
		// Recorded after the phrase coroutine returns, so the 10 s gap counts from the end of the
		// line.
		hitLastTime = Time.timeSinceLevelLoad;
	}
	
	// MazeScene
	static int caughtWakeIndex = 0;
	/// <summary>
	/// The static counter starts at 0 and moves through the three lines in order on every call,
	/// across scenes.
	/// </summary>
	public IEnumerator CaughtWake(float delay)
	{			
		yield return new WaitForSeconds(delay);
	
		// On the cycle for 
		// - Somebody woke up on the wrong side of the bed
		// - Maybe we should just let them sleep
		// - Maybe we should just avoid these guys
		
		switch (caughtWakeIndex++ % 3) 
		{
			case 0:
				yield return StartCoroutine(resourcePlay("en/Somebody woke up on the wrong side of the bed", kVolume));
				break;
			
			case 1:
				yield return StartCoroutine(resourcePlay("en/Maybe we should just let them sleep", kVolume));
				break;
			
			case 2:
				yield return StartCoroutine(resourcePlay("en/Maybe we should just avoid these guys", kVolume));
				break;
		}
	}
	
	// MazeScene
	static int caughtSeenIndex = 0;
	/// <summary>
	/// Alternates between two lines starting with the first; the second is shared with CaughtWake.
	/// </summary>
	public IEnumerator CaughtSeen(float delay)
	{		
		yield return new WaitForSeconds(delay);
	
		// On the cycle for 
		// - It's best not to be seen by these guys
		// - Maybe we should just avoid these guys
		
		switch (caughtSeenIndex++ % 2) 
		{
			case 0:
				yield return StartCoroutine(resourcePlay("en/It's best not to be seen by these guys", kVolume));
				break;
			
			case 1:
				yield return StartCoroutine(resourcePlay("en/Maybe we should just avoid these guys", kVolume));
				break;
		}
	}
	
	// MazeScene
	public IEnumerator BoulderPush(float delay)
	{			
		yield return new WaitForSeconds(delay);
		yield return StartCoroutine(resourcePlay("en/Use your head young hero push the boulder", kVolume));
	}
	
	// MazeScene
	public IEnumerator Landed(float delay)
	{			
		yield return new WaitForSeconds(delay);
		yield return StartCoroutine(resourcePlay("en/Not bad for a hero without wings", kVolume));
	}

	// MazeScene
	public IEnumerator SomeoneLost(float delay)
	{						
		yield return new WaitForSeconds(delay);
		yield return StartCoroutine(resourcePlay("en/Some one appears to be lost", kVolume));
	}
	
	// WriteScene
	public IEnumerator ItsDark(float delay)
	{						
		yield return new WaitForSeconds(delay);
		yield return StartCoroutine(resourcePlay("en/It's dark but be brave young hero", kVolume));
	}
	
	// MazeScene / WriteScene
	public IEnumerator Tutorial(float delay, int phraseIndex)
	{						
		yield return new WaitForSeconds(delay);
	
		// A phraseIndex outside 0..4 plays nothing after the delay.
		switch (phraseIndex) 
		{
			case 0:
				yield return StartCoroutine(resourcePlay("en/Here comes one of our favourite helpers now", kVolume));
				break;
			
			case 1:
				yield return StartCoroutine(resourcePlay("en/Press explore to see the surrounding area", kVolume));
				break;
			
			case 2:
				yield return StartCoroutine(resourcePlay("en/Press explore again to continue your adventure", kVolume));
				break;

			case 3:
				yield return StartCoroutine(resourcePlay("en/Press help to get assistance", kVolume));
				break;
				
			case 4:
				yield return StartCoroutine(resourcePlay("en/The King awaits touch the screen to start moving", kVolume));
				break;
		}		
	}
	
	
	// WriteScene
	
	static int goodJobIndex = -1;
	public IEnumerator GoodJob(float delay = 0f) 
	{				
		yield return new WaitForSeconds(delay);
		
		// The first call chooses a random starting line from 0..3; later calls step through the
		// four in order, wrapping with % 4.
		if (goodJobIndex < 0) 
		{
			goodJobIndex = Random.Range(0, 4);
		}
		
		switch (goodJobIndex++ % 4) 
		{
			case 0:
				yield return StartCoroutine(resourcePlay("en/Way to go", kVolume));
				break;
			
			case 1:
				yield return StartCoroutine(resourcePlay("en/Great job", kVolume));
				break;
			
			case 2:
				yield return StartCoroutine(resourcePlay("en/Excellent", 0.5f));
				break;

			case 3:
				yield return StartCoroutine(resourcePlay("en/Outstanding", 0.5f));
				break;
		}
	}
		
	static byte gettingCloseIndex = 99; // invalid enum
	
	public IEnumerator GettingClose(float delay) 
	{				
		yield return new WaitForSeconds(delay);
	
		// 99 marks the unset state; the first call picks 0 or 1 at random, after which the two
		// lines alternate.
		if (gettingCloseIndex > 1) 
		{
			gettingCloseIndex = (byte) Random.Range(0, 2);
		}
		
		switch (gettingCloseIndex) 
		{
			case 0:
				yield return StartCoroutine(resourcePlay("en/You're getting close", kVolume));
				break;
			
			case 1:
				yield return StartCoroutine(resourcePlay("en/You're almost there", kVolume));
				break;		
		}
		
		gettingCloseIndex = (byte) ((gettingCloseIndex + 1) % 2);
	}					
	
	// VictoryScene
	
	public IEnumerator AdventureArrived(float delay)
	{						
		yield return new WaitForSeconds(delay);
	
		// One of two arrival lines with equal chance.
		switch (Random.Range(0, 2)) 
		{
			case 0:				
				yield return StartCoroutine(resourcePlay("en/You've made it time to bring peace back to the kingdom", kVolume));			
				break;
			
			case 1:
				yield return StartCoroutine(resourcePlay("en/You've made it time to help the king return", kVolume));			
				break;
		}
	}
	
	/// <summary>
	/// Each of five levels has three lines indexed 0..2; any other level or index plays nothing
	/// after the delay.
	/// </summary>
	public IEnumerator AdventureIntroduction(float delay, LevelEnum level, int phraseIndex)
	{						
		yield return new WaitForSeconds(delay);
	
		if (level == LevelEnum.WoodLevel) 
		{			
			switch (phraseIndex) 
			{
				case 0:
					yield return StartCoroutine(resourcePlay("en/Something is amiss in the little kingdom", kVolume));
					break;
			
				case 1:
					yield return StartCoroutine(resourcePlay("en/Bad forces are removing the peaceful king", kVolume));
					break;
			
				case 2:
					yield return StartCoroutine(resourcePlay("en/The King needs a hero A hero like you", kVolume));
					break;
			}
			
			yield break;
		}
				
		if (level == LevelEnum.CopperLevel) 
		{			
			switch (phraseIndex) 
			{
				case 0:
					yield return StartCoroutine(resourcePlay("en/There's a problem brewing in another kingdom", kVolume));
					break;
			
				case 1:
					yield return StartCoroutine(resourcePlay("en/Bad forces are on the move again", kVolume));
					break;
			
				case 2:
					yield return StartCoroutine(resourcePlay("en/The King needs your help", kVolume));
					break;
			}
			
			yield break;
		}
		
		if (level == LevelEnum.SilverLevel) 
		{			
			switch (phraseIndex) 
			{
				case 0:
					yield return StartCoroutine(resourcePlay("en/It appears a new day means a new adventure", kVolume));
					break;
			
				case 1:
					yield return StartCoroutine(resourcePlay("en/The bad forces never seem to stop", kVolume));
					break;
			
				case 2:
					yield return StartCoroutine(resourcePlay("en/The King is in trouble yet again Let's not let him down", kVolume));
					break;
			}
			
			yield break;
		}

		if (level == LevelEnum.PlatinumLevel) 
		{			
			switch (phraseIndex) 
			{
				case 0:
					yield return StartCoroutine(resourcePlay("en/A hero's job is never done", kVolume));
					break;
			
				case 1:
					yield return StartCoroutine(resourcePlay("en/The troubled Kingdom needs your help once again", kVolume));
					break;
			
				case 2:
					yield return StartCoroutine(resourcePlay("en/The King needs your assistance", kVolume));
					break;
			}
			
			yield break;
		}
		
		if (level == LevelEnum.GoldLevel) 
		{							
			switch (phraseIndex) 
			{
				case 0:
					yield return StartCoroutine(resourcePlay("en/The biggest of the 5 Kingdoms is under seige by the bad forces", kVolume));
					break;
			
				case 1:
					yield return StartCoroutine(resourcePlay("en/This journey will be even harder than all the previous", kVolume));
					break;
			
				case 2:
					yield return StartCoroutine(resourcePlay("en/You shouldn't waste time as you have a long way to travel", kVolume));
					break;
			}
			
			yield break;
		}		
	}
		

	public IEnumerator AdventureComplete(float delay, bool isCoin)
	{						
		yield return new WaitForSeconds(delay);

		if (isCoin) 
		{
			// play one of two phrases
			switch (Random.Range(0, 2)) 
			{
				case 0:				
					yield return StartCoroutine(resourcePlay("en/The peaceful King has returned enjoy your reward", kVolume));			
					break;
			
				case 1:
					// Only this line waits an extra 1.5 s after the delay before speaking.
					yield return new WaitForSeconds(1.5f);
					yield return StartCoroutine(resourcePlay("en/Peace has returned to the little Kingdom", kVolume));
					break;
			}
		}
		else 
		{
			// play one of two phrases
			switch (Random.Range(0, 2)) 
			{
				case 0:				
					yield return StartCoroutine(resourcePlay("en/The gracious King rewards you with a gift", kVolume));			
					break;
			
				case 1:
					yield return StartCoroutine(resourcePlay("en/The peaceful King thanks you for the visit", kVolume));			
					break;
			}			
		}
	}
	
	/// <summary>
	/// Shared by every phrase: plays one clip from Resources on a temporary child AudioSource,
	/// waits until it ends, then cleans up. Non-English languages and overlapping requests return
	/// without sound.
	/// </summary>
	IEnumerator resourcePlay(string filename, float volume) 
	{		
		if (!Localization.IsEnglish) 
		{
			yield break;
		}
	
		if (isSpeaking) 
		{
			yield break;
		}
					
		isSpeaking = true;		
	
		var audioClip = Resources.Load(filename) as AudioClip;
		// A missing clip releases the flag at once, so later lines can still play.
		if (audioClip == null) 
		{
			isSpeaking = false;
			yield break;
		}
			
		GameObject containerObject = new GameObject(filename);
		// Parented to the persistent controller, so a line keeps playing through a scene load.
		containerObject.transform.parent = transform;
		var audioSource = containerObject.AddComponent("AudioSource") as AudioSource;  	
		audioSource.clip = audioClip;
		audioSource.bypassEffects = true;
		audioSource.bypassListenerEffects = true;		
		audioSource.bypassReverbZones = true;		
		audioSource.volume = volume;
		audioSource.Play(); 		
		
		// Polled once per frame; isPlaying turns false when the clip, which is not set to loop,
		// ends.
		while (audioSource.isPlaying) 
		{		
			yield return null;	
		}
		audioSource.Stop();
		
		Destroy(containerObject);
		// Destroy completes at the end of the frame, so waiting one frame lets the object go
		// before its clip is unloaded.
		yield return null;

		Resources.UnloadAsset(audioClip);
		// Cleared only after cleanup, so no new line starts until the previous clip is unloaded.
		isSpeaking = false;
	}
	
}
