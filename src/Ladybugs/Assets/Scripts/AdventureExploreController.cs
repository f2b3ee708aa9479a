/*
 * A UI button that lets the player zoom the main game camera out and pan around the level by
 * touch. A tap on the button while the game is enabled starts explore, which pauses time, hides
 * the help, pause and property-bag UI, and zooms to ZoomMin. While exploring, other touches drag
 * the camera, and a drag that ends with motion carries on with decaying momentum. A second tap on
 * the button, or StopExploring, clears isExploring so explore pans back, zooms to 1 and restores
 * the UI. isBusy stops a second sequence from starting mid-run, and all timing uses
 * realtimeSinceStartup so it keeps running while timeScale is 0.
 */
using UnityEngine;
using System.Collections;

public class AdventureExploreController : MonoBehaviour
{
	public bool IsExploring { get { return isExploring; } }

	/// <summary>
	/// Size of the sliding window of recent drag samples used to work out the release velocity.
	/// </summary>
	protected const int kMaxDragMoveCount = 5;

	protected AdventureGameController gameController;
	
	protected bool isEnabled = false;
	
	protected bool isVisible = false;
	
	protected bool isExploring = false;
	
	protected bool isBusy = false;

	protected CameraController gameCameraController;
	
	protected CameraController uiCameraController;

	protected ParallaxManager parallaxManager;
	
	protected Camera uiCamera;
	
	protected bool dragIsActive = false;
	
	protected Vector3 dragCameraStartPosition = Vector3.zero;
	
	protected Vector3 dragCameraLastPosition = Vector3.zero;

	protected int dragTouchId = -1;
	
	protected float dragTimeLast = 0;
	
	protected int dragMoveCount = 0;
	
	/// <summary>
	/// dragMoveTime and dragMoveVector are parallel arrays, and index dragMoveCount - 1 holds the
	/// newest sample.
	/// </summary>
	protected float[] dragMoveTime = new float[kMaxDragMoveCount];
	
	protected Vector3[] dragMoveVector = new Vector3[kMaxDragMoveCount];

	private Renderer enabledRenderer = null;

	private Renderer disabledRenderer = null;

	void Awake()
	{
		gameController = FindObjectOfType(typeof(AdventureGameController)) as AdventureGameController;
		gameCameraController = Camera.main.GetComponent<CameraController>();
		
		// updateState shows exactly one of these two renderers, this object's own or the child
		// named "Disabled".
		enabledRenderer = renderer;
		disabledRenderer = transform.FindChild("Disabled").renderer;

		uiCameraController = transform.parent.GetComponent<CameraController>();
		// The UI camera belongs to the parent and is initialized before its camera and TopLeft are
		// read below.
		uiCameraController.InitializeCamera();
		uiCamera = uiCameraController.camera;
		
		parallaxManager = FindObjectOfType(typeof(ParallaxManager)) as ParallaxManager;
		
		// Pins the button 90 units right of and 90 below the UI camera's top-left corner; zero
		// scale keeps it invisible until Show grows it.
		transform.position = uiCameraController.TopLeft + new Vector3(90, -90, 500);
		transform.localScale = Vector3.zero;
	}
	
	void OnEnable()
	{
		// Handlers are added in OnEnable and removed in OnDisable, so a disabled component gets no
		// touch callbacks.
		TouchManager.OnUnpausableTouchStarted += OnUnpausableTouchStarted;
		TouchManager.OnUnpausableTouchMoved += OnUnpausableTouchMoved;
		TouchManager.OnUnpausableTouchEnded += OnUnpausableTouchEnded;
	}
	
	void OnDisable()
	{
		TouchManager.OnUnpausableTouchStarted -= OnUnpausableTouchStarted;
		TouchManager.OnUnpausableTouchMoved -= OnUnpausableTouchMoved;
		TouchManager.OnUnpausableTouchEnded -= OnUnpausableTouchEnded;
	}

