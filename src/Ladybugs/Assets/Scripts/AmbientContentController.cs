using UnityEngine;

/// <summary>
/// Ambient content (bugs that live in a tile's environment), added to a tile by its AmbientController.
/// </summary>
public class AmbientContentController : MonoBehaviour {

	/// <summary>
	/// Places the content over the tile it lives in.
	/// </summary>
	/// <param name="tileController">Tile controller.</param>
	public void Initialize(AdventureTileController tileController) {
		Vector3 position = tileController.Center;
		position.z = transform.position.z;
		transform.position = position;
	}
}
