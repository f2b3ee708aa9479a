/*
 * Drives a walking child ladybug: optional antenna twitching, a cry particle effect and random
 * voice responses. The IsSensing setter starts the antenna coroutine, and clearing the flag makes
 * it stop within a frame.
 */
using UnityEngine;
using System.Collections;

public class KidLadybugController : WalkingBugController
{
  private const string kSenseActionName = "Sense";

  public bool EnableSensing = false;
  public GameObject AntennaLeft;
  public GameObject AntennaRight;
  public ParticleEmitter CryParticle;

  public AudioSource[] AudioGibberish;
  public AudioSource[] AudioMama;
  public AudioSource[] AudioLaugh;
  public AudioSource[] AudioCry;

  private bool isSensing;
  private bool isCrying;

  public void Awake()
  {
    // The walk clip name and speed are set before base.Awake so they are in place when it runs.
    walkAnimationName = animation.clip.name;
    walkSpeedFactor = 2.0f;
    base.Awake();

    // The field is set to the opposite value so the setter below does not return early and starts
    // sensing if that is enabled.
    isSensing = !EnableSensing;
    IsSensing = EnableSensing;
  }

  private void OnEnable()
  {
    base.OnEnable();
    if (isSensing)
    {
      // Clearing the flag first makes the setter start a new antenna coroutine after the component
      // is enabled again.
      isSensing = false;
      IsSensing = true;
    }
  }

  public bool IsCrying
  {
    set
    {
      isCrying = value;
      CryParticle.emit = isCrying;
    }

    get
    {
      return isCrying;
    }
  }

  public bool IsSensing
  {
    set
    {
      if (isSensing == value) { return; }
      isSensing = value;
      if (isSensing) { StartCoroutine(_sense()); }
    }
    
    get
    {
      return isSensing;
    }
  }
  public void Sense() { IsSensing = true; }
  public void StopSensing() { IsSensing = false; }

  IEnumerator _sense()
  {
    Transform leftAntenna = AntennaLeft.transform;
    Transform rightAntenna = AntennaRight.transform;

    Vector3 leftAngle = leftAntenna.localEulerAngles;
    Vector3 rightAngle = rightAntenna.localEulerAngles;

    while (isSensing)
    {
      float startAngle = leftAntenna.localEulerAngles.z;
      // The integer overload gives a whole-degree target from -25 to 24, reached over 0.3 s.
      // LerpAngle handles the wrap of the stored 0–360 angle.
      float endAngle = Random.Range(-25, 25);
      float duration = 0.3f;
      float time = 0.0f;

      while (time < 1.0f && isSensing)
      {
        time += Time.deltaTime / duration;
        leftAngle.z = Mathf.LerpAngle(startAngle, endAngle, time);
        leftAntenna.localEulerAngles = leftAngle;

        // The right antenna mirrors the left.
        rightAngle.z = - leftAngle.z;
        rightAntenna.localEulerAngles = rightAngle;
        
        yield return null;
      }
    }
  }

  public void RespondCry()
  {
    // Each Respond method plays a random clip from its array, which needs at least one entry.
    AudioCry[Random.Range(0, AudioCry.Length)].Play();
  }

  public void RespondGibberish()
  {
    AudioGibberish[Random.Range(0, AudioGibberish.Length)].Play();
  }

  public void RespondMama()
  {
    AudioMama[Random.Range(0, AudioMama.Length)].Play();
  }

  public void RespondLaugh()
  {
    AudioLaugh[Random.Range(0, AudioLaugh.Length)].Play();
  }
}
