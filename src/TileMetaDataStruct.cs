using System;

public struct TileMetaDataStruct
{
	public TileIdEnum Id;
	public TileIdEnum ClassificationId;		// tiles of one classification share its AllowableCount
	public int AllowableCount;				// times the tile may appear in one adventure
	public LevelEnum MinLevel;
	public bool IsFinish;
	public bool AllowTurn;					// may be entered and left by sides that are not opposite
	public bool AllowStart;
	public MusicManager.StyleEnum? PreferredMusicTrack;
	public string Name;						// the tile's class, also its prefab in Resources
	public string Tag;
	public float Weight;

	public TileMetaDataStruct(TileIdEnum id, TileIdEnum classificationId, int allowableCount, LevelEnum minLevel, bool isFinish, bool allowTurn, bool allowStart, string musicStyleName)
	{
		Id = id;
		ClassificationId = classificationId;
		AllowableCount = allowableCount;
		MinLevel = minLevel;
		IsFinish = isFinish;
		AllowTurn = allowTurn;
		AllowStart = allowStart;
		PreferredMusicTrack = null;
		if (musicStyleName != null)
		{
			PreferredMusicTrack = (MusicManager.StyleEnum)Enum.Parse(typeof(MusicManager.StyleEnum), musicStyleName);
		}
		Name = null;
		Tag = null;
		Weight = 0f;
	}

	public TileMetaDataStruct(TileIdEnum id, TileIdEnum classificationId, int allowableCount, LevelEnum minLevel, bool isFinish, bool allowTurn, bool allowStart)
		: this(id, classificationId, allowableCount, minLevel, isFinish, allowTurn, allowStart, null)
	{
	}

	public TileMetaDataStruct(TileIdEnum id, TileIdEnum classificationId, int allowableCount, LevelEnum minLevel)
		: this(id, classificationId, allowableCount, minLevel, false, true, true, null)
	{
	}
}
