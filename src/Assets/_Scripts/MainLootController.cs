using UnityEngine;

// The Main scene's loot area (the protect card and the allowable area), shown while the hero bug is changed.
public class MainLootController : MonoBehaviour
{
}
