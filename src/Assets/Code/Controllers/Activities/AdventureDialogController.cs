/*
 * Adventure setup dialog: it shows a map of the generated Adventure, a level slider and continue,
 * random and home buttons, and it slides in and out under the UI camera using real time.
 * Show(activity) initializes lazily, sets the activity tag and slider limits, reads the profile's
 * last level for that activity and builds a fresh Adventure through AdventureFactory. The random
 * button and slider changes rebuild the adventure, and a slider change also saves the level to the
 * profile. Continue stores the current Adventure in BugMazing.Adventure, which initialize reloads,
 * so the same maze survives leaving and returning.
 */
using System;
using System.Collections;
using UnityEngine;

public class AdventureDialogController : MonoBehaviour
{
    private const float kMoveDuration = 0.35f;

    public Collider ContinueButton;
    public Collider RandomButton;
    public Collider HomeButton;
    
    public AdventureDialogMapController Map;
    public AdventureDialogSliderController Slider;
    
    public AudioSource FXWhoosh;
	public AudioSource FXWhooshing;

    public event Action OnContinue;
    public event Action OnHome;
    
	protected Adventure adventure;
	protected bool isBusy;
	protected bool isInitialized;

	protected CameraController uiCameraController;
	protected Camera uiCamera;
	protected ActivityEnum activity = ActivityEnum.Adventure;

    protected bool isEnabled = true;

	
	/// <summary>
	/// Guarded by isInitialized so that Awake and Show(activity) can both call it without
	/// subscribing to Slider.OnChanged twice.
	/// </summary>
	protected void initialize()
	{
		if (isInitialized)
			return;
		
		// cameras
		GameObject cameraObject = GameObject.Find("UI Camera");
		if (cameraObject == null)
			cameraObject = GameObject.Find("Main Camera");
		if (cameraObject != null)
			uiCameraController = cameraObject.GetComponent<CameraController>();
		if (uiCameraController != null)
			uiCamera = uiCameraController.camera;
		
		// extremely far forward, is positioned elsewhere
		transform.localPosition = new Vector3(0, 0, 450);
		
		// random button
		if (RandomButton != null)
			RandomButton.gameObject.SetActive(true);
		
		// slider
		if (Slider != null)
		{
			Slider.gameObject.SetActive(true);
			// Subscribed once here. Moving the slider saves the level and regenerates the
			// adventure.
			Slider.OnChanged += OnLevelChanged;
		}
		
		// get existing bug maze (so we dont start over every time we go away from main)
		if (BugMazing.Adventure != null)
		    LoadExisting(BugMazing.Adventure);
		
		// done
		isInitialized = true;
	}
	

    public void Awake()
    {
        initialize();
    }
    
    public Adventure Adventure
    {
        get { return adventure; }
    }
    
    /// <summary>
    /// Also passes the value to the slider, so the slider stops responding when the dialog is
    /// disabled.
    /// </summary>
    public bool IsEnabled
    {
        get { return isEnabled; }
        set
        {
            isEnabled = value;
            
            if (Slider != null)
                Slider.IsEnabled = isEnabled;
        }
    }
    
	public bool IsBusy
	{
		get { return isBusy; }
	}

    /// <summary>
    /// Reassigning Activity reruns its setter now that the object is active, which refreshes the
    /// tag children and slider maximum that the setter skips while inactive. The continue pulse
    /// starts here and has no exit. It runs until the object is deactivated, at which point Unity
    /// stops its coroutines.
    /// </summary>
    private void OnEnable()
    {
        TouchManager.OnUnpausableTouchStarted += OnUnpausableTouchStarted;
        
        // reset destiation
        Activity = activity;
        
        // pulse continue
        StartCoroutine(pulseContinue());
    }

    private void OnDisable()
    {
        TouchManager.OnUnpausableTouchStarted -= OnUnpausableTouchStarted;
    }
    
    /// <summary>
    /// Alternates the continue button's scale between 1.1 and 0.9, taking 0.25 s each way through
    /// ScaleToWithRealtime.
    /// </summary>
    private IEnumerator pulseContinue()
    {
        while (true)
        {
            // scale up
            yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(ContinueButton.transform,
                new Vector3(1.1f, 1.1f, 1.1f),
                0.25f,
                Vector3Easing.EaseTypeEnum.EaseInOutQuad));
            
            // scale down
            yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(ContinueButton.transform,
                new Vector3(0.9f, 0.9f, 0.9f),
                0.25f,
                Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        }
    }
	
