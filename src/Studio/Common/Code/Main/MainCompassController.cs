/*
 * Drives an on-screen compass needle from the device's magnetic heading and lets the player break
 * it by tapping. OnEnable turns the compass on, subscribes to touches and starts updateNeedle,
 * which eases the needle toward the heading while no shake runs and stops once the compass is
 * broken. Each tap on the collider plays a tap sound and starts a shake, but three taps within one
 * second start crack instead. shakeIndex is shared, so a newer shake or the crack cancels an older
 * shake.
 */
using UnityEngine;
using System.Collections;

public class MainCompassController : MonoBehaviour 
{
    // references
    //
    public Transform Needle;
    public GameObject Crack;
    public AudioSource TapAudio;
    public AudioSource CrackAudio;

    // state members
    //
    private Collider colliderRef;
    private bool isShaking;
    private int shakeIndex;
    private bool isBroken;
    private const int kMaxTapCount = 3;
    private int tapCount;
    /// <summary>
    /// Times of the latest taps, oldest first; tapCount is how many slots are filled.
    /// </summary>
    private float[] tapTime = new float[kMaxTapCount];
    private const float kBreakElapsedTime = 1.0f;

    // unity events
    //
    private void Awake()
    {
        colliderRef = collider;
    }

    void OnEnable()
    {
        Input.compass.enabled = true;

        TouchManager.OnTouchStarted += OnTouchStarted;
        StartCoroutine(updateNeedle());
    }

    void OnDisable()
    {
        Input.compass.enabled = false;

        TouchManager.OnTouchStarted -= OnTouchStarted;
    }
    
    // event handlers
    //
    void OnTouchStarted(TouchManagerTouch touch)
    {
        if (isBroken == true)
        {
            return;
        }

        if (TouchManager.HitsCollider(touch, colliderRef) == false)
        {
            return;
        }

        // When the array is full, the oldest time is dropped by shifting left, so it always holds
        // the last three taps.
        if (tapCount >= kMaxTapCount)
        {
            for (int i = 0; i < tapCount - 1; i++)
            {
                tapTime[i] = tapTime[i + 1];
            }
            tapCount -= 1;
        }
        tapTime[tapCount++] = Time.timeSinceLevelLoad;

        if (tapCount >= kMaxTapCount)
        {
            // For example, taps at 2.0, 2.4 and 2.9 span 0.9 s and break the compass, while taps
            // at 2.0, 2.6 and 3.2 span 1.2 s and only shake it.
            float elapsedTime = tapTime[tapCount - 1] - tapTime[0];
            if (elapsedTime <= kBreakElapsedTime)
            {
                StartCoroutine(crack());
                return;
            }
        }

        TapAudio.pitch = UnityEngine.Random.Range(0.9f, 1.0f);
        TapAudio.Play();
        StartCoroutine(shake());
        // tapCount never returns to 1 after reaching the limit, so this narration plays only on
        // the first recorded tap.
        if (tapCount == 1)
        {
            StartCoroutine(NarrationController.Manager.CompassTap());
        }
    }

    // coroutines
    //
    private IEnumerator shake()
    {
        shakeIndex += 1;
        // Keeping this index lets a later shake or the crack, which both increment shakeIndex,
        // stop this loop at its next swing.
        int currentIndex = shakeIndex;
        isShaking = true;
        
        float direction = UnityEngine.Random.value < 0.5f ? -1.0f : 1.0f;
        
        float baseAngle = Input.compass.magneticHeading;
        float radius = 20f;
        // Swings alternate sides of the heading with radii 20, 15, 10, 5 and 0, each lasting 0.25
        // s, so an uninterrupted shake takes about 1.25 s.
        while (radius >= 0 && currentIndex == shakeIndex)
        {
            float startAngle = Needle.eulerAngles.z;
            float endAngle = baseAngle + radius * direction;
            float time = 0;
            while (time < 1f)
            {
                time = Mathf.Clamp01(time + Time.deltaTime / 0.25f);
                float adjustedTime = FloatEasing.easeInOutQuad(0.0f, 1.0f, time);
                Needle.eulerAngles = new Vector3(0, 0, Mathf.LerpAngle(startAngle, endAngle, adjustedTime));
                yield return null;
            }        
            direction *= -1;
            radius -= 5;
        }

        // Only the latest shake clears isShaking, so a cancelled older shake cannot hand the
        // needle back to updateNeedle while a newer shake is still running.
        if (currentIndex == shakeIndex)
        {
            isShaking = false;
        }
    }

    private IEnumerator crack()
    {
        CrackAudio.pitch = UnityEngine.Random.Range(0.9f, 1.0f);
        CrackAudio.Play();
        Crack.SetActive(true);
        
        isBroken = true;
        // Incrementing shakeIndex stops any running shake before the needle is knocked aside.
        shakeIndex += 1;
        yield return StartCoroutine(Vector3Easing.MoveBy(Needle, new Vector3(25, -10, 0),
                         0.25f, Vector3Easing.EaseTypeEnum.EaseOutQuad));

        yield return new WaitForSeconds(0.5f);

        StartCoroutine(NarrationController.Manager.CompassBreak());
    }

    private IEnumerator updateNeedle()
    {
        while (isBroken == false)
        {
            if (isShaking == false)
            {
                float fromAngle = Needle.eulerAngles.z;
                float toAngle = Input.compass.magneticHeading;
                
                // Moves the needle a quarter of the remaining angle each frame and leaves it alone
                // once the step lands within 0.5 degrees of the heading.
                float angle = Mathf.LerpAngle(fromAngle, toAngle, 0.25f);
                if (Mathf.Abs(angle - toAngle) > 0.5f)
                {
                    Needle.eulerAngles = new Vector3(0, 0, angle + 1.5f);
                }
            }
            yield return null;
        }
    }
}
