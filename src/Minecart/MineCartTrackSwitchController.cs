/*
 * Turns a linked track piece with a rotary switch. LinkTrack records the track's current angle as
 * correct and offsets it by 45 degrees. As the switch reports progress, the track and gear are
 * interpolated from the offset angle back to the correct one. When the switch finishes, the track
 * is marked completed, the "Right" sound plays and OnSwitched fires. LinkTrack must run before
 * IsClockwise is set or the switch reports progress, since those paths use the track field.
 */
using UnityEngine;
using System;

public class MineCartTrackSwitchController : MonoBehaviour
{
    public AdventureSwitchRotaryController RotarySwitch;
    public Transform Gear;
    public Transform[] Patches;
    private const float kOffsetAngle = 45.0f;

    [HideInInspector]
    public Action OnSwitched;
    
    private MineCartTrackController track;

    private AudioManager audioManager;
    public AudioManager AudioManager
    {
        get
        {
            return audioManager;
        }
        set
        {
            audioManager = value;
            RotarySwitch.AudioManager = audioManager;
        }
    }

    void Awake()
    {
        RotarySwitch.OnPercentChanged += OnRotaryPercentChanged;
        RotarySwitch.OnSwitched += OnRotarySwitched;

        foreach (var patch in Patches)
        {
            patch.Rotate(0, 0, UnityEngine.Random.value * 360);
            patch.Translate(0, 0, UnityEngine.Random.value);
        }
    }

    private bool isClockwise = true;

    public bool IsSwitched
    {
        get
        {
            return RotarySwitch.IsSwitched;
        }
    }

    void OnRotarySwitched(AdventureSwitchController switchController)
    {
        track.IsCompleted = true;

        this.AudioManager.Play("Right");

        if (OnSwitched != null)
        {
            OnSwitched();
        }
    }

    void OnRotaryPercentChanged(AdventureSwitchRotaryController switchController, float percent)
    {
        // Example: clockwise with a correct z of 30 gives a wrong z of 75; at percent 0.5 the
        // track sits at z 52.5.
        track.transform.localEulerAngles = Vector3.Lerp(wrongLocalEulerAngles, correctLocalEulerAngles, percent);
        Gear.localEulerAngles = track.transform.localEulerAngles;
    }

    public bool IsClockwise
    {
        get
        {
            return isClockwise;
        }
        set
        {
            isClockwise = value;

            wrongLocalEulerAngles = correctLocalEulerAngles + new Vector3(0, 0, isClockwise ? kOffsetAngle : -kOffsetAngle);
            track.transform.localEulerAngles = wrongLocalEulerAngles;
            Gear.localEulerAngles = track.transform.localEulerAngles;

            // The switch's Ground sprite is mirrored when the direction is counterclockwise.
            RotarySwitch.transform.FindChild("Ground").GetComponent<tk2dSprite>().FlipX = !isClockwise;

            RotarySwitch.IsClockwise = isClockwise;
        }
    }

    private Vector3 correctLocalEulerAngles = Vector3.zero;
    private Vector3 wrongLocalEulerAngles = Vector3.zero;
    public void LinkTrack(Transform trackTransform)
    {
        track = trackTransform.GetComponent<MineCartTrackController>();
        track.IsCompleted = false;

        correctLocalEulerAngles = track.transform.localEulerAngles;

        // Reassigning the property reruns its setter, which recomputes the wrong angle from the
        // newly recorded correct one and applies it.
        IsClockwise = isClockwise;
    }
}
