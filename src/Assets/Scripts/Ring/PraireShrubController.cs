/*
 * On Awake, each child sprite named "Wheat" has a 15% chance of being destroyed. Otherwise it is
 * moved to local z -25 and tilted by up to 15 degrees either way. Other sprites are left
 * unchanged.
 */
using UnityEngine;

public class PraireShrubController : MonoBehaviour {

	//-----------------------------------------------------
	// Init
	//-----------------------------------------------------
	void Awake() 
	{
		tk2dSprite[] sprites = GetComponentsInChildren<tk2dSprite>();
		
		for (int i = 0; i < sprites.Length; i++)
		{
			if (sprites[i].name == "Wheat")
			{
				if (Random.value < 0.15f)
				{
					Destroy(sprites[i].gameObject);
				}
				else
				{
					Vector3 localPosition = sprites[i].transform.localPosition;
					sprites[i].transform.localPosition = new Vector3(localPosition.x, localPosition.y, -25);
					sprites[i].transform.Rotate(0, 0, Random.Range(-15f,  15f));
				}
			}
		}
	}
}
