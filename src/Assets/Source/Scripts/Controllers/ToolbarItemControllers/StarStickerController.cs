/*
 * Reports trigger contacts with ActorController objects through OnHit, passing itself and the
 * actor, and ignores all other colliders.
 */
using UnityEngine;

public class StarStickerController : MonoBehaviour
{
	public System.Action<StarStickerController, ActorController> OnHit;
	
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
