/*
 * Animates a hovering bug that can take off and land, twitch its antennae and pulse a horn. Taking
 * off and landing are coroutines that ease the body scale and the shadow height together, and swap
 * the still wings for blurred ones. The isLanding and isTakingOff flags make any new takeoff or
 * landing quit while one is running. Every change to the shadow inputs goes through UpdateShadow,
 * which places the Shadow child away from the bug.
 */
using UnityEngine;
using System.Collections;

public class JesterBugController : FlyingBugController
{
  /// <summary>
  /// Multipliers on the shadow offset: the shadow sits eight times farther from the bug while
  /// flying than while landed.
  /// </summary>
  private const float kShadowFlyHeightFactor = 8.0f;
  private const float kShadowLandHeightFactor = 1.0f;

  public Transform AntennaLeft;
  public Transform AntennaRight;
  public Transform Shadow;
  public Transform Horn;

  public AudioSource HornAudio;
  public AudioSource MusicAudio;

  bool isLanding;
  bool isTakingOff;

  private Renderer wingLeft;
  private Renderer wingRight;
  private Renderer wingLeftBlur;
  private Renderer wingRightBlur;

  private Transform shadowTransform;
  private float shadowOffset;
  private bool isFlying = true;

  /// <summary>
  /// The direction in the x–y plane along which the shadow is pushed away from the bug.
  /// </summary>
  private Vector3 shadowAngle = new Vector3(1f, -0.66f, 0f);
  private float shadowHeightFactor = kShadowFlyHeightFactor;

  public void Awake()
  {
    base.Awake();

    animation.Play("BumbleHover");

    // These lookups need children with exactly these names, and the shadow must be found before
    // UpdateShadow runs below.
    shadowTransform = transform.FindChild("Shadow");
    wingLeft = transform.FindChild("WingLeft").renderer;
    wingRight = transform.FindChild("WingRight").renderer;
    wingLeftBlur = transform.FindChild("WingLeftBlur").renderer;
    wingRightBlur = transform.FindChild("WingRightBlur").renderer;

    UpdateShadow();
  }

  private void OnEnable()
  {
    base.OnEnable();
    // The antenna twitch loop starts each time the component is enabled.
    StartCoroutine(_sense());
  }

  public IEnumerator PlayHorn()
  {
    // The horn grows from a flat y scale over 0.25 s, gives nine pulses of 0.2 s each with its
    // sound, then collapses over 0.25 s and hides. That is about 2.3 s in all.
    Horn.localScale = new Vector3(1f, 0f, 1f);
    Horn.renderer.enabled = true;
    yield return StartCoroutine(
        Vector3Easing.ScaleTo(
          Horn,
          new Vector3(1.1f, 1.2f, 1f),
          0.25f,
          Vector3Easing.EaseTypeEnum.EaseOutQuad));

    HornAudio.Play();

    for (int i = 0; i < 9; i++)
    {
      yield return StartCoroutine(
          Vector3Easing.ScaleTo(
            Horn,
            new Vector3(1f, 0.9f, 1f),
            0.1f,
            Vector3Easing.EaseTypeEnum.EaseOutQuad));
      yield return StartCoroutine(
          Vector3Easing.ScaleTo(
            Horn,
            new Vector3(1.1f, 1.2f, 1f),
            0.1f,
            Vector3Easing.EaseTypeEnum.EaseOutQuad));
    }

    yield return StartCoroutine(
        Vector3Easing.ScaleTo(
          Horn,
          new Vector3(1f, 0f, 1f),
          0.25f,
          Vector3Easing.EaseTypeEnum.EaseInQuad));
    Horn.renderer.enabled = false;
  }

  public IEnumerator Fly(bool instant)
  {
    // A takeoff or landing in progress makes this call end without changing anything.
    if (isLanding || isTakingOff) { yield break; }

    isFlying = true;
    isTakingOff = true;

    animation.Stop("BumbleLand");

    wingLeft.enabled = false;
    wingRight.enabled = false;
    // The blurred wing renderers replace the still ones while flying, and Land swaps them back.
    wingLeftBlur.enabled = true;
    wingRightBlur.enabled = true;

    Vector3 fromScale = transform.localScale;
    Vector3 toScale = new Vector3(0.9f, 0.9f, 0.9f);

    if (!instant)
    {
      float time = 0f;
      while (time < 1f)
      {
        // Progress grows by deltaTime/0.25, so it reaches 1 in about 0.25 s, and clamping keeps
        // the last frame exactly on the target values.
        time = Mathf.Clamp01(time + Time.deltaTime / 0.25f);
        ShadowHeightFactor = FloatEasing.easeInQuad(kShadowLandHeightFactor, kShadowFlyHeightFactor, time);
        transform.localScale = Vector3Easing.easeInQuad(fromScale, toScale, time);
        yield return null;
      }
    }
    else
    {
      // An instant takeoff jumps straight to the flying shadow height and scale.
      ShadowHeightFactor = kShadowFlyHeightFactor;
      transform.localScale = toScale;
    }

    animation.Play("BumbleHover");
    isTakingOff = false;
  }

