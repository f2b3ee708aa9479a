using UnityEngine;
using com.galbevex.toolkit.profiles;

// The application's state: the adventure being played, and the signed in player's records.
public static class BugMazing
{
	private static Adventure adventure = null;

	// the adventure planned in Main, played by the activity's scene
	public static Adventure Adventure
	{
		get { return adventure; }
		set { adventure = value; }
	}

	// the highest level the player has won a coin at in the activity (NONE before any)
	public static LevelEnum ActivityLevel(ActivityEnum activity)
	{
		return ProfileManagerExtensions.ActivityLevel(ProfileManager.SignedInIndex, activity);
	}

	public static void RecordActivityLevel(ActivityEnum activity, LevelEnum level)
	{
		ProfileManagerExtensions.ActivityLevelSetIfBetter(ProfileManager.SignedInIndex, activity, level);
		PlayerPrefs.Save();
	}

	public static void RecordAwardedCoin(bool isAdventure, LevelEnum level)
	{
		int index = ProfileManager.SignedInIndex;
		string coins = ProfileManagerExtensions.ProfileCoinsAwarded(index);
		ProfileManagerExtensions.ProfileCoinsAwardedSet(index, coins + CoinController.HashEncode(level, isAdventure));
		PlayerPrefs.Save();
	}

	public static void RecordAwardedJewel(char hashCode)
	{
		string jewels = ProfileManagerExtensions.ProfileJewelsAwarded();
		ProfileManagerExtensions.ProfileJewelsAwardedSet(jewels + hashCode);
	}

	public static bool HasPlayedTutorialHelp
	{
		get { return ProfileManager.ProfileBoolValueGet(ProfileManager.SignedInIndex, ProfileManagerExtensions.kHasPlayedTutorialHelp, false); }
		set { ProfileManager.ProfileBoolValueSet(ProfileManager.SignedInIndex, ProfileManagerExtensions.kHasPlayedTutorialHelp, value); }
	}

	public static bool HasPlayedBeesEyeHelp
	{
		get { return ProfileManager.ProfileBoolValueGet(ProfileManager.SignedInIndex, ProfileManagerExtensions.kHasPlayedBeesEyeHelp, false); }
		set { ProfileManager.ProfileBoolValueSet(ProfileManager.SignedInIndex, ProfileManagerExtensions.kHasPlayedBeesEyeHelp, value); }
	}
}
