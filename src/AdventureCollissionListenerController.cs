/*
 * Contract for objects that react when a Unity trigger collider is entered.
 */
using UnityEngine;

public interface AdventureCollissionListenerController
{
	void OnTriggerEnter(Collider other);
}
