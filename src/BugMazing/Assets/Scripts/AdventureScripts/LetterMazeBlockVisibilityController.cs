/*
 * Hides the parent maze block once this object's renderer is no longer seen by any camera, but
 * only after that block has started dropping.
 */
using UnityEngine;

public class LetterMazeBlockVisibilityController : MonoBehaviour
{
    public LetterMazeBlockController Block;

    private void Awake()
    {
        // Replaces any Block set in the inspector with the controller on the parent object.
        Block = transform.parent.GetComponent<LetterMazeBlockController>();
    }

    private void OnBecameInvisible()
    {
        Block.DestroyBlockIfDropped();
    }
}
