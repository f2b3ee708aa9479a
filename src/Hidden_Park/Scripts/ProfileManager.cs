/*
 * Keeps player profiles in PlayerPrefs as a profile count plus per-index keys made by formatting
 * the key templates with the profile index. Index 0 is the guest slot. It exists without any
 * stored data because the count defaults to 1. The signed-in index lives in static fields, and the
 * getters that call SignInIfNeeded sign in lazily on first use. Delete keeps indices dense by
 * moving the last profile into the freed slot. Per-profile data outside names and pictures is
 * handed to ProfileManagerExtensions on reset, clear, copy and delete.
 */
using UnityEngine;
using com.galbevex.toolkit.profiles;

namespace com.galbevex.toolkit.profiles
{
public static class ProfileManager {

	/// <summary>
	/// Pictures are saved as their int value (Default 0, Bug1..Bug21 are 1..21, Boy1..Boy5 are
	/// 22..26, Girl1..Girl5 are 27..31, MAX 32), so inserting or reordering members changes what
	/// saved profiles show.
	/// </summary>
	public enum PictureEnum
	{
		Default = 0,
		Bug1,
		Bug2,
		Bug3,
		Bug4,
		Bug5,
		Bug6,
		Bug7,
		Bug8,
		Bug9,
		Bug10,
		Bug11,
		Bug12,
		Bug13,
		Bug14,
		Bug15,
		Bug16,
		Bug17,
		Bug18,
		Bug19,
		Bug20,
		Bug21,

		Boy1,
		Boy2,
		Boy3,
		Boy4,
		Boy5,

		Girl1,
		Girl2,
		Girl3,
		Girl4,
		Girl5,

		MAX
	}


	public const int kGuestIndex = 0;
	public const string kLastSignInKey = "ProfilesLastSignIn";
	public const string kCountKey = "ProfilesCount";
	public const string kFileIdKey = "ProfilesLastFileId";
	/// <summary>
	/// Templates are filled with the profile index, so index 3 gives the key "3UserName".
	/// </summary>
	public const string kUserNameKey = "{0}UserName";
	public const string kUserPictureKey = "{0}UserPicture";
	/// <summary>
	/// Static state lasts only for the running process, so sign-in is worked out again on every
	/// launch.
	/// </summary>
	static bool isSignedIn = false;
	static int signedInIndex = kGuestIndex;


	/// <summary>
	/// After DeleteAll the count key is gone and ProfileCount falls back to 1, leaving only the
	/// guest, who is then signed in.
	/// </summary>
	public static void Reset() { // COMPLETE RESET
		ProfileManagerExtensions.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		SignIn(kGuestIndex);
	}
		
	/// <summary>
	/// Passes clearName false, so the picture and extension data are cleared but the name is kept.
	/// </summary>
	public static void Reset(int index) {
		clear(index, false);
	}
		
	/// <summary>
	/// With no stored count it starts from 1, so the first new profile gets index 1. The count is
	/// not saved here; a later Save call writes it.
	/// </summary>
	public static int New() {
		int count = ProfileCount();
		count++;
		PlayerPrefs.SetInt(kCountKey, count);
		int index = count - 1;
		return index;
	}
		
	/// <summary>
	/// Once any SignIn succeeds, isSignedIn stays true, so this decides at most once per session
	/// unless sign-in never succeeds.
	/// </summary>
	public static void SignInIfNeeded() {
		if (isSignedIn)
			return;
		if (SettingsManager.ProfilesRemember && SettingsManager.ProfilesEnabled)
			SignInLast();
		else
			SignIn(kGuestIndex);
	}

	public static int SignedInIndex {
		get {
			SignInIfNeeded();
			return signedInIndex;
		}
	}

	/// <summary>
	/// Out-of-range indices fall back to the guest. The index != guest check stops endless
	/// recursion if even index 0 were out of range.
	/// </summary>
	public static void SignIn(int index) {
		int count = ProfileCount();
		if (index < 0 || index >= count) {
			if (index != kGuestIndex)
				SignIn(kGuestIndex);
			return;
		}
			
		signedInIndex = index;
		// Records the choice for SignInLast but does not call Save.
		PlayerPrefs.SetInt(kLastSignInKey, signedInIndex);
		isSignedIn = true;
	}
		
		
	public static void SignInLast() {
		if (PlayerPrefs.HasKey(kLastSignInKey)) {
			int index = PlayerPrefs.GetInt(kLastSignInKey);
			SignIn(index);
		} else
			SignIn(kGuestIndex);
	}
		
		
	// CLEAR USER DATA
	static void clear(int index, bool clearName) {
		// Both indices are checked against the current count, so Delete must clear before it
		// lowers the count.
		int count = ProfileCount();
		if (index<0 || index>=count)
			return;
			
		string key;

		// Delete passes true to remove the name. Reset(index) passes false to keep it.
		if (clearName) {
			key = string.Format(kUserNameKey,index);
			PlayerPrefs.DeleteKey(key);
		}
			
		key = string.Format(kUserPictureKey, index);
		PlayerPrefs.DeleteKey(key);

		ProfileManagerExtensions.Clear(index, clearName);
	}
		
