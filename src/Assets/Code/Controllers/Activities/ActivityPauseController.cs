/*
 * Pause button for activities: a touch on its own collider toggles pause, which freezes
 * Time.timeScale and slides in a dialog that Awake builds from a prefab. The dialog's Continue and
 * Home events lead back here, either to unpause or to leave for the Main level. Touches arrive
 * through TouchManager's unpausable touch event. Unpausing waits for the dialog's Hide coroutine
 * to finish before restoring time, and going home restores time before loading the level.
 */
using System.Collections;
using UnityEngine;

public class ActivityPauseController : PauseController
{
    private const float kMoveDuration = 0.35f;
    
    public GameObject DialogPrefab;
    
    private Collider continueCollider;
    private Collider homeCollider;
    
    private ActivityPauseDialogController dialog;
    
    private bool isBusy;
    
    private CameraController uiCameraController;
    private Camera uiCamera;
    
    
    /// <summary>
    /// Runs base.Awake first, then builds the dialog as a sibling under the same parent and keeps
    /// it inactive until pause runs. That parent's CameraController supplies the camera for hit
    /// tests. The button is placed 110 units left, 90 down and 100 forward of the camera's
    /// top-right corner.
    /// </summary>
    public void Awake()
    {
        base.Awake();
        
        // instantiate dialog
        GameObject dialogObject = Instantiate(DialogPrefab) as GameObject;
        dialogObject.transform.parent = transform.parent;
        dialogObject.SetActive(false);
        
        // get stuff
        dialog = dialogObject.GetComponent<ActivityPauseDialogController>();
        
        // listen
        dialog.OnContinue += onContinue;
        dialog.OnHome += onHome;
        
        // get camera
        uiCameraController = transform.parent.GetComponent<CameraController>();
        // InitializeCamera is called before the camera and TopRight are read below.
        uiCameraController.InitializeCamera();
        uiCamera = uiCameraController.camera;
        
        // move into position
        transform.position = uiCameraController.TopRight + new Vector3(-110, -90, 100);
    }
    
    private void OnEnable()
    {
        TouchManager.OnUnpausableTouchStarted += OnUnpausableTouchStarted;
    }

    private void OnDisable()
    {
        TouchManager.OnUnpausableTouchStarted -= OnUnpausableTouchStarted;
    }

    /// <summary>
    /// The pause button is tested first, so a touch on it toggles even while the dialog is open.
    /// The continue and home colliders are tested only while paused. Each branch returns, so one
    /// touch triggers at most one action.
    /// </summary>
    private void OnUnpausableTouchStarted(TouchManagerTouch touch)
    {
        if (!isEnabled)
            return;
        
        if (TouchManager.HitsCollider(touch, collider, uiCamera))
        {
            // (un)pause
            if (isPaused)
                StartCoroutine(unpause());
            else
                StartCoroutine(pause());
            
            return;
        }
        
        if (isPaused)
        {
            if (TouchManager.HitsCollider(touch, continueCollider, uiCamera))
            {
                // unpause
                StartCoroutine(unpause());
                return;
            }
            
            if (TouchManager.HitsCollider(touch, homeCollider, uiCamera))
            {
                // go home
                StartCoroutine(goHome());
                return;
            }
        }
    }
    
    
    /// <summary>
    /// Time is frozen before the dialog shows. The dialog times its slide with
    /// realtimeSinceStartup, so the slide still moves while timeScale is zero.
    /// </summary>
    private IEnumerator pause()
    {
        // check if already doing something
        if (isPaused || isBusy)
            yield break;
        
        // pause game
        Time.timeScale = 0;
        isPaused = true;
        
        // show dialog
        dialog.gameObject.SetActive(true);
        dialog.Show();
    }
    
    /// <summary>
    /// Waits for the whole Hide slide before it deactivates the dialog and sets timeScale back to
    /// 1, so the game stays frozen during the exit animation.
    /// </summary>
    private IEnumerator unpause()
    {
        // check if already doing something
        if (!isPaused || isBusy)
            yield break;
        
        // animate out
        yield return StartCoroutine(dialog.Hide());
        
        // hide dialog
        dialog.gameObject.SetActive(false);
        
        // unpause game
        isPaused = false;
        Time.timeScale = 1;
    }
    
    private void onContinue()
    {
        StartCoroutine(unpause());
    }
    
    private void onHome()
    {
        StartCoroutine(goHome());
    }
    
    /// <summary>
    /// Time scale is restored before LoadLevel because Time.timeScale carries across scene loads,
    /// and the Main level would otherwise start frozen.
    /// </summary>
    private IEnumerator goHome()
    {
        // animate out
        yield return StartCoroutine(dialog.Hide());
        
        // unpause
        Time.timeScale = 1;
        
        LoaderController.Loader.LoadLevel("Main");
    }
}
