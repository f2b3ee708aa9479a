/*
 * Stores user settings in Unity PlayerPrefs through small typed helpers that keep booleans as 0/1
 * ints, plus floats, strings and a tick-count timestamp. Each public property reads its key with a
 * default for when the key is missing, and writes straight back. Only Language and
 * IntroductionPlayedRecently flush to disk at once through SaveImmediately. The PlaySetting
 * members expose the music and vibration toggles by index for menu lists. Setting
 * PlayBackgroundMusic also starts or stops the MusicManager, and Reset reapplies that after
 * ProfileManager.Reset while keeping the device frame rate across the reset.
 */
using UnityEngine;
using System;
using com.galbevex.toolkit.profiles;

public static class SettingsManager
{
	/// <summary>
	/// A null language means automatic; the Language getter also returns null for an empty stored
	/// value.
	/// </summary>
	public const string kLanguageAutomatic = null;
	
	const string KEY_LANGUAGE = "Language";
	const string DEFAULT_LANGUAGE = null;
	
    public enum QualitySettingEnum
    { 
		Auto=0, 
		Good=1, 
		Better=2, 
		Best=3, 
		UninitializedSetting = 4 // used in the settings before it is initialized
	}
    
	const string KEY_QUALITY = "Quality"; 
	const int DEFAULT_QUALITY = (int)QualitySettingEnum.Auto;

	const string KEY_QUALITY_FRAMERATE = "QualityFrameRate"; 

    const string KEY_PLAY_BACKGROUND_MUSIC = "PlayBackgroundMusic"; 
	const bool DEFAULT_PLAY_BACKGROUND_MUSIC = true;

    const string KEY_PLAY_VIBRATION = "EnableVibration"; 
	const bool DEFAULT_PLAY_VIBRATION = true;
	
	const string KEY_PROFILES_ENABLED = "ProfilesEnabled"; 
	const bool DEFAULT_PROFILES_ENABLED = false;

	const string KEY_PROFILES_ADMIN = "ProfilesAdmin"; 
	const bool DEFAULT_PROFILES_ADMIN = true;

	const string KEY_PROFILES_REMEMBER = "ProfilesRemember"; 
	const bool DEFAULT_PROFILES_REMEMBER = true;
	
	
	/// <summary>
	/// Must match the cases in PlaySettingName, PlaySettingValueGet and PlaySettingValueSet; an
	/// index outside 0 to 1 gives a null name, reads as true and is ignored on set.
	/// </summary>
	public static int PlaySettingCount
	{
		get {
			return 2;
		}
	}
	
	public static string PlaySettingName(int index)
	{
		switch (index)
		{
			case 0 : return "Play Background Music";
			case 1 : return "Enable Vibration";
			default : return null;
		}
	}
	
	public static bool PlaySettingValueGet(int index)
	{
		switch (index)
		{
			case 0 : return SettingsManager.PlayBackgroundMusic;
			case 1 : return SettingsManager.EnableVibration;
			default : return true;
		}
	}
	
	public static void PlaySettingValueSet(int index, bool value)
	{
		switch (index)
		{
			case 0 : SettingsManager.PlayBackgroundMusic = value; break;
			case 1 : SettingsManager.EnableVibration = value; break;
		}	
	}

	

	/// <summary>
	/// After the reset, assigning PlayBackgroundMusic to itself reads the stored flag and runs its
	/// setter, so the music player is brought in line with it.
	/// </summary>
	public static void Reset()
	{
		float frameRate = QualityController.DeviceFrameRate;
		
		ProfileManager.Reset();

		// Restore the right value for frame rate, because it needed to be read before the reset
		QualityController.Invalidate();
		QualityController.DeviceFrameRate = frameRate;
        
        // fix up the music
        PlayBackgroundMusic = PlayBackgroundMusic;
	}
	
	static void setProperty(string propertyName, bool propertyValue)
	{
		PlayerPrefs.SetInt(propertyName, propertyValue?1:0);
	}
	
	/// <summary>
	/// Any nonzero stored int reads as true, and a missing key falls back to the default encoded as
	/// 1 or 0.
	/// </summary>
	static bool getProperty(string propertyName, bool defaultPropertyValue)
	{
		int testValue = PlayerPrefs.GetInt(propertyName, defaultPropertyValue?1:0);
		return (testValue == 0)?false:true;
	}

	static void setIntProperty(string propertyName, int propertyValue)
	{
		PlayerPrefs.SetInt(propertyName, propertyValue);
	}
	
	static int getIntProperty(string propertyName, int defaultPropertyValue)
	{
		return PlayerPrefs.GetInt(propertyName, defaultPropertyValue);
	}

	static void setFloatProperty(string propertyName, float propertyValue)
	{
		PlayerPrefs.SetFloat(propertyName, propertyValue);
	}
	
	static float getFloatProperty(string propertyName, float defaultPropertyValue)
	{
		return PlayerPrefs.GetFloat(propertyName, defaultPropertyValue);
	}


	static void setStringProperty(string propertyName, string propertyValue)
	{
		PlayerPrefs.SetString(propertyName, propertyValue);
	}
	
