/*
 * Passes this object's "became invisible" event on to the parent block, so a dropping block is
 * deactivated once out of view.
 */
using UnityEngine;

public class ColorMazeBlockVisibilityController : MonoBehaviour
{
    public ColorMazeBlockController Block;

    private void Awake()
    {
        Block = transform.parent.GetComponent<ColorMazeBlockController>();
    }

    private void OnBecameInvisible()
    {
        Block.DestroyBlockIfDropped();
    }
}