	void OnUnpausableTouchStarted(TouchManagerTouch touch)
	{
		if(isEnabled == false) {
			return;
		}

		if(gameController.Pause.IsPaused == true) {
			return;
		}

		// The game-enabled check guards only the start, because explore itself sets
		// gameController.IsEnabled to false.
		if(isExploring == false) {
			// Make sure game is enabled
			if(gameController.IsEnabled == false) {
				return;
			}

			if(TouchManager.HitsCollider(touch, collider, uiCamera)) {
				StartCoroutine(explore(true));
	        }
		} else {
			if(TouchManager.HitsCollider(touch, collider, uiCamera)) {
				// A tap on the button while exploring ends the wait loop in explore; any other
				// touch starts a drag if none is active.
				isExploring = false;
			} else if(dragIsActive == false) {
				dragIsActive = true;
				dragTouchId = touch.id;
				// Starting at -1 means the first move only bumps the count to 0 and records no
				// sample, because dragTimeLast still holds the time from an earlier drag.
				dragMoveCount = -1;
				dragCameraStartPosition = gameCameraController.transform.position;
				dragCameraLastPosition = dragCameraStartPosition;
			}
		}
	}
	
	void OnUnpausableTouchMoved(TouchManagerTouch touch)
	{
		if(isEnabled == false) {
			return;
		}

		if(dragIsActive == false || touch.id != dragTouchId) {
			return;
		}
		
		float timeNow = Time.realtimeSinceStartup;	
		
		// Start minus last moves the camera opposite to the finger, so the scene follows the
		// finger; dividing by Zoom makes the same swipe move the camera less at higher zoom.
		Vector3 newCameraDelta = touch.startPositionScreen - touch.lastPositionScreen;
		newCameraDelta *= gameCameraController.AspectScaleY / gameCameraController.Zoom;
		// The position is rebuilt from the drag start on each move rather than added up step by
		// step, so clamping at an edge does not build up drift.
		Vector3 newCameraPosition = dragCameraStartPosition + newCameraDelta;
		newCameraPosition = gameCameraController.ConstrainPosition(newCameraPosition);
		gameCameraController.SetPosition(newCameraPosition);
		
		float timeDelta = timeNow - dragTimeLast;
		Vector3 moveVector = newCameraPosition - dragCameraLastPosition;
		// Once five samples are held, the oldest is shifted out; otherwise the count grows, e.g.
		// -1 to 0 on the first move and up to 5 after that.
		if(dragMoveCount >= kMaxDragMoveCount) {
			for(int i = 0; i < (kMaxDragMoveCount - 1); ++i) {
				dragMoveTime[i] = dragMoveTime[i + 1];
				dragMoveVector[i] = dragMoveVector[i + 1];
			}
		} else {
			dragMoveCount += 1;
		}
		
		if(dragMoveCount > 0) {
			dragMoveTime[dragMoveCount - 1] = timeDelta;
			dragMoveVector[dragMoveCount - 1] = moveVector;
		}
		
		dragTimeLast = timeNow;
		dragCameraLastPosition = newCameraPosition;
	}
	
	void OnUnpausableTouchEnded(TouchManagerTouch touch)
	{
		if(isEnabled == false) {
			return;
		}

		if(dragIsActive == false || touch.id != dragTouchId) {
			return;
		}

		dragIsActive = false;
		StartCoroutine(momentumDrag());
	}
	
	/// <summary>
	/// Needs at least two samples. It sums the newest samples, going backwards, until at least 0.5
	/// s is covered: with 0.2 s samples it takes three (0.6 s). The summed vector divided by that
	/// time gives units per second.
	/// </summary>
	IEnumerator momentumDrag()
	{
		if(dragMoveCount < 2) {
			yield break;
		}
		
		// Compute last time and vector of motion
		float totalTime = 0;
		Vector3 totalVector = Vector3.zero;
		for(int i = (dragMoveCount - 1); i >= 0 && totalTime < 0.5f; --i) {
			totalTime += dragMoveTime[i];
			totalVector += dragMoveVector[i];
		}
		
		Vector3 vector = totalVector / totalTime;
		Vector3 position = gameCameraController.transform.position;
		float timeLast = Time.realtimeSinceStartup;
		// The glide stops when a new drag starts, the button is disabled, or the squared speed
		// falls to 10 or below (about 3.16 units per second).
		while(dragIsActive == false && isEnabled == true && vector.sqrMagnitude > 10) {
			float timeNow = Time.realtimeSinceStartup;
			float timeElapsed = timeNow - timeLast;
			timeLast = timeNow;
			
			position = position + vector * timeElapsed;
			position = gameCameraController.ConstrainPosition(position);
			gameCameraController.SetPosition(position);
			
			// Each frame keeps 90% of the speed, e.g. 100, 90, 81, so how fast it slows depends on
			// the frame rate.
			vector = Vector3.Lerp(vector, Vector3.zero, 0.1f);
			yield return null;
		}
	}
	