	// COPY USER DATA
	static void copy(int fromIndex, int toIndex) {
		// Both indices must be below the count, and the destination can never be the guest slot.
		int count = ProfileCount();
		if (fromIndex<0)
			return;
		if (fromIndex>=count)
			return;
		if (toIndex<=0)
			return;
		if (toIndex>=count)
			return;
		
		// copy picture and name
		string name = ProfileName(fromIndex);
		// ProfileNameSet and ProfilePictureSet each call PlayerPrefs.Save.
		ProfileNameSet(toIndex, name);
		var picture = ProfilePicture(fromIndex);
		ProfilePictureSet(toIndex, picture);

		// copy other stuff

		ProfileManagerExtensions.Copy(fromIndex, toIndex);
	}
		
	/// <summary>
	/// Example with count 4 (guest, 1, 2, 3), deleting 1: profile 3 is copied into 1 and then slot
	/// 3 is cleared. If 3 was signed in, sign-in moves to 1. The count becomes 3.
	/// </summary>
	public static void Delete(int index) {
		if (index == kGuestIndex)
			return; // can't ever delete "Guest"
		
		int count = ProfileCount();
		if (index<1 || index >= count)
			return;
		
		// Recorded before anything moves, so a signed-in profile that is deleted ends up as the
		// guest.
		bool deletingSignedIn = (index == signedInIndex);
		
		ProfileManagerExtensions.Delete(index);
			
		// for deleting the profile at this location, we'll move the last profile in here
		int lastIndex = count-1;
		if (lastIndex != index) { // but we only have to copy the profile if not the last one
			// now delete the one from its "old location"
			copy(lastIndex,index); // move this to there
			clear(lastIndex, true); // clear that from here
			if (lastIndex == signedInIndex)
				SignIn(index);
		} else {
			clear(index, true);
		}
			
		count--;
		PlayerPrefs.SetInt(kCountKey,count);
			
		if (deletingSignedIn)
			SignIn(kGuestIndex);
			
		PlayerPrefs.Save();
	}
		
		

	public static int ProfileCount() {
		// The default of 1 means the guest always counts as a profile.
		int count = PlayerPrefs.GetInt(kCountKey,1); // profile 0 is "Guest"
		return count;
	}

	/// <summary>
	/// Despite the constant-style name, this looks up the localized text again on every access.
	/// </summary>
	public static string kGuestName {
		get {
			return Localization.LocalizedString("(profiles)","(guest)");
		}
	}
	public static string kNoName {
		get {
			return Localization.LocalizedString("(profiles)","(no name)");
		}
	}
		
	/// <summary>
	/// A signed-in profile whose name is missing or empty is shown as the localized no-name text.
	/// </summary>
	public static string ProfileName() {
		SignInIfNeeded();
		string name = ProfileName(signedInIndex);
		if (name.Length < 1)
			return ProfileManager.kNoName;
		return name;
	}
		
	/// <summary>
	/// The guest name never comes from PlayerPrefs. A missing key yields the no-name text rather
	/// than an empty string.
	/// </summary>
	public static string ProfileName(int index) {
		if (index == kGuestIndex)
			return kGuestName;
		string key = string.Format(kUserNameKey,index);
		if (!PlayerPrefs.HasKey(key))
			return ProfileManager.kNoName;
		string name = PlayerPrefs.GetString(key).Trim();
		return name;
	}
		
		
	public static void ProfileNameSet(int index, string name) {
		
		// Trim runs before the length cut, so "  Alexander  " is stored as "Alexander". A
		// 25-character name keeps its first 20 characters. A null name throws here.
		name = name.Trim();
		
		if (name.Length > 20)
			name = name.Substring(0,20);
		// An empty name deletes the key, so reads return the no-name text.
		if (name.Length < 1)
			name = null;
			
		string key = string.Format(kUserNameKey,index);

		if (name != null)
			PlayerPrefs.SetString(key, name);
		else
			PlayerPrefs.DeleteKey(key);
		PlayerPrefs.Save();
	}
		
	/// <summary>
	/// Uses the signedInIndex field directly without SignInIfNeeded, so before sign-in it targets
	/// the guest index.
	/// </summary>
	public static void ProfileNameSet(string name) {
		ProfileNameSet(signedInIndex,name);
	}

	public static void ProfilePictureSet(int index, PictureEnum picture) {
		string key = string.Format(kUserPictureKey,index);
		PlayerPrefs.SetInt(key,(int)picture);
		PlayerPrefs.Save();
	}
		
	public static void ProfilePictureSet(PictureEnum picture) {
		ProfilePictureSet(signedInIndex,picture);
	}
		
