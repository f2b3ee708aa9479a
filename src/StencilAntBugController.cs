/*
 * Adds to AntController a way to put a given texture on the material of the child named Body.
 */
using UnityEngine;

public class StencilAntBugController : AntController, IStencilBug {
	public void UVMap(Texture2D texture) {
		Transform bodyTransfrom = transform.FindChild("Body");
		bodyTransfrom.renderer.material.mainTexture = texture;
	}
}
