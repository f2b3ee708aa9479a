/*
 * Corner pause button that stops game time and audio and opens a pause dialog showing the map.
 * Taps arrive through TouchManager's unpausable touch event. Tapping the button itself toggles
 * pause. While paused, the help and home colliders unpause first and then go on to their action.
 * The dialog's continue and home events call the same coroutines.
 */
using UnityEngine;
using System.Collections;

public class AdventurePauseController : PauseController
{
	private const float kMoveDuration = 0.35f;
	
	private const float kMapSpacingX = 250;
	private const float kMapSpacingY = 225;
	
	private const float kMapMaxWidth = 700;
	private const float kMapMaxHeight = 500;
	
	public GameObject DialogPrefab;
	
	private Collider continueCollider;
	private Collider helpCollider;
	private Collider homeCollider;
	
	private AdventureDialogPauseController dialog;
	
	private AdventureGameController gameController;
	
	private bool isBusy = false;
	
	private CameraController uiCameraController;
	private Camera uiCamera;

	public void Awake()
	{
		base.Awake();

		gameController = FindObjectOfType(typeof(AdventureGameController)) as AdventureGameController;
		// The game controller is initialised before the dialog loads its adventure.
		gameController.Initialize();
		
		// instantiate dialog now so that even the map is updated with spinning adventure data
		GameObject dialogObject = Instantiate(DialogPrefab) as GameObject;
		dialogObject.transform.parent = transform.parent;
		dialogObject.SetActive(false);
		
		dialog = dialogObject.GetComponent<AdventureDialogPauseController>();
		dialog.LoadExisting(gameController.Adventure);
		dialog.OnContinue += onContinue;
		dialog.OnHome += onHome;
		
		// position ourselves relative to the ui camera, initializing it right away
		uiCameraController = transform.parent.GetComponent<CameraController>();
		// The camera is initialised first, then the button is anchored at a fixed offset from its
		// top-right corner.
		uiCameraController.InitializeCamera();
		uiCamera = uiCameraController.camera;
		transform.position = uiCameraController.TopRight + new Vector3(-110, -90, kMapMaxHeight);
	}
	
	void OnEnable()
	{
		TouchManager.OnUnpausableTouchStarted += OnUnpausableTouchStarted;
	}
	
	void OnDisable()
	{
		TouchManager.OnUnpausableTouchStarted -= OnUnpausableTouchStarted;
	}
	
	void OnUnpausableTouchStarted(TouchManagerTouch touch)
	{
		if (!isEnabled) return;
		
		// A touch on this button's own collider toggles pause and skips the dialog checks.
		if (TouchManager.HitsCollider(touch, collider, uiCamera))
		{
			if (isPaused) StartCoroutine(unpause());
			else StartCoroutine(pause());
			return;
		}
		
		if (isPaused)
		{
			if (TouchManager.HitsCollider(touch, helpCollider, uiCamera))
			{
				StartCoroutine(goHelp());
				return;
			}
			if (TouchManager.HitsCollider(touch, continueCollider, uiCamera))
			{
				StartCoroutine(unpause());
				return;
			}
			if (TouchManager.HitsCollider(touch, homeCollider, uiCamera))
			{
				StartCoroutine(goHome());
				return;
			}
		}
	}
	
	IEnumerator pause()
	{
		if (isPaused || isBusy) yield break;
		
		// Time stops before the dialog is shown.
		Time.timeScale = 0;
		
		AudioManager[] findAudioManagers = FindObjectsOfType<AudioManager>();
		foreach (var findAudioManager in findAudioManagers) findAudioManager.Pause();

		// after timescale, can easily rely on state param to determine if we are busy still
		isPaused = true;
		dialog.gameObject.SetActive(true);
		dialog.Show();
	}
	
	IEnumerator unpause()
	{
		if (!isPaused || isBusy) yield break;
		
		AudioManager[] findAudioManagers = FindObjectsOfType<AudioManager>();
		foreach (var findAudioManager in findAudioManagers) findAudioManager.Resume();

		// Audio resumes while the dialog is still hiding, and isPaused is cleared only after the
		// hide finishes.
		yield return StartCoroutine(dialog.Hide());
		
		dialog.gameObject.SetActive(false);
		isPaused = false;
		
		// check explore state - if we are exploring we can't unpause everything yet
		if (gameController != null)
		if (gameController.Explore != null)
		if (gameController.Explore.IsExploring) yield break;
		
		Time.timeScale = 1;
	}
	
	void onContinue()
	{
		StartCoroutine(unpause());
	}
	
	void onHome()
	{
		StartCoroutine(goHome());
	}
	
	/// <summary>
	/// Runs in order: unpause, stop exploring, then show help.
	/// </summary>
	IEnumerator goHelp()
	{
		yield return StartCoroutine(unpause());

		yield return StartCoroutine(gameController.Explore.StopExploring());
		
		yield return StartCoroutine(gameController.ShowHelp());
	}
	
	IEnumerator goHome()
	{
		// unpause the simulator before we go home
		yield return StartCoroutine(unpause());
		
		// Unpausing first lets time run again before Main loads, and turning input off stops
		// further taps.
		IsEnabled = false;
		
		LoaderController.Loader.LoadLevel("Main", true, true, null);
	}
}
