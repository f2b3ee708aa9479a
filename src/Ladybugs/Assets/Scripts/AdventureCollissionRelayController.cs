/*
 * Forwards each trigger entry on this object to the OnTriggerEnter of the listener component on
 * the assigned Listener object, when that component exists.
 */
using UnityEngine;

public class AdventureCollissionRelayController : MonoBehaviour
{
	public GameObject Listener;
	AdventureCollissionListenerController listener;

	void Awake()
	{
		if(Listener != null) {
			listener = Listener.GetComponent(typeof(AdventureCollissionListenerController)) as AdventureCollissionListenerController;
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if(listener != null) {
			listener.OnTriggerEnter(other);
		}
	}
}
