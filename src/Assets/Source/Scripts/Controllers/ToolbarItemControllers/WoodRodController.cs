/*
 * Places and stretches a rod between two local points: it is centered at their midpoint, rotated
 * to their direction and scaled to their distance with a fixed height of 32 units.
 */
using UnityEngine;

public class WoodRodController : MonoBehaviour
{
	private const float kTextureLength = 1000.0f;
	private const float kTextureHeight = 32.0f;
	
	public void ConnectLocal(Vector3 position1, Vector3 position2)
	{
		var direction = position2 - position1;
		var length = direction.magnitude;
		
		var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		
		var middle = (position1 + position2) * 0.5f;

		transform.localPosition = middle;
		transform.eulerAngles = new Vector3(0, 0, angle);
		
		transform.localScale = new Vector3(length, kTextureHeight, 1);

	}
}
