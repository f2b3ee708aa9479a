/*
 * Contract for objects that map UV coordinates onto a given texture.
 */
using UnityEngine;
using Vectrosity;

public interface IStencilBug
{
	void UVMap(Texture2D texture);
}
