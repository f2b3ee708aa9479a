// Stand-in for 2D Toolkit's tk2dSpriteCollectionData: a collection's sprite names; a sprite's id is its index here.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
	// id 0 is no sprite; a name asked for the first time is added, so ids stay stable
	public List<string> spriteNames = new List<string> { "" };

	public int GetSpriteIdByName(string name)
	{
		int id = spriteNames.IndexOf(name);
		if (id < 0)
		{
			// Unlike tk2d, an unknown name is added here rather than reported.
			spriteNames.Add(name);
			id = spriteNames.Count - 1;
		}
		return id;
	}
}