	static string getStringProperty(string propertyName, string defaultPropertyValue)
	{
		return PlayerPrefs.GetString(propertyName, defaultPropertyValue);
	}

    
    public static string Language
    {
        get
		{ 
			string result = getStringProperty(KEY_LANGUAGE, DEFAULT_LANGUAGE);
			// An empty stored string is reported as null, the automatic language.
			if (result == string.Empty)
			{
				result = null;
			}
			return result;
		}
		set
		{
			// Only the listed two-letter codes, compared case-insensitively, are kept in their
			// original casing; anything else, such as "pl" or "en-US", stores null, meaning
			// automatic.
			string languageValue = null;
			if (value != null)
			{
				if (value.ToLower() == "da") { languageValue = value; }
				if (value.ToLower() == "de") { languageValue = value; }
				if (value.ToLower() == "en") { languageValue = value; }
				if (value.ToLower() == "es") { languageValue = value; }
				if (value.ToLower() == "fr") { languageValue = value; }
				if (value.ToLower() == "it") { languageValue = value; }
				if (value.ToLower() == "ja") { languageValue = value; }
				if (value.ToLower() == "ko") { languageValue = value; }
				if (value.ToLower() == "nl") { languageValue = value; }
				if (value.ToLower() == "pt") { languageValue = value; }
				if (value.ToLower() == "ru") { languageValue = value; }
				if (value.ToLower() == "sv") { languageValue = value; }
				if (value.ToLower() == "zh") { languageValue = value; }
			}
			setStringProperty(KEY_LANGUAGE, languageValue);
			SaveImmediately();
		}
	}
    
    public static QualitySettingEnum QualitySetting
    {
        get
		{ 
			// The cast does no range check, so a stored 7 comes back as an unnamed enum value.
			return (QualitySettingEnum)getIntProperty(KEY_QUALITY, DEFAULT_QUALITY); 
		}
		set
		{
			setIntProperty(KEY_QUALITY, (int)value); 
		}
	}
    
    public static float QualityFrameRate
    {
        get
		{ 
			// Returns 0 when no frame rate has been stored.
			return getFloatProperty(KEY_QUALITY_FRAMERATE, 0f);
		}
		set
		{
			setFloatProperty(KEY_QUALITY_FRAMERATE, value); 
		}
	}
	

    public static bool PlayBackgroundMusic
    {
        get
		{ 
			return getProperty(KEY_PLAY_BACKGROUND_MUSIC, DEFAULT_PLAY_BACKGROUND_MUSIC); 
		}
		set
		{
			setProperty(KEY_PLAY_BACKGROUND_MUSIC, value); 
			// With no manager, only the preference changes. With no active track, true starts the
			// start track. With a track playing, false stops it. The other two combinations do
			// nothing.
			MusicManager manager = MusicManager.Manager;
			if (manager != null)
			{
				if (manager.ActiveTrackName == null)
				{
					if (value) manager.ChangeTrack(MusicManager.StyleEnum.StartTrack);
				}
				else
				{
					if (!value) manager.Stop();
				}
			}
		}
	}

    public static bool EnableVibration
    {
        get
		{ 
			return getProperty(KEY_PLAY_VIBRATION, DEFAULT_PLAY_VIBRATION); 
		}
		set
		{
			setProperty(KEY_PLAY_VIBRATION, value); 
		}
	}

    public static bool ProfilesEnabled
    {
        get
		{ 
			return getProperty(KEY_PROFILES_ENABLED, DEFAULT_PROFILES_ENABLED); 
		}
		set
		{
			setProperty(KEY_PROFILES_ENABLED, value); 
		}
	}

    public static bool ProfilesAdmin
    {
        get
		{ 
			return getProperty(KEY_PROFILES_ADMIN, DEFAULT_PROFILES_ADMIN); 
		}
		set
		{
			setProperty(KEY_PROFILES_ADMIN, value); 
		}
	}

    public static bool ProfilesRemember
    {
        get
		{ 
			return getProperty(KEY_PROFILES_REMEMBER, DEFAULT_PROFILES_REMEMBER); 
		}
		set
		{
			setProperty(KEY_PROFILES_REMEMBER, value); 
		}
	}
	
	public static void SaveImmediately()
	{
		PlayerPrefs.Save();
	}
	
	const string KEY_INTRODUCTION_LAST_PLAYED 	= "IntroLP";
	
	private static string encodeDateTime(DateTime dateTime)
	{
	   // The ticks are written as a decimal string so that decodeDateTime can parse them back.
	   return dateTime.Ticks.ToString();
	}

	private static DateTime decodeDateTime(string encodedDateTime)
	{
		long ticks = 0;
		if (!long.TryParse(encodedDateTime, out ticks))
		{
			// invalid string to decode, so just return "now"
			// this amounts to invalidating the last played setting
			return DateTime.Now;
		}
		
		return new DateTime(ticks);
	}
	
	/// <summary>
	/// 12 hours, or 43200 seconds.
	/// </summary>
	public const float kMinSecondsBetweenAppIntroductions = 12 * 60 * 60;
	public static bool IntroductionPlayedRecently
	{
		get
		{
			if (!PlayerPrefs.HasKey(KEY_INTRODUCTION_LAST_PLAYED))
			{
				return false;
			}
			DateTime timeLastShown = decodeDateTime(PlayerPrefs.GetString(KEY_INTRODUCTION_LAST_PLAYED));
			// A stored time later than now gives a negative span, so it also counts as recent.
			TimeSpan elapsedTime = DateTime.Now - timeLastShown;
			// For example, a timestamp from 11 hours ago gives 39600 seconds, which is under
			// 43200, so this returns true.
			return elapsedTime.TotalSeconds < kMinSecondsBetweenAppIntroductions;
		}
		set
		{
			// True stamps the current time. False deletes the key, so the getter returns false
			// until the next stamp.
			if (value)
				PlayerPrefs.SetString(KEY_INTRODUCTION_LAST_PLAYED, encodeDateTime(DateTime.Now));
			else
				PlayerPrefs.DeleteKey(KEY_INTRODUCTION_LAST_PLAYED);
			SaveImmediately();
		}
	}
}
