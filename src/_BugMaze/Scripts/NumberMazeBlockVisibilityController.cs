/*
 * Lets the parent block decide on destruction once no camera renders this object.
 */
using UnityEngine;

public class NumberMazeBlockVisibilityController : MonoBehaviour {
    public NumberMazeBlockController Block;

    void Awake()
    {
        // Replaces any Inspector-assigned value at startup.
        Block = transform.parent.GetComponent<NumberMazeBlockController>();
    }

    void OnBecameInvisible()
    {
        Block.DestroyBlockIfDropped();
    }
}
