using System;
using System.Collections.Generic;
using com.galbevex.toolkit.profiles;

// The tiles the signed in player has played lately, kept in the profile's tile history.
public static class TileHistoryController
{
	private const int kHistoryLength = 16;			// about two adventures
	private const char kSeparator = ',';

	private static List<TileIdEnum> history = null;
	private static int historyProfileIndex = -1;			// the profile the history was loaded for

	public static void RecordTilePlayed(TileIdEnum tileId)
	{
		load();

		history.Add(tileId);
		// Keeps the latest 16 plays: the 17th pushes out the oldest.
		if (history.Count > kHistoryLength)
		{
			history.RemoveAt(0);
		}

		string[] ids = new string[history.Count];
		for (int i = 0; i < ids.Length; i++)
		{
			ids[i] = ((int)history[i]).ToString();
		}
		ProfileManagerExtensions.ProfileTileHistorySet(String.Join(kSeparator.ToString(), ids));
	}

	// 0 for a tile not played lately, up to 1 for each time it was, the latest counting most
	public static float TileHistoryWeight(TileIdEnum tileId)
	{
		load();

		float weight = 0f;
		for (int i = 0; i < history.Count; i++)
		{
			if (history[i] == tileId)
			{
				// Later plays weigh more: of 4 entries, index 3 adds 1 and index 0 adds 0.25, so a
				// repeated tile can total over 1.
				weight += (float)(i + 1) / history.Count;
			}
		}
		return weight;
	}

	// forgets the loaded history, so that it is read again from the profile (after its history was cleared or copied)
	public static void Unload()
	{
		history = null;
	}

	private static void load()
	{
		// Reloads when a different profile is signed in, so each player's own history is weighed.
		if (history != null && historyProfileIndex == ProfileManager.SignedInIndex) return;

		historyProfileIndex = ProfileManager.SignedInIndex;
		history = new List<TileIdEnum>();
		string stored = ProfileManagerExtensions.ProfileTileHistory();
		foreach (string id in stored.Split(new char[] { kSeparator }, StringSplitOptions.RemoveEmptyEntries))
		{
			history.Add((TileIdEnum)int.Parse(id));
		}
	}
}
