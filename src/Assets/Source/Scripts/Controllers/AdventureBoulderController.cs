/*
 * On Awake, gives the boulder's child mesh a texture picked at random from BoulderTextures.
 */
using UnityEngine;

public class AdventureBoulderController : MonoBehaviour
{
	public Texture2D[] BoulderTextures;

	protected Transform transformRef;
	protected Rigidbody rigidbodyRef;
	
	protected void Awake()
	{
		transformRef = transform;
		rigidbodyRef = rigidbody;

		if (BoulderTextures != null && BoulderTextures.Length > 0) {
			// Random.Range with int arguments excludes the maximum, so the index always stays
			// inside the array.
			var texture = BoulderTextures[Random.Range(0, BoulderTextures.Length)];
			var mesh = transformRef.FindChild("boulder");
			mesh.renderer.material.mainTexture = texture;
		}
	}
}
