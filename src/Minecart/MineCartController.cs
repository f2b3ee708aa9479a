/*
 * Sets facingAngle to zero before the base BugController setup runs.
 */
using UnityEngine;

public class MineCartController : BugController
{
    public void Awake()
    {
        facingAngle = 0.0f;
        base.Awake();
    }
}
