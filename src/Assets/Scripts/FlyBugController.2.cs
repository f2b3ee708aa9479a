/*
 * Flaps two wing transforms with a per-frame coroutine while the bug flies. The IsFlying setter
 * starts the coroutine, and clearing the flag ends it, which then leaves the wings in a rest pose.
 * The coroutine itself sets the flag, so a second start is ignored.
 */
using UnityEngine;
using System.Collections;

public class FlyBugController : FlyingBugController
{
  public bool DefaultIsFlying;
  public Transform wingLeft;
  public Transform wingRight;

  private bool isFlying;
  private int flapIndex;
  private int flapDirection = 1;

  protected void Awake()
  {
    facingAngle = -90.0f;
    base.Awake();
    IsFlying = DefaultIsFlying;
  }

  protected void OnEnable()
  {
    base.OnEnable();
    // The setter ignores unchanged values, so the flag is cleared first to force a new flap
    // coroutine when the component is enabled again.
    if (isFlying)
    {
      isFlying = false;
      IsFlying = true;
    }
  }

  IEnumerator fly()
  {
    if (isFlying) { yield break; }

    isFlying = true;

    flapIndex = 0;
    flapDirection = 1;

    Vector3 leftEulerAngles = wingLeft.eulerAngles;
    Vector3 rightEulerAngles = wingRight.eulerAngles;

    while (isFlying)
    {
      // A zero time scale skips the flap, so the wings freeze while paused.
      if (Time.timeScale != 0.0f)
      {
        // The index goes 0,1,2,3,4,3,2,… so the angle runs between 0 and 25 degrees; for example,
        // index 4 gives 20 plus up to 5 of jitter.
        float flapOffset = ((float)(flapIndex * 5)) + (Random.value * 5.0f);
        leftEulerAngles.z = -flapOffset;
        wingLeft.localEulerAngles = leftEulerAngles;
        rightEulerAngles.z = flapOffset;
        wingRight.localEulerAngles = rightEulerAngles;

        flapIndex += flapDirection;
        if (flapIndex <= 0)
        {
          flapDirection = 1;
        }
        if (flapIndex >= 4)
        {
          flapDirection = -1;
        }
      }
      // Skipping the yield once flying stops sets the rest pose in the same frame.
      if (isFlying)
      {
        yield return null;
      }
    }

    wingLeft.localEulerAngles = new Vector3(0, 0, -5);
    wingRight.localEulerAngles = new Vector3(0, 0, 5);
  }

  public override bool IsFlying
  {
    set
    {
      if (isFlying == value) { return; }
      
      if (value)
      {
        StartCoroutine(fly());
      }
      else
      {
        isFlying = false;
      }
    }

    get
    {
      return isFlying;
    }
  }
}
