using UnityEngine;

public class AdventureBoulderTrackTrackController : MonoBehaviour
{
	// Track piece for boulder track adventure tile.
}