	public bool IsEnabled
	{
		get { return isEnabled; }
		set {
			isEnabled = value;
			updateState();
		}
	}
	
	public bool IsVisible
	{
		get { return isVisible; }
	}

	private void updateState()
	{
		bool isEnabled = this.isEnabled;
		enabledRenderer.enabled = isEnabled;
		disabledRenderer.enabled = !isEnabled;
	}
	
	IEnumerator zoomTo(float zoomTo, Vector3 toPosition, float duration)
	{			
		// Fade shadow layer
		ShadowLayerController shadowLayer = gameController.CurrentTile.ShadowLayer;
		if(shadowLayer != null) {
			// Zooming in below 1 fades the tile's shadow layer out; zooming back to 1 or more
			// fades it in over the same duration.
			if(zoomTo < 1.0f) {
				StartCoroutine(shadowLayer.FadeOut(duration));
			} else {
				StartCoroutine(shadowLayer.FadeIn(duration));
			}
		}
		
		float startZoom = gameCameraController.Zoom;
		float endZoom = zoomTo;
		Vector3 startPosition = gameCameraController.transform.position;
		// The target is constrained for the end zoom, not the current one, so the camera does not
		// finish outside the bounds allowed at that zoom.
		Vector3 endPosition = gameCameraController.ConstrainPosition(toPosition, endZoom);
		float time = 0.0f;
		float timeLast = Time.realtimeSinceStartup;
		while(time < 1.0f) {
			float timeNow = Time.realtimeSinceStartup;
			float timeElapsed = (timeNow - timeLast) / duration;
			// Progress goes up by real elapsed time over duration and is clamped, so the last
			// frame lands exactly on the end zoom and position.
			time = Mathf.Clamp01(time + timeElapsed);
			timeLast = timeNow;
			
			float zoom = FloatEasing.linear(startZoom, endZoom, time);
			gameCameraController.Zoom = zoom;
			
			Vector3 position = Vector3Easing.linear(startPosition, endPosition, time);
			gameCameraController.SetPosition(position);
			
			yield return null;
		}
	}
	
	IEnumerator explore(bool pause)
	{
		// isBusy rejects a second tap or tutorial call until the full zoom-out, explore and
		// zoom-in run has finished.
		if(isBusy) {
			yield break;
		}
		isBusy = true;

		isExploring = true;
		if(pause) {
			// With timeScale at 0, every wait in this sequence relies on realtime easing.
			Time.timeScale = 0;
		}
		gameController.IsEnabled = false;
		gameController.IsTracking = false;

		// Gradually fade out help
		StartCoroutine(gameController.Help.Hide());
		StartCoroutine(gameController.Pause.Hide());
		StartCoroutine(gameController.PropertyBag.Hide());

		Vector3 cameraPositon = gameCameraController.transform.position;
		yield return StartCoroutine(zoomTo(gameCameraController.ZoomMin, cameraPositon, 2f));
		
		Vector3 cameraPositionZoomedOut = gameCameraController.transform.position;
		parallaxManager.IsPaused = true;
		// Holds the zoomed-out view until a tap on the button or StopExploring clears isExploring.
		while(isExploring) {
			yield return null;
		}
		
		// The camera returns to the zoomed-out start at 1024 units per second, e.g. 2048 units
		// away takes 2 s; with no pan the move is skipped.
		float panDuration = (gameCameraController.transform.position - cameraPositionZoomedOut).magnitude / 1024f;
		if(panDuration != 0) {
			yield return StartCoroutine(Vector3Easing.MoveToWithRealtime(
				gameCameraController.transform,
				cameraPositionZoomedOut,
				panDuration,
				Vector3Easing.EaseTypeEnum.EaseInOutQuad,
				null));
		}
		parallaxManager.IsPaused = false;
		// Zooms back to 1 at the position the camera had before exploring.
		yield return StartCoroutine(zoomTo(1.0f, cameraPositon, 2f));

		isBusy = false;
		// Time resumes only if this call paused it and the pause menu is not open.
		if(gameController.Pause.IsPaused == false && pause) {
			Time.timeScale = 1;
		}

		// Gradually fade in help
		StartCoroutine(gameController.Help.Show());
		StartCoroutine(gameController.Pause.Show());
		StartCoroutine(gameController.PropertyBag.Show());
		gameController.IsEnabled = true;
		gameController.IsTracking = true;
	}

