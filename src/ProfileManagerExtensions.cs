/*
 * Stores per-profile game progress in PlayerPrefs under keys built from string templates. In each
 * template {0} is the profile index, and in the score and last-level keys {1} is the activity's
 * integer value. Each value has an index-taking getter and setter, and every value except coins
 * also has an overload that signs in if needed, uses the signed-in profile and saves PlayerPrefs;
 * the index-taking setters do not save. Clear deletes a profile's keys and Copy duplicates them
 * between profiles. Both unload the tile history before touching it when the profile involved is
 * the signed-in one. Instruction flags are kept as a five-character string of '0' and '1', one per
 * activity.
 */
using UnityEngine;
using System;
using System.Text;
using com.galbevex.toolkit.profiles;

public static class ProfileManagerExtensions
{	
	/// <summary>
	/// Example: profile 2 with ColorMaze (2) gives "2UserScore2"; the int stored there is a
	/// LevelEnum value.
	/// </summary>
	public const string kUserScoreKey					= "{0}UserScore{1}"; 			// index, activity
	public const string kUserAchievementsKey 			= "{0}UserAchievements"; 		// index
	public const string kUserInstructionsKey			= "{0}UserInstructions";		// index
	public const string kLastUsedBugKey 				= "{0}LastUsedBug";  			// index
	public const string kLastActivityLevel				= "{0}LastActivityLevel{1}";	// index, activity
	public const string kTileHistoryKey 				= "{0}TileHistory";	  			// index
	public const string kJewelsAwardedKey 				= "{0}JewelsAwarded";  			// index
	public const string kCoinsAwardedKey 				= "{0}CoinsAwarded";   			// index
	public const string kHasPlayedBeesEyeHelp 			= "{0}HasPlayedBeesEyeHelp";	// index
	public const string kHasPlayedTutorialHelp 			= "{0}HasPlayedTutorialHelp";	// index
																						
	public static void Reset()																				
	{																				
	}
																				
	public static void Delete(int index)
	{																				
	}
																				
	public static void Clear(int index, bool clearName)
	{
		// Nothing here calls PlayerPrefs.Save; the caller decides when the deletions are
		// persisted.
		string key = null;

		// Covers activity values 1 through 5, because MAX is one past TraceMaze.
		for (int activity = (int)ActivityEnum.Adventure; activity < (int)ActivityEnum.MAX; activity++)
		{
			key = String.Format(kUserScoreKey, index, activity);
			PlayerPrefs.DeleteKey(key);
		}
		
		key = String.Format(kLastUsedBugKey, index);
		PlayerPrefs.DeleteKey(key);
		
		// Unload runs before the signed-in profile's stored tile history is deleted.
		if (index == ProfileManager.SignedInIndex)
		{
			TileHistoryController.Unload();
		}
		
		key = String.Format(kTileHistoryKey, index);
		PlayerPrefs.DeleteKey(key);
		
		key = String.Format(kJewelsAwardedKey, index);
		PlayerPrefs.DeleteKey(key);
		
		key = String.Format(kCoinsAwardedKey, index);
		PlayerPrefs.DeleteKey(key);
		
		key = String.Format(kHasPlayedBeesEyeHelp, index);
		PlayerPrefs.DeleteKey(key);
		
		key = String.Format(kHasPlayedTutorialHelp, index);
		PlayerPrefs.DeleteKey(key);
		
		key = String.Format(kUserAchievementsKey, index);
		PlayerPrefs.DeleteKey(key);
		
        key = String.Format(kUserInstructionsKey, index);
		PlayerPrefs.DeleteKey(key);
	}
																				
