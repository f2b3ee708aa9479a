/*
 * Plays the fly clip looping at double speed when flying starts, and lets it finish its current
 * cycle when flying stops.
 */
using UnityEngine;

public class DragonflyController : FlyingBugController
{
  protected bool isFlying;

  public override bool IsFlying
  {
    get
    {
      return isFlying;
    }

    set
    {
      if (isFlying == value) { return; }
      isFlying = value;

      if (isFlying)
      {
        animation["DragonflyFly"].wrapMode = WrapMode.Loop;
        animation.Play("DragonflyFly");
        animation["DragonflyFly"].speed = 2.0f;
      }
      else
      {
        // Switching to Once instead of stopping lets the current wing cycle play out before the
        // clip ends.
        animation["DragonflyFly"].wrapMode = WrapMode.Once;
      }
    }
  }
}