  public IEnumerator Land(bool instant)
  {
    if (isLanding || isTakingOff) { yield break; }

    isFlying = false;
    isLanding = true;

    // Any motion is stopped so the body stays where it lands.
    rigidbody.velocity = Vector3.zero;

    animation.Stop("BumbleHover");
    animation.Play("BumbleLand");

    Vector3 fromScale = transform.localScale;
    Vector3 toScale = new Vector3(0.7f, 0.7f, 0.7f);

    if (!instant)
    {
      float time = 0f;
      while (time < 1f)
      {
        // Landing takes about 0.3 s, easing the scale down to 0.7 and bringing the shadow in to
        // the landed height.
        time = Mathf.Clamp01(time + Time.deltaTime / 0.3f);
        ShadowHeightFactor = FloatEasing.easeInQuad(kShadowFlyHeightFactor, kShadowLandHeightFactor, time);
        transform.localScale = Vector3Easing.easeInQuad(fromScale, toScale, time);
        yield return null;
      }
    }
    else
    {
      ShadowHeightFactor = kShadowLandHeightFactor;
      transform.localScale = toScale;
    }

    wingLeft.enabled = true;
    wingRight.enabled = true;
    wingLeftBlur.enabled = false;
    wingRightBlur.enabled = false;

    isLanding = false;
  }

  /// <summary>
  /// This overload also glides the bug to the given point over 0.5 s, keeping its own z so its
  /// depth does not change. It always animates the scale and does not set the shadow height.
  /// </summary>
  public IEnumerator Land(Vector3 position, bool instant)
  {
    if (isLanding || isTakingOff) { yield break; }

    isFlying = false;
    isLanding = true;
    rigidbody.velocity = Vector3.zero;

    Vector3 endPosition = position;
    endPosition.z = transform.position.z;
    StartCoroutine(Vector3Easing.MoveTo(transform, endPosition, 0.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));

    animation.Stop("BumbleHover");
    animation.Play("BumbleLand");

    Vector3 fromScale = transform.localScale;
    Vector3 toScale = new Vector3(0.7f, 0.7f, 0.7f);

    float time = 0f;
    while (time < 1f)
    {
      time = Mathf.Clamp01(time + Time.deltaTime / 0.3f);
      transform.localScale = Vector3Easing.easeInQuad(fromScale, toScale, time);
      yield return null;
    }

    wingLeft.enabled = true;
    wingRight.enabled = true;
    wingLeftBlur.enabled = false;
    wingRightBlur.enabled = false;

    isLanding = false;
  }

  private IEnumerator _sense()
  {
    float lastAngle = AntennaLeft.eulerAngles.z;
    bool isResetting = false;
    
    while (true)
    {
      // The loop alternates between a new target angle and 0, with each swing taking about 0.2 s.
      // The right antenna mirrors the left.
      float randomAngle = Random.Range(-3, -5);
      if (isResetting) { randomAngle = 0f; }
      float time = 0f;
      while (time < 1.0f)
      {
        time += Time.deltaTime / 0.2f;
        AntennaLeft.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(lastAngle, randomAngle, time));
        AntennaRight.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(-lastAngle, -randomAngle, time));
        yield return null;
      }
      lastAngle = randomAngle;
      isResetting = !isResetting;
    }
  }

  public void FlyWithRealtime()
  {
    StartCoroutine(flyWithRealtime());
  }

  /// <summary>
  /// The hover clip's time is set from real time since start, so it keeps playing even when
  /// Time.timeScale is 0.
  /// </summary>
  IEnumerator flyWithRealtime()
  {
    animation.Stop();

    AnimationState animationState = animation["BumbleHover"];
    animationState.enabled = true;
    animationState.normalizedTime = 0;
    float startTime = Time.realtimeSinceStartup;

    while (true)
    {
      float elapsedTime = Time.realtimeSinceStartup - startTime;
      animationState.time = elapsedTime;
      yield return null;
    }
  }

  /// <summary>
  /// Each setter for the shadow values calls UpdateShadow at once, so the shadow follows any
  /// change.
  /// </summary>
  public Vector3 ShadowAngle
  {
    get
    {
      return shadowAngle;
    }
    set
    {
      shadowAngle = value;
      UpdateShadow();
    }
  }

  public float ShadowHeightFactor
  {
    get
    {
      return shadowHeightFactor;
    }
    set
    {
      shadowHeightFactor = value;
      UpdateShadow();
    }
  }

  public float ShadowOffset
  {
    get
    {
      return shadowOffset;
    }
    set
    {
      shadowOffset = value;
      UpdateShadow();
    }
  }

  public void UpdateShadow()
  {
    // The offset is the height factor times the base offset. With an offset of 0.5 and the flying
    // factor of 8, that gives 4, so the shadow vector is (4, -2.64), with z then fixed at 0.1.
    float shadowOffset = shadowHeightFactor * this.shadowOffset;
    Vector3 shadowVector = shadowAngle * shadowOffset;
	  shadowVector.z = 0.1f;
    
    shadowTransform.position = transformREF.position + shadowVector;
  }

  public override bool IsFlying
  {
    get
    {
      return isFlying;
    }
  }
}