	/// <summary>
	/// Touches are ignored while a slide is running. Continue, random and home are tested in that
	/// order, and the first hit wins.
	/// </summary>
	protected virtual void OnUnpausableTouchStarted(TouchManagerTouch touch)
	{
		if (!isEnabled || isBusy)
			return;
		
		if (TouchManager.HitsCollider(touch, ContinueButton, uiCamera))
		{
			// continue
			onContinue();
			return;
		}
		
		if (TouchManager.HitsCollider(touch, RandomButton, uiCamera))
		{
			// random
			onRandom();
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
	/// Activity is set first, so the tags and slider maximum follow this adventure's activity
	/// before the map and slider level are loaded.
	/// </summary>
	public void LoadExisting(Adventure existingAdventure)
	{
        // save
        Activity = existingAdventure.Activity;
        adventure = existingAdventure;
        
		Map.LoadExisting(adventure);
		
		if (Slider != null)
		{
			// The maximum is one above the level reached in this activity, clamped as an integer
			// to 1..5. For example, a reached level of 2 allows 3, and 5 stays 5.
			LevelEnum maxLevel = BugMazing.ActivityLevel(existingAdventure.Activity) + 1;
			maxLevel = (LevelEnum)Mathf.Clamp((int)maxLevel, 1, 5);
			Slider.MaxLevel = maxLevel;
			Slider.Level = existingAdventure.Level;
		}
	}
	
	/// <summary>
	/// Unlike LoadExisting, this runs the map's UpdateWithNew as a coroutine and leaves Activity
	/// unchanged.
	/// </summary>
	public void UpdateWithNew(Adventure newAdventure)
	{
        // save
        adventure = newAdventure;
        
        StartCoroutine(Map.UpdateWithNew(adventure));
        
        if (Slider != null)
        {
            LevelEnum maxLevel = BugMazing.ActivityLevel(newAdventure.Activity) + 1;
            maxLevel = (LevelEnum)Mathf.Clamp((int)maxLevel, 1, 5);
            Slider.MaxLevel = maxLevel;
            Slider.Level = newAdventure.Level;
        }
	}
	

    public virtual void Show()
    {
        if (!gameObject.activeInHierarchy)
            gameObject.SetActive(true);
        
        StartCoroutine(show());
    }
    
    /// <summary>
    /// Always starts 1536 units below the camera and ends at the camera's x and y, 450 units in
    /// front of it in z.
    /// </summary>
    protected virtual IEnumerator show()
    {
		isBusy = true;
		
		FXWhoosh.pitch = 1;
        FXWhoosh.Play();

        // end position
        Vector3 endPosition = uiCamera.transform.position;
        endPosition.z += 450;

        // start position
        Vector3 startPosition = transform.position;
        startPosition.y = endPosition.y - 1536;
        startPosition.x = endPosition.x;
        
        transform.position = startPosition;
		gameObject.SetActive(true);

        // Uses the same real-time stepping as Hide: t grows by the elapsed time divided by 0.35
        // and clamps at 1.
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
    
    public IEnumerator Hide()
    {
        isBusy = true;
        
        // Played at pitch 0.9 for the slide out, against 1 for the slide in.
        FXWhoosh.pitch = 0.9f;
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
    /// Stores the adventure in BugMazing.Adventure before hiding so that initialize can reload it
    /// next time. OnContinue is then raised while the slide out is still running.
    /// </summary>
    protected virtual void onContinue()
    {
		BugMazing.Adventure = adventure;
	
        StartCoroutine(Hide());
        
        if (OnContinue != null)
            OnContinue();
    }

    /// <summary>
    /// When a listener exists it decides what happens, and the dialog does not hide itself. Only
    /// when there is no listener does the dialog slide out.
    /// </summary>
    protected virtual void onHome()
    {
		if (OnHome != null)
	        OnHome();
		else
			StartCoroutine(Hide());
    }
    
    protected virtual void onOpened()
    {
    }

    
    /// <summary>
    /// The field is always stored, but the tag children and slider maximum are updated only while
    /// the object is active, and OnEnable reassigns the value to catch up. Each Tag child is shown
    /// only when it matches the activity.
    /// </summary>
    public ActivityEnum Activity
    {
        get { return activity; }
        set
        {
            activity = value;
            
            if (!gameObject.activeInHierarchy)
                return;
            
            transform.FindChild("Tag/Adventure").gameObject.SetActive(activity == ActivityEnum.Adventure);
            transform.FindChild("Tag/Colors").gameObject.SetActive(activity == ActivityEnum.ColorMaze);
            transform.FindChild("Tag/Letters").gameObject.SetActive(activity == ActivityEnum.LetterMaze);
            transform.FindChild("Tag/Numbers").gameObject.SetActive(activity == ActivityEnum.NumberMaze);
            transform.FindChild("Tag/Trace").gameObject.SetActive(activity == ActivityEnum.TraceMaze);
            
            if (Slider != null)
            {
                LevelEnum maxLevel = BugMazing.ActivityLevel(activity) + 1;
                maxLevel = (LevelEnum)Mathf.Clamp((int)maxLevel, 1, 5);
                Slider.MaxLevel = maxLevel;
            }
        }
    }
    
    /// <summary>
    /// Order matters here. initialize may have loaded a saved adventure, and this method then
    /// replaces it with a new one built from the profile's last level for this activity. Only after
    /// that does the dialog slide in.
    /// </summary>
    public void Show(ActivityEnum activity)
    {
        initialize();
        
        if (!gameObject.activeInHierarchy)
            gameObject.SetActive(true);
        
        // save activity
        Activity = activity;
        
        // slider difficulty level
        LevelEnum level = ProfileManagerExtensions.ProfileLastActivityLevel(activity);
		Slider.Level = level;
		
		// create a new bug maze
		Adventure newAdventure = AdventureFactory.CreateAdventure(activity, Slider.Level);
		LoadExisting(newAdventure);
		
		// show!
		Show();
    }
	
	protected virtual void onRandom()
	{
        recreate();
	}
	
	private void OnLevelChanged()
	{
	    ProfileManagerExtensions.ProfileLastActivityLevelSet(activity, Slider.Level);
	    
	    recreate();
	}
	
	/// <summary>
	/// Regenerates the adventure from the current activity and slider level. BugMazing.Adventure is
	/// not touched; it changes only on continue.
	/// </summary>
	private void recreate()
	{
		Adventure newAdventure = AdventureFactory.CreateAdventure(activity, Slider.Level);
		UpdateWithNew(newAdventure);
		
		// save as new adventure
		adventure = newAdventure;
	}
	
	/// <summary>
	/// Lets subclasses raise OnContinue, because a C# event can be invoked only from its declaring
	/// class.
	/// </summary>
	protected void callOnContinue()
	{
		if (OnContinue != null)
			OnContinue();
	}
}