	public static void Copy(int fromIndex, int toIndex)
	{
		string fromKey = null;
		string toKey = null;
				
		// last bug
		string lastBugUsed = ProfileLastBugUsed(fromIndex);
		// A source without this key yields null, which is passed straight to the target setter.
		ProfileLastBugUsedSet(toIndex, lastBugUsed);
		
		if (toIndex == ProfileManager.SignedInIndex)
		{
			TileHistoryController.Unload();
		}
		
		// tile history		
		string history = ProfileTileHistory(fromIndex);
		// ProfileTileHistory returns an empty string when the key is absent, so the target always
		// ends up with the key set.
		ProfileTileHistorySet(toIndex, history);
		
		// jewels
		string jewelHashes = ProfileJewelsAwarded(fromIndex);
		ProfileJewelsAwardedSet(toIndex, jewelHashes);
		
		// coins
		string coinHashes = ProfileCoinsAwarded(fromIndex);
		ProfileCoinsAwardedSet(toIndex, coinHashes);
		
		// bee
		bool hasPlayedBeesEyeHelp = ProfileManager.ProfileBoolValueGet(fromIndex, kHasPlayedBeesEyeHelp, false);
		ProfileManager.ProfileBoolValueSet(toIndex, kHasPlayedBeesEyeHelp, hasPlayedBeesEyeHelp);
		
		// tutorial
		bool hasPlayedTutorialHelp = ProfileManager.ProfileBoolValueGet(fromIndex, kHasPlayedTutorialHelp, false);
		ProfileManager.ProfileBoolValueSet(toIndex, kHasPlayedTutorialHelp, hasPlayedTutorialHelp);

		// last activity levels
		for (int i = (int)ActivityEnum.Adventure; i < (int)ActivityEnum.MAX; i++)
		{
			ActivityEnum activity = (ActivityEnum)i;
			LevelEnum level = ProfileLastActivityLevel(fromIndex, activity);
			ProfileLastActivityLevelSet(toIndex, activity, level);
		}
		
		// levels per activity
		for (int i = (int)ActivityEnum.Adventure; i < (int)ActivityEnum.MAX; i++)
		{
			fromKey = String.Format(kUserScoreKey, fromIndex, i);
			toKey = String.Format(kUserScoreKey, toIndex, i);
			// The target is deleted first, so a source without a score leaves the target with none
			// instead of its old value.
			if (PlayerPrefs.HasKey(toKey))
			{
				PlayerPrefs.DeleteKey(toKey);
			}
			
			if (PlayerPrefs.HasKey(fromKey))
			{
				PlayerPrefs.SetInt(toKey, PlayerPrefs.GetInt(fromKey));
			}
		}
		
		
		// achievements
		fromKey = String.Format(kUserAchievementsKey, fromIndex);
		toKey = String.Format(kUserAchievementsKey, toIndex);
		// Same delete-then-copy pattern as scores, so a key absent in the source ends up absent in
		// the target.
		if (PlayerPrefs.HasKey(toKey))
		{
			PlayerPrefs.DeleteKey(toKey);
		}
		
		if (PlayerPrefs.HasKey(fromKey))
		{
			String achievementString = PlayerPrefs.GetString(fromKey);
			PlayerPrefs.SetString(toKey, achievementString);
		}
		
		// instructions
		fromKey = String.Format(kUserInstructionsKey, fromIndex);
		toKey = String.Format(kUserInstructionsKey, toIndex);
		if (PlayerPrefs.HasKey(toKey))
		{
			PlayerPrefs.DeleteKey(toKey);
		}
		
		if (PlayerPrefs.HasKey(fromKey))
		{
			String instructionsString = PlayerPrefs.GetString(fromKey);
			PlayerPrefs.SetString(toKey, instructionsString);
		}		
	}

	/// <summary>
	/// Returns null when the profile has never stored a bug.
	/// </summary>
	public static string ProfileLastBugUsed(int index)
	{
		string key = String.Format(kLastUsedBugKey, index);
		
		if (!PlayerPrefs.HasKey(key)) return null;
		
		return PlayerPrefs.GetString(key);
	}
	
	public static string ProfileLastBugUsed()
	{
		ProfileManager.SignInIfNeeded();
		return ProfileLastBugUsed(ProfileManager.SignedInIndex);
	}
	
	public static void ProfileLastBugUsedSet(int index, string bug)
	{
		string key = String.Format(kLastUsedBugKey, index);
		PlayerPrefs.SetString(key, bug);
	}
	
	public static void ProfileLastBugUsedSet(string bug)
	{
		ProfileManager.SignInIfNeeded();
		ProfileLastBugUsedSet(ProfileManager.SignedInIndex, bug);
        PlayerPrefs.Save();
	}
	
	public static string ProfileTileHistory(int index)
	{
		string key = String.Format(kTileHistoryKey, index);
		// Absent history reads as an empty string, while the jewel and coin getters default to
		// null.
		return PlayerPrefs.GetString(key, string.Empty);
	}
	
	public static string ProfileTileHistory()
	{
		ProfileManager.SignInIfNeeded();
		return ProfileTileHistory(ProfileManager.SignedInIndex);
	}
	
	public static void ProfileTileHistorySet(int index, string history)
	{
		string key = String.Format(kTileHistoryKey, index);
		PlayerPrefs.SetString(key, history);
	}
	
	public static void ProfileTileHistorySet(string history)
	{
		ProfileManager.SignInIfNeeded();
		ProfileTileHistorySet(ProfileManager.SignedInIndex, history);
        PlayerPrefs.Save();
	}

	public static string ProfileJewelsAwarded(int index)
	{
		string key = String.Format(kJewelsAwardedKey, index);
		return PlayerPrefs.GetString(key, null);
	}
	
	public static string ProfileJewelsAwarded()
	{
		ProfileManager.SignInIfNeeded();
		return ProfileJewelsAwarded(ProfileManager.SignedInIndex);
	}
	
	public static void ProfileJewelsAwardedSet(int index, string hashCodes)
	{
		string key = String.Format(kJewelsAwardedKey, index);
		PlayerPrefs.SetString(key, hashCodes);
	}
	
	public static void ProfileJewelsAwardedSet(string hashCodes)
	{
		ProfileManager.SignInIfNeeded();
		ProfileJewelsAwardedSet(ProfileManager.SignedInIndex, hashCodes);
        PlayerPrefs.Save();
	}
		
	public static string ProfileCoinsAwarded(int index)
	{
		string key = String.Format(kCoinsAwardedKey, index);
		return PlayerPrefs.GetString(key, null);
	}

