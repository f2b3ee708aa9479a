// Stand-in for 2D Toolkit's tk2dBaseSprite: a sprite showing one of its collection's sprites, flippable and tinted; draws nothing.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	private static tk2dSpriteCollectionData sharedCollection;

	public tk2dSpriteCollectionData Collection;
	public int spriteId;
	public bool FlipX;
	public bool FlipY;
	public Color color = Color.white;

	public int GetSpriteIdByName(string name) { return CurrentCollection.GetSpriteIdByName(name); }

	/// <summary>
	/// Only sets the id; the tk2d sprite also rebuilds its mesh when the id changes.
	/// </summary>
	public void SetSprite(string spriteName) { spriteId = GetSpriteIdByName(spriteName); }

	public void SetSprite(int newSpriteId) { spriteId = newSpriteId; }

	// local bounds: a unit square about the sprite's origin
	public Bounds GetBounds() { return new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)); }

	// sprites without a collection of their own share one
	private tk2dSpriteCollectionData CurrentCollection
	{
		get
		{
			if (Collection != null) return Collection;
			if (sharedCollection == null) sharedCollection = Host.Prefab("tk2dSpriteCollectionData").AddComponent<tk2dSpriteCollectionData>();
			return sharedCollection;
		}
	}
}
