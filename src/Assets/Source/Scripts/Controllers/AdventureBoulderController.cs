using UnityEngine;

public class AdventureBoulderController : MonoBehaviour
{
	public Texture2D[] BoulderTextures;

	protected Transform transfromRef;
	protected Rigidbody rigidbodyRef;
	
	protected void Awake()
	{
		transfromRef = transform;
		rigidbodyRef = rigidbody;

		if (BoulderTextures != null && BoulderTextures.Length > 0) {
			var texture = BoulderTextures[Random.Range(0, BoulderTextures.Length)];
			var mesh = transfromRef.FindChild("boulder");
			mesh.renderer.material.mainTexture = texture;
		}
	}
}
