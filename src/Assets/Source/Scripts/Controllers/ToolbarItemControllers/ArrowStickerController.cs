/*
 * Calls OnHit with any ActorController it touches, and does nothing when no handler is set.
 */
using UnityEngine;

public class ArrowStickerController : MonoBehaviour
{
	public System.Action<ArrowStickerController, ActorController> OnHit;
	
	private void OnTriggerEnter(Collider other)
	{
		if (OnHit != null) {
			var actor = other.GetComponent<ActorController>();
			if (actor != null) {
				OnHit(this, actor);
			}
		}
	}
}
