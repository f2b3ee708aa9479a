/*
 * A rotary switch driven by a handle child: while the handle turns, it fills a green overlay,
 * loops a gear sound and reports the handle's percent. Once the handle has turned, it marks itself
 * switched and flip shows the check sprite and raises OnSwitched. initialize finds the Flapper's
 * sprites and sets the depth of each child. OnEnable caches the handle and subscribes to its
 * events; IsClockwise, RequiredAngle and Percent all need that cached handle.
 */
using UnityEngine;
using System;
using System.Collections;

public class AdventureSwitchRotaryController : AdventureSwitchController
{
    public enum ShapeEnum
    {
        NoShape,
        CheckShape,
        XShape
    };
    
    public Action<AdventureSwitchRotaryController, float> OnPercentChanged;
    
    [HideInInspector] public AudioManager AudioManager;

    protected bool isFlipping;

    protected AdventureSwitchRotaryHandleController handle;
    protected Transform flapperTransform;
    protected tk2dSprite redSprite;
    protected Transform greenSprite;
    protected tk2dSprite checkSprite;
    protected Material greenMaterial;
    protected bool isPlayingAudio;
    protected int playingAudioIndex;
    protected float lastPercent;
	protected bool isClockWise = true;

    protected override void initialize()
    {
        if (isInitialized) {
            return;
        }
        
        base.initialize();
        
        flapperTransform = transform.FindChild("Flapper");
        redSprite = flapperTransform.FindChild("Red").GetComponent<tk2dSprite>();
        checkSprite = flapperTransform.FindChild("Check").GetComponent<tk2dSprite>();
        greenSprite = flapperTransform.FindChild("Green");
        greenMaterial = greenSprite.renderer.material;
        // Starts at a cutoff of 1 to match a handle at 0 percent; OnHandleTurning lowers it as the
        // handle turns.
        greenMaterial.SetFloat("_Cutoff", 1f);
        
        SetLocalZ(transform.FindChild("Center"), -251);
        SetLocalZ(transform.FindChild("Handle"), -250);
        SetLocalZ(flapperTransform, -350);
        SetLocalZ(transform.FindChild("Ground"), -25);
    }

    public override bool IsSwitched {
        get { return isSwitched; }
        set {
            if (value == isSwitched) {
                return;
            }
            isSwitched = value;
            StartCoroutine( flip() );
        }
    }
    
    public bool IsClockwise {
        get { return isClockWise; }
        set {
            isClockWise = value;
            handle.IsClockwise = isClockWise;
            tk2dSprite groundSprite = transform.FindChild("Ground").GetComponent<tk2dSprite>();
            groundSprite.FlipX = !isClockWise;
        }
    }
    
    public float RequiredAngle {
        get { return handle.RequiredAngle; }
        set { 
            handle.RequiredAngle = value;
            // eulerAngles is in world space, so the three flapper sprites are set to zero world
            // rotation whatever their parents' rotation.
            checkSprite.transform.eulerAngles = Vector3.zero;
            redSprite.transform.eulerAngles = Vector3.zero;
            greenSprite.transform.eulerAngles = Vector3.zero;
        }
    }
    
    void OnEnable()
    {
        isPlayingAudio = false;
        
        // Unity calls OnEnable after Awake, so the handle is cached after initialize has run.
        // OnDisable unsubscribes, so disabling and enabling again does not add duplicate handlers.
        handle = GetComponentInChildren<AdventureSwitchRotaryHandleController>();
        handle.OnTurned += OnHandleTurned;
        handle.OnTurning += OnHandleTurning;
    }
    
    void OnDisable()
    {
        handle.OnTurned -= OnHandleTurned;
        handle.OnTurning -= OnHandleTurning;
    }

    protected void SetLocalZ(Transform t, float z)
    {
        Vector3 p = t.localPosition;
        p.z = z;
        t.localPosition = p;
    }
    
    public float Percent {
        get {
            return handle.Percent;
        }
    }
    
    private IEnumerator playAudio()
    {
        // Each call gets its own number, and after 0.1 s only the newest call stops the loop.
        // Calls at 0 s and 0.05 s: the first wakes at 0.1 s, sees 2 instead of 1, and does
        // nothing; the second stops the sound at 0.15 s. The loop keeps playing while the percent
        // changes at least every 0.1 s.
        playingAudioIndex++;
        int currentAudioIndex = playingAudioIndex;
        if (!isPlayingAudio) {
            isPlayingAudio = true;
            AudioManager.PlayLoop("Gear");
        }
        yield return new WaitForSeconds(0.1f);
        if (currentAudioIndex == playingAudioIndex) {
            isPlayingAudio = false;
            AudioManager.StopLoop("Gear");
        }
    }
    
    public void OnHandleTurning()
    {
        float percent = Percent;
        // Sound starts only when the percent actually changed since the last turning event.
        if (percent != lastPercent) {
            StartCoroutine(playAudio());
            lastPercent = percent;
        }

        if (OnPercentChanged != null) {
            // The fill only updates while someone listens to OnPercentChanged. Cutoff is 1 minus
            // the percent: 0.25 gives 0.75.
            greenMaterial.SetFloat("_Cutoff", Mathf.Clamp(1f - handle.Percent, 0f, 1f));
            OnPercentChanged(this, percent);
        }
    }
    
    public void OnHandleTurned()
    {
        // A handle that finishes again after the switch is already set does nothing more.
        if (!isSwitched) {
            isSwitched = true;
            StartCoroutine( flip() );
        }
    }

    private IEnumerator flip()
    {
        // flip never yields before it ends, so it runs to completion within the StartCoroutine
        // call.
        if (isFlipping) {
            yield break;
        }

        isFlipping = true;

        checkSprite.renderer.enabled = true;
        
        isFlipping = false;

        if (isSwitched) {
            triggerOnSwitched();
        }

        if (!isSwitched) {
            // Un-switching returns the handle to its starting state so it can be turned again.
            GetComponentInChildren<AdventureSwitchRotaryHandleController>().Reset();
        }
    }
}
