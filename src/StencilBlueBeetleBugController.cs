/*
 * Adds to BlueBeetleController a way to put a given texture on the material of the child named
 * Body.
 */
using UnityEngine;

public class StencilBlueBeetleBugController : BlueBeetleController, IStencilBug {
	public void UVMap(Texture2D texture) {
		Transform bodyTransfrom = transform.FindChild("Body");
		bodyTransfrom.renderer.material.mainTexture = texture;
	}
}
