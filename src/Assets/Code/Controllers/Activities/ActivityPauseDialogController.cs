/*
 * Pause dialog that slides between 1536 units below the UI camera and the camera's centre, timing
 * each slide with real time so it moves while Time.timeScale is zero. A touch on its Continue or
 * Home collider starts the slide out and raises the matching event. isBusy stays true while a
 * slide is running. Show starts the slide in. Hide is a public coroutine that a caller can yield
 * on to wait until the dialog is off screen and deactivated.
 */
using System;
using System.Collections;
using UnityEngine;

public class ActivityPauseDialogController : MonoBehaviour
{
    private const float kMoveDuration = 0.35f;
    
    public Collider ContinueButton;
    public Collider HomeButton;
    public AudioSource FXWhoosh;
    
    public event Action OnContinue;
    public event Action OnHome;
    
    protected bool isBusy;
    
    protected CameraController uiCameraController;
    protected Camera uiCamera;
    
    protected bool isEnabled = true;
    
    
    /// <summary>
    /// Finds the camera by object name and falls back to the object named Main Camera. If neither
    /// exists, uiCamera stays null.
    /// </summary>
    public void Awake()
    {
        // get ui camera stuff
        GameObject cameraObject = GameObject.Find("UI Camera");
        if (cameraObject == null)
            cameraObject = GameObject.Find("Main Camera");
        if (cameraObject != null)
            uiCameraController = cameraObject.GetComponent<CameraController>();
        if (uiCameraController != null)
            uiCamera = uiCameraController.camera;
    }
    
    
    /// <summary>
    /// When false, touches are ignored, but slides that were already started keep running.
    /// </summary>
    public bool IsEnabled
    {
        get { return isEnabled; }
        set
        {
            isEnabled = value;
        }
    }

	public bool IsBusy
	{
		get { return isBusy; }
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
    /// Continue is tested before Home, and each hit returns, so one touch triggers at most one
    /// action.
    /// </summary>
    protected virtual void OnUnpausableTouchStarted(TouchManagerTouch touch)
    {
        if (!isEnabled)
            return;
        
        if (TouchManager.HitsCollider(touch, ContinueButton, uiCamera))
        {
            // continue
            onContinue();
            return;
        }
        
        if (TouchManager.HitsCollider(touch, HomeButton, uiCamera))
        {
            // home
            onHome();
            return;
        }
    }
    
    
    /// <summary>
    /// Activates the object first, because Unity cannot start a coroutine on an inactive
    /// GameObject.
    /// </summary>
    public virtual void Show()
    {
        if (!gameObject.activeInHierarchy)
            gameObject.SetActive(true);
        
        StartCoroutine(show());
    }
    
    private IEnumerator show()
    {
        isBusy = true;
        
        FXWhoosh.Play();

        // end position
        Vector3 endPosition = uiCamera.transform.position;
        // The target is the camera's x and y at the dialog's own depth, which centres the dialog
        // on screen.
        endPosition.z = transform.position.z;

        // start position
        Vector3 startPosition = transform.position;
        if (!gameObject.activeInHierarchy)
            startPosition.y = endPosition.y - 1536;
        startPosition.x = endPosition.x;
        
        transform.position = startPosition;
        gameObject.SetActive(true);

        // t grows by the real elapsed time divided by 0.35 s and is clamped at 1. For example, a
        // 0.07 s frame adds 0.2 to t, so the slide takes about 0.35 s regardless of frame rate or
        // timeScale.
        float t = 0;
        float timeLast = Time.realtimeSinceStartup;
        while (t < 1)
        {
            float timeElapsed = Time.realtimeSinceStartup - timeLast;
            t = Mathf.Clamp01(t + timeElapsed / kMoveDuration);
            timeLast = Time.realtimeSinceStartup;
            
            transform.position = Vector3Easing.easeOutQuad(startPosition, endPosition, t);
            
            yield return null;
        }
        
        onOpened();
        
        isBusy = false;
    }
    
    /// <summary>
    /// Snaps x to the camera, then eases in from the current y to 1536 below the camera and
    /// deactivates the object. A caller that yields on this resumes only after the deactivation.
    /// </summary>
    public IEnumerator Hide()
    {
        isBusy = true;
        
        FXWhoosh.Play();
        
        // end position
        Vector3 endPosition = uiCamera.transform.position;
        endPosition.y -= 1536;
        endPosition.z = transform.position.z;
        
        // start position
        Vector3 startPosition = transform.position;
        startPosition.x = endPosition.x;

        transform.position = startPosition;

        float t = 0;
        float timeLast = Time.realtimeSinceStartup;
        while (t < 1)
        {
            float timeElapsed = Time.realtimeSinceStartup - timeLast;
            t = Mathf.Clamp01(t + timeElapsed / kMoveDuration);
            timeLast = Time.realtimeSinceStartup;
        
            transform.position = Vector3Easing.easeInQuad(startPosition, endPosition, t);
            
            yield return null;
        }
        
        gameObject.SetActive(false);
        
        isBusy = false;
    }

    /// <summary>
    /// The Hide slide starts first and the event is raised in the same frame, so listeners run
    /// before the slide ends.
    /// </summary>
    protected virtual void onContinue()
    {
        StartCoroutine(Hide());
        
        if (OnContinue != null)
            OnContinue();
    }

    protected virtual void onHome()
    {
        StartCoroutine(Hide());
        
        if (OnHome != null)
            OnHome();
    }
    
    /// <summary>
    /// Called once the slide in finishes. It is empty here so that subclasses can override it.
    /// </summary>
    protected virtual void onOpened()
    {
    }
}