	/// <summary>
	/// The stored int is cast back without a range check. Unknown values end up at the default case
	/// in MaterialForPicture.
	/// </summary>
	public static PictureEnum ProfilePicture(int index) {
		if (index == kGuestIndex)
			return PictureEnum.Default;
		string key = string.Format(kUserPictureKey,index);
		if (PlayerPrefs.HasKey(key))
			return (PictureEnum)PlayerPrefs.GetInt(key);
		return PictureEnum.Default;
	}
		
	public static Material ProfilePictureMaterial(int index) {
		PictureEnum picture = ProfilePicture(index);
		return MaterialForPicture(picture);
	}
		
	public static Material ProfilePictureMaterial() {
		PictureEnum picture = ProfilePicture(signedInIndex);
		return MaterialForPicture(picture);
	}
		
	/// <summary>
	/// Each case loads a Resources asset by name. Default, MAX and any unlisted value use
	/// "profile-default". A missing asset, or one that is not a Material, yields null.
	/// </summary>
	public static Material MaterialForPicture(PictureEnum picture) {
		
		switch(picture) {

		case PictureEnum.Boy1: return Resources.Load("profile-boy1") as Material;
		case PictureEnum.Boy2: return Resources.Load("profile-boy2") as Material;
		case PictureEnum.Boy3: return Resources.Load("profile-boy3") as Material;
		case PictureEnum.Boy4: return Resources.Load("profile-boy4") as Material;
		case PictureEnum.Boy5: return Resources.Load("profile-boy5") as Material;

		case PictureEnum.Girl1: return Resources.Load("profile-girl1") as Material;
		case PictureEnum.Girl2: return Resources.Load("profile-girl2") as Material;
		case PictureEnum.Girl3: return Resources.Load("profile-girl3") as Material;
		case PictureEnum.Girl4: return Resources.Load("profile-girl4") as Material;
		case PictureEnum.Girl5: return Resources.Load("profile-girl5") as Material;

		case PictureEnum.Bug1: return Resources.Load("profile-bug1") as Material;
		case PictureEnum.Bug2: return Resources.Load("profile-bug2") as Material;
		case PictureEnum.Bug3: return Resources.Load("profile-bug3") as Material;
		case PictureEnum.Bug4: return Resources.Load("profile-bug4") as Material;
		case PictureEnum.Bug5: return Resources.Load("profile-bug5") as Material;
		case PictureEnum.Bug6: return Resources.Load("profile-bug6") as Material;
		case PictureEnum.Bug7: return Resources.Load("profile-bug7") as Material;
		case PictureEnum.Bug8: return Resources.Load("profile-bug8") as Material;
		case PictureEnum.Bug9: return Resources.Load("profile-bug9") as Material;
		case PictureEnum.Bug10: return Resources.Load("profile-bug10") as Material;
		case PictureEnum.Bug11: return Resources.Load("profile-bug11") as Material;
		case PictureEnum.Bug12: return Resources.Load("profile-bug12") as Material;
		case PictureEnum.Bug13: return Resources.Load("profile-bug13") as Material;
		case PictureEnum.Bug14: return Resources.Load("profile-bug14") as Material;
		case PictureEnum.Bug15: return Resources.Load("profile-bug15") as Material;
		case PictureEnum.Bug16: return Resources.Load("profile-bug16") as Material;
		case PictureEnum.Bug17: return Resources.Load("profile-bug17") as Material;
		case PictureEnum.Bug18: return Resources.Load("profile-bug18") as Material;
		case PictureEnum.Bug19: return Resources.Load("profile-bug19") as Material;
		case PictureEnum.Bug20: return Resources.Load("profile-bug20") as Material;
		case PictureEnum.Bug21: return Resources.Load("profile-bug21") as Material;

		default: return Resources.Load("profile-default") as Material;
		}
	}
		
		
		
	#region Generic BOOL Value Routines
	/// <summary>
	/// keyFormat needs a {0} placeholder, so "{0}Sound" for user 2 reads "2Sound". Any nonzero
	/// stored int counts as true.
	/// </summary>
	public static bool ProfileBoolValueGet(int userIndex, string keyFormat, bool defaultValue) {
		string key = string.Format(keyFormat,userIndex);
		if (!PlayerPrefs.HasKey(key))
			return defaultValue;
		int v = PlayerPrefs.GetInt(key);
		return (v!=0);
	}
	public static bool ProfileBoolValueGet(string keyFormat, bool defaultValue) {
		return ProfileBoolValueGet(signedInIndex,keyFormat,defaultValue);
	}
	/// <summary>
	/// Stored as 1 or 0 and saved at once.
	/// </summary>
	public static void ProfileBoolValueSet(int userIndex, string keyFormat, bool v) {
		string key = string.Format(keyFormat,userIndex);
		PlayerPrefs.SetInt(key, (v ? 1 : 0));
		PlayerPrefs.Save();
	}
	public static void ProfileBoolValueSet(string keyFormat, bool v) {
		ProfileBoolValueSet(signedInIndex,keyFormat,v);
	}
	#endregion
		
		

}
}
