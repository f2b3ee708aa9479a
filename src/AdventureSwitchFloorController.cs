/*
 * A floor button that the game's bug presses by entering its trigger; without a GameController,
 * any collider presses it. Pressing sets isSwitched and runs toggle, which animates the button
 * down and its shadow offset to zero over 0.2 s, then raises OnSwitched. Setting IsSwitched from
 * code runs the same animation in either direction. initialize finds the Button child, its Color
 * sprite and its ShadowController, and records their resting values as the "up" end of the
 * animation.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(BoxCollider))]
public class AdventureSwitchFloorController : AdventureSwitchController
{
    const float kPressDuration = 0.2f;
    
    /// <summary>
    /// Guards toggle, so only one animation runs at a time.
    /// </summary>
    private bool isPressing;
    
    private Transform buttonTransform;
    private tk2dSprite surfaceSprite;

    private ShadowController shadowController;

    private Vector3 upButtonLocalPosition = Vector3.zero;
    private Vector3 upShadowOffset = Vector3.zero;

    protected override void initialize()
    {
        if (isInitialized) {
            return;
        }
        
        // Base initialize assigns Surface, which calls the overridden setter, which calls this
        // method again. That nested call finds isInitialized still false, so it looks up the
        // children before the setter's switch uses surfaceSprite. The override relies on the base
        // to set isInitialized.
        base.initialize();

        buttonTransform = transform.FindChild("Button");
        surfaceSprite = buttonTransform.FindChild("Color").GetComponent<tk2dSprite>();
        shadowController = buttonTransform.GetComponent<ShadowController>();
        
        upButtonLocalPosition = buttonTransform.localPosition;
        upShadowOffset = shadowController.StaticOffset;

        SetLocalZ(transform, -25);
    }

    public void ShowX()
    {
        // Changes only the sprite; the surface value stays the same, so a later Surface assignment
        // with the old value returns early.
        surfaceSprite.SetSprite("switch-x");
        
        surfaceSprite.renderer.enabled = true;
        
        TextMesh[] textMeshes = GetComponentsInChildren<TextMesh>();
        // GetComponentsInChildren skips inactive objects by default, so text meshes already hidden
        // are not touched again.
        foreach (TextMesh mesh in textMeshes) {
            mesh.gameObject.SetActive(false);
        }
    }
    
    public void ShowCheck()
    {
        surfaceSprite.SetSprite( "switch-check");
        
        surfaceSprite.renderer.enabled = true;
        
        TextMesh[] textMeshes = GetComponentsInChildren<TextMesh>();
        foreach (TextMesh mesh in textMeshes) {
            mesh.gameObject.SetActive(false);
        }
    }
    
    public override SurfaceEnum Surface {
        get { return base.Surface; }
        set {
            if (value == surface) {
                return;
            }
            surface = value;
            
            // Needed when Surface is set before Awake, so that surfaceSprite exists before the
            // switch statement below uses it.
            initialize();
            
            switch (surface) {
                case SurfaceEnum.BlackColorSurface:
                    surfaceSprite.SetSprite("switch-black");
                    break;
                case SurfaceEnum.BlueColorSurface:
                    surfaceSprite.SetSprite("switch-blue");
                    break;
                case SurfaceEnum.GreenColorSurface:
                    surfaceSprite.SetSprite("switch-green");
                    break;
                case SurfaceEnum.OrangeColorSurface:
                    surfaceSprite.SetSprite("switch-orange");
                    break;
                case SurfaceEnum.PurpleColorSurface:
                    surfaceSprite.SetSprite("switch-purple");
                    break;
                case SurfaceEnum.RedColorSurface:
                    surfaceSprite.SetSprite("switch-red");
                    break;
                case SurfaceEnum.YellowColorSurface:
                    surfaceSprite.SetSprite("switch-yellow");
                    break;
                case SurfaceEnum.BlastSurface:
                    surfaceSprite.SetSprite("switch-blast");
                    break;
                case SurfaceEnum.CheckSurface:
                    surfaceSprite.SetSprite("switch-check");
                    break;
                case SurfaceEnum.XSurface:
                    surfaceSprite.SetSprite("switch-x");
                    break;
            }

            surfaceSprite.renderer.enabled = surface != SurfaceEnum.NoSurface;
        }
    }

    public override bool IsSwitched {
        get { return isSwitched; }
        set {
            if (value == isSwitched) {
                return;
            }
            isSwitched = value;
            // Runs in both directions: true animates a press, false animates a release.
            StartCoroutine( toggle() );
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // An already pressed button ignores further entries; toggle also disables its collider.
        if (isSwitched || !isEnabled) {
            return;
        }
        
        // Use gameController to get bug - don't search all FindObjectOfType<AdventureBugController>()!
        if (GameController != null && other.name != GameController.Bug.name) {
            return;
        }

        isSwitched = true;
        StartCoroutine( toggle() );
    }

    protected void SetLocalZ(Transform t, float z)
    {
        Vector3 p = t.localPosition;
        p.z = z;
        t.localPosition = p;
    }

    protected IEnumerator toggle()
    {
        // A toggle started while another runs ends here at once; the running one keeps the
        // direction it read when it started.
        if (isPressing) {
            yield break;
        }
        isPressing = true;
        
        // A pressed button stops receiving trigger entries; releasing it turns them back on.
        collider.enabled = !isSwitched;
        
        Vector3 buttonStartPosition = upButtonLocalPosition;
        Vector3 buttonEndPosition = new Vector3(buttonStartPosition.x, 0, buttonStartPosition.z);
        
        Vector3 shadowStartOffset = upShadowOffset;
        Vector3 shadowEndOffset = Vector3.zero;
        
        // For a release, start and end are swapped so the button rises from height 0 back to its
        // recorded up position.
        if (!isSwitched) {
            Vector3 tempPosition = buttonStartPosition;
            buttonStartPosition = buttonEndPosition;
            buttonEndPosition = tempPosition;
            
            Vector3 tempOffset = shadowStartOffset;
            shadowStartOffset = shadowEndOffset;
            shadowEndOffset = tempOffset;
        }
        
		if (!isSwitched) {
	        // The shadow reappears at the start of a release and is hidden only after a press
	        // completes.
	        shadowController.Show();
		}
        
        float time = 0.0f;
        while (time < 1f) {
            // Progress grows by deltaTime / 0.2 each frame; at 60 fps that is about 0.083, so
            // about 12 frames. Clamp01 makes the last frame land exactly on 1, so the end pose is
            // reached exactly.
            time = Mathf.Clamp01(time + Time.deltaTime / kPressDuration);

            buttonTransform.localPosition = Vector3.Lerp(buttonStartPosition, buttonEndPosition, time);
            shadowController.UpdateStaticShadow(Vector3.Lerp(shadowStartOffset, shadowEndOffset, time));

            yield return null;
        }
        
        isPressing = false;
        
        if (isSwitched) {
            shadowController.Hide();
        }

        // OnSwitched is raised only after a press completes, never after a release.
        if (isSwitched) {
            triggerOnSwitched();
        }
    }
}