	public static void ProfileCoinsAwardedSet(int index, string coinCodes)
	{
		string key = String.Format(kCoinsAwardedKey, index);
		PlayerPrefs.SetString(key, coinCodes);
	}
	
	/// <summary>
	/// The stored int is cast back without a range check; an absent key gives NONE.
	/// </summary>
	public static LevelEnum ProfileLastActivityLevel(int index, ActivityEnum activity)
	{
		string key = String.Format(kLastActivityLevel, index, (int)activity);
		
		if (!PlayerPrefs.HasKey(key)) return LevelEnum.NONE;
		
		int value = PlayerPrefs.GetInt(key);
			
		return (LevelEnum)value;
	}
	
	public static LevelEnum ProfileLastActivityLevel(ActivityEnum activity)
	{
		ProfileManager.SignInIfNeeded();
		return ProfileLastActivityLevel(ProfileManager.SignedInIndex, activity);
	}
	
	public static void ProfileLastActivityLevelSet(int index, ActivityEnum activity, LevelEnum level)
	{
		string key = String.Format(kLastActivityLevel, index, (int)activity);
		PlayerPrefs.SetInt(key, (int)level);
	}
	
	public static void ProfileLastActivityLevelSet(ActivityEnum activity, LevelEnum level)
	{
		ProfileManager.SignInIfNeeded();
		ProfileLastActivityLevelSet(ProfileManager.SignedInIndex, activity, level);
        PlayerPrefs.Save();
	}
	
	public static bool InstructionsIsRequired(ActivityEnum activity)
	{
		// Values outside Adventure through TraceMaze have no flag and report that no instructions
		// are needed.
		if (activity <= ActivityEnum.NONE) return false;
		if (activity >= ActivityEnum.MAX) return false;
		
		// Reads the signed-in index directly, without calling SignInIfNeeded.
		string key = String.Format(kUserInstructionsKey, ProfileManager.SignedInIndex);
		
		if (!PlayerPrefs.HasKey(key)) return true;
		
		string instructions = PlayerPrefs.GetString(key);
		// The flag position is the activity value minus one. Example: stored "01000" with
		// ColorMaze (2) reads index 1, finds '1' and returns false. A missing key or a too-short
		// string counts as required.
		int index = ((int)activity) - 1;
		
		if (index < instructions.Length)
		{
			if (instructions[index] == '1') return false;
		}
		
		return true;
	}
	
	public static void InstructionsPlayed(ActivityEnum activity)
	{
		instructionsSet(activity, true);
	}
	
	public static void InstructionsReset(ActivityEnum activity)
	{
		instructionsSet(activity, false);		
	}

	static void instructionsSet(ActivityEnum activity, bool wasPlayed)
	{
		if (activity <= ActivityEnum.NONE) return;
		if (activity >= ActivityEnum.MAX) return;
			
		string key = String.Format(kUserInstructionsKey, ProfileManager.SignedInIndex);
		
		string instructions = null;
		if (!PlayerPrefs.HasKey(key))
		{
			// A new string is five '0' characters, one flag per activity.
			instructions = "00000000000000000000000000000000000000000000000000".Substring(0, 5);
		}
		else
		{
			instructions = PlayerPrefs.GetString(key);
			// Normalizes to exactly five characters: longer values are cut and shorter ones padded
			// with '0'. Example: stored "1" becomes "10000", and marking LetterMaze (3) as played
			// replaces index 2, giving "10100".
			if (instructions.Length > 5)
			{
				instructions = instructions.Substring(0, 5);
			}
		
			while (instructions.Length < 5)
			{
				instructions += "0";	
			}
		}
		
		int index = ((int)activity) - 1;
		// After normalization this always holds, since the index runs from 0 to 4 for the accepted
		// activities.
		if (index < instructions.Length)
		{
			string replaceValue = (wasPlayed)?"1":"0";
			instructions = instructions.Substring(0, index) + replaceValue + instructions.Substring(index + 1);
		}

		// Unlike the index-taking setters, this writes and saves immediately.
		PlayerPrefs.SetString(key, instructions);
        PlayerPrefs.Save();
	}
	
	public static LevelEnum ActivityLevel(int index, ActivityEnum activity)
	{
		string key = String.Format(kUserScoreKey, index, (int)activity);
		// An absent score reads as NONE (0), the lowest level.
		if (!PlayerPrefs.HasKey(key)) return LevelEnum.NONE;
		
		return (LevelEnum)PlayerPrefs.GetInt(key);
	}
	
	// sets the activity level, if it is greater than the existing level
	public static void ActivityLevelSetIfBetter(int index, ActivityEnum activity, LevelEnum level)
	{
		// Signs in if needed but still reads and writes the passed index.
		ProfileManager.SignInIfNeeded();
	
		string key = String.Format(kUserScoreKey, index, (int)activity);
		LevelEnum scoreLevel = ActivityLevel(index, activity);
	
		// The comparison uses the enum's integer order: with Copper (2) stored, Silver (3) is
		// written and Wood (1) is ignored. No Save follows.
		if (scoreLevel < level)
		{
			 PlayerPrefs.SetInt(key, (int)level);
		}
	}
}