	/// <summary>
	/// Runs the same sequence as explore with pausing, but leaves the pause UI alone and can be
	/// yielded on by a caller.
	/// </summary>
	public IEnumerator TutorialExplore()
	{
		if(isBusy) {
			yield break;
		}
		isBusy = true;

		isExploring = true;
		Time.timeScale = 0;
		gameController.IsEnabled = false;
		gameController.IsTracking = false;

		// Gradually fade out help
		StartCoroutine(gameController.Help.Hide());
		StartCoroutine(gameController.PropertyBag.Hide());

		Vector3 cameraPositon = gameCameraController.transform.position;
		yield return StartCoroutine(zoomTo(gameCameraController.ZoomMin, cameraPositon, 2f));
		
		Vector3 cameraPositionZoomedOut = gameCameraController.transform.position;
		parallaxManager.IsPaused = true;
		while(isExploring) {
			yield return null;
		}
		
		float panDuration = (gameCameraController.transform.position - cameraPositionZoomedOut).magnitude / 1024f;
		if(panDuration != 0) {
			yield return StartCoroutine(Vector3Easing.MoveToWithRealtime(
				gameCameraController.transform,
				cameraPositionZoomedOut,
				panDuration,
				Vector3Easing.EaseTypeEnum.EaseInOutQuad,
				null));
		}
		parallaxManager.IsPaused = false;
		yield return StartCoroutine(zoomTo(1.0f, cameraPositon, 2f));

		isBusy = false;
		if(gameController.Pause.IsPaused == false) {
			Time.timeScale = 1;
		}

		// Gradually fade in help
		StartCoroutine(gameController.Help.Show());
		StartCoroutine(gameController.PropertyBag.Show());
		gameController.IsEnabled = true;
		gameController.IsTracking = true;
	}

	/// <summary>
	/// Ends exploring and then waits until isBusy clears, meaning the pan back and zoom in are
	/// done; called during the zoom-out, the sequence skips its wait loop and returns at once.
	/// </summary>
	public IEnumerator StopExploring()
	{
		if(isBusy == false && isExploring == false) {
			yield break;
		}
		isExploring = false;

		while(isBusy == true) {
			yield return null;
		}
	}

	public IEnumerator Show()
	{
		// An overshoot pop from 1.2 to 0.9 to 1.0 over 0.6 real seconds, after which the button
		// becomes enabled and visible.
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(
			transform,
			new Vector3(1.2f, 1.2f, 1.2f),
			0.25f,
			Vector3Easing.EaseTypeEnum.EaseOutQuad,
			null));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(
			transform,
			new Vector3(0.9f, 0.9f, 0.9f),
			0.2f,
			Vector3Easing.EaseTypeEnum.EaseInOutQuad,
			null));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(
			transform,
			new Vector3(1.0f, 1.0f, 1.0f),
			0.15f,
			Vector3Easing.EaseTypeEnum.EaseInQuad,
			null));
		transform.localScale = new Vector3(1, 1, 1);
		IsEnabled = true;
		isVisible = true;
	}
	
	public IEnumerator Hide()
	{
		// Swells to 1.2 and then shrinks to zero over 0.4 real seconds before it is disabled.
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(
			transform,
			new Vector3(1.2f, 1.2f, 1.2f),
			0.15f,
			Vector3Easing.EaseTypeEnum.EaseOutQuad,
			null));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(
			transform,
			Vector3.zero,
			0.25f,
			Vector3Easing.EaseTypeEnum.EaseInQuad,
			null));
		IsEnabled = false;
		isVisible = false;
	}
}
