/*
 * Relays trigger enter and exit events to the listening transition, but only for a collider named
 * "Bug" that carries an ActorController; everything else is ignored.
 */
using UnityEngine;

public class AdventureTransitionColliderController : MonoBehaviour
{
    public AdventureTransitionController Listener;

    private void OnTriggerEnter(Collider other)
    {
        if (other.name != "Bug") return;
        ActorController actor = other.GetComponent<ActorController>();
        if (actor == null) return;
        Listener.OnTriggerEnter(other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.name != "Bug") return;
        ActorController actor = other.GetComponent<ActorController>();
        if (actor == null) return;
        Listener.OnTriggerExit(other);
    }
}
