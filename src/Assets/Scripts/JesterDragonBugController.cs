/*
 * Makes a bug blink its two eyes at random by fading the _Cutoff value of each eye's material. It
 * also starts or stops the fly clip from the flying flag. The blink loop starts on each enable and
 * runs until the object is disabled.
 */
using UnityEngine;
using System.Collections;

public class JesterDragonBugController : FlyingBugController
{
  public Transform EyeLeft;
  public Transform EyeRight;

  protected bool isFlying;
  protected Material eyeLeftMaterial;
  protected Material eyeRightMaterial;

  public void Awake()
  {
    base.Awake();

    // Reading renderer.material gives this object its own material copy, so changes to the cutoff
    // affect only this bug.
    eyeLeftMaterial = EyeLeft.renderer.material;
    eyeLeftMaterial.SetFloat("_Cutoff", 1f);
    eyeRightMaterial = EyeRight.renderer.material;
    eyeRightMaterial.SetFloat("_Cutoff", 1f);
  }

  public void OnEnable()
  {
    base.OnEnable();
    StartCoroutine(blink());
  }

  IEnumerator blinkEye(Material mat, float closeDuration)
  {
    float time = 0f;
    while (time < 1f)
    {
      // The cutoff falls from 1 to 0 over 0.25 s, holds for closeDuration, then rises back to 1
      // over 0.25 s.
      time = Mathf.Clamp01(time + Time.deltaTime / 0.25f);
      mat.SetFloat("_Cutoff", 1f - time);
      yield return null;
    }

    yield return new WaitForSeconds(closeDuration);

    time = 0f;
    while (time < 1f)
    {
      time = Mathf.Clamp01(time + Time.deltaTime / 0.25f);
      mat.SetFloat("_Cutoff", time);
      yield return null;
    }
  }

  IEnumerator blink()
  {
    while (true)
    {
      float closeDuration = Random.Range(0.1f, 0.4f);
      float randomValue = Random.value;
      // A blink is both eyes 60% of the time, left only 20% and right only 20%. In the both-eyes
      // case the left blink runs alongside, and since both use the same timing they end together.
      if (randomValue < 0.6f)
      {
        StartCoroutine(blinkEye(eyeLeftMaterial, closeDuration));
        yield return StartCoroutine(blinkEye(eyeRightMaterial, closeDuration));
      }
      else if (randomValue < 0.8f)
      {
        yield return StartCoroutine(blinkEye(eyeLeftMaterial, closeDuration));
      }
      else
      {
        yield return StartCoroutine(blinkEye(eyeRightMaterial, closeDuration));
      }

      // The next blink comes 0.5 to 2 s after this one ends.
      float delay = Random.Range(0.5f, 2f);
      yield return new WaitForSeconds(delay);
    }
  }

  public override bool IsFlying
  {
    set
    {
      if (isFlying == value) { return; }
      isFlying = value;

      if (isFlying)
      {
        animation.Play("DragonflyFly");
        animation["DragonflyFly"].speed = 2.0f;
      }
      else
      {
        animation.Stop("DragonflyFly");
      }
    }

    get
    {
      return isFlying;
    }
  }
}
