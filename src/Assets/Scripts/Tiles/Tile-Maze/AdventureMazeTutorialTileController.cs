/*
 * Runs a scripted tutorial on a maze tile. Once the base tile has started, game input is switched
 * off and a jester helper flies in. A chain of coroutines then runs in order: helperIntroduce
 * starts helperExplore, which starts helperHelp, which starts helperTouch, and each starts the
 * next only when it is done. At each step a coroutine sets tutorialState to a waiting value and
 * polls it every frame, and OnTouchStarted moves it to the matching touched value when the
 * expected target is hit. OnTileBuild must run before the coroutines, because it creates the path
 * helper and takes the jester from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AdventureMazeTutorialTileController : AdventureMazeTileController
{
	/// <summary>
	/// The states come in Waiting/Touched pairs, which act as a handshake: a coroutine sets the
	/// waiting state and polls, and only OnTouchStarted sets the touched state.
	/// </summary>
	private enum TutorialStateEnum
	{
		JustStartedState = 0,
		WaitingForExploreTouchState,
		ExploreTouchedState,
		WaitingForHelpTouchState,
		HelpTouchedState,
		WaitingForPlayTouchState,
		PlayTouchedState,
		CompletedState,
	}

	/// <summary>
	/// Pointer graphic that handShow pops in, handRaiseLower moves and handHide shrinks to zero
	/// scale; OnTileBuild hides it at first.
	/// </summary>
	public GameObject		Hand;
	/// <summary>
	/// Bobbing arrow driven by arrowPointAt; OnTileBuild copies its layer onto the jester so both
	/// draw on the same layer.
	/// </summary>
	public GameObject		Arrow;

	/// <summary>
	/// Polled by the tutorial coroutines and advanced only by OnTouchStarted.
	/// </summary>
	private TutorialStateEnum		tutorialState	= TutorialStateEnum.JustStartedState;
	/// <summary>
	/// Taken from the path helper in OnTileBuild; helperHelp moves it from the arrow's layer back
	/// to this tile's layer.
	/// </summary>
	private JesterBugController		jesterBug;
	/// <summary>
	/// While true, a running arrowPointAt keeps bobbing and a new call returns at once; arrowHide
	/// clears it.
	/// </summary>
	private bool					isPointingAt	= false;


	//---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
	// Метод, MetaData
	/// <summary>
	/// Gets the meta data.
	/// </summary>
	/// <value>
	/// The meta data.
	/// </value>
	public static new TileMetaDataStruct MetaData
	{
		// Builds a new struct on every read; because the property is declared with new, the value
		// seen depends on the static type it is read through.
		get
		{
			return new TileMetaDataStruct
			(
				TileIdEnum.MazeTutorialTileId,
				TileIdEnum.MazeTutorialTileId,
				0,
				LevelEnum.NONE,
				false,
				true,
				true,
				"WhimsicalStyle"
			);
		}
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, OnEnable
    // OnEnable is called when the object becomes enabled and active.
    private void OnEnable()
    {
        // Delegates compare equal by target and method, so the new delegate built in OnDisable
        // removes this one and the static event no longer calls into a disabled tile.
        TouchManager.OnUnpausableTouchStarted += new Action<TouchManagerTouch>(OnTouchStarted);
    }


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, OnDisable
    // OnDisable is called when the behaviour becomes disabled or inactive.
    private void OnDisable()
    {
        TouchManager.OnUnpausableTouchStarted -= new Action<TouchManagerTouch>(OnTouchStarted);
    }


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Called when the tile is about to start.
    protected override void OnTileBuild()
    {
		// The base build runs first; the helper path is then made a child of this tile so it moves
		// and is destroyed with it.
		base.OnTileBuild();

		// Создает вспомогательные грани
		GameObject	pathHelperObject	= Instantiate(gameController.PathHelperPrefab) as GameObject;
		pathHelperObject.transform.parent	= this.transform;

		// Получает компонент AdventureHelperPathController из вспомогательного пути
		pathHelper		= pathHelperObject.GetComponent<AdventureHelperPathController>();

		// Получает jesterBug из AdventureHelperPathController pathHelper
		jesterBug		= pathHelper.Jester;

		// The jester and all its children take the arrow's layer, so it draws alongside the UI
		// arrow during the explore and help steps.
		setLayer(jesterBug.gameObject, Arrow.layer);

		// Both stay hidden until the tutorial coroutines show them.
		Hand.SetActive(false);
		Arrow.SetActive(false);
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, setLayer
	private void setLayer(GameObject obj, int layer)
	{
		// Recurses through the whole hierarchy, so every descendant at any depth gets the layer,
		// not just direct children.
		obj.layer = layer;
		foreach (Transform t in obj.transform)
		{
			setLayer(t.gameObject, layer);
		}
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Called when the tile starts.
	protected override IEnumerator OnTileStart()
	{
		// Waits for the base start to finish before switching the game controller off, so the base
		// cannot turn input back on afterwards.
		yield return StartCoroutine(base.OnTileStart());

		gameController.IsEnabled	= false;

		// Not awaited; the tutorial chain runs on while OnTileStart returns.
		StartCoroutine(helperIntroduce());
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, OnTouchStarted
    private void OnTouchStarted(TouchManagerTouch touch)
    {
		// The three checks are independent, and each fires only from its own waiting state, so
		// touches at other times or on other targets are ignored.
		if
		(
			TouchManager.HitsCollider(touch, gameController.Explore.collider, gameController.UICameraController.camera) &&
			tutorialState == TutorialStateEnum.WaitingForExploreTouchState
		)
		{
			tutorialState	= TutorialStateEnum.ExploreTouchedState;
		}

		if
		(
			TouchManager.HitsCollider(touch, gameController.Help.collider, gameController.UICameraController.camera) &&
			tutorialState == TutorialStateEnum.WaitingForHelpTouchState
		)
		{
			tutorialState	= TutorialStateEnum.HelpTouchedState;
		}

		// For the play step, any touch that misses the UI counts.
		if
		(
			!gameController.HitsUI(touch) &&
			tutorialState == TutorialStateEnum.WaitingForPlayTouchState
		)
		{
			tutorialState	= TutorialStateEnum.PlayTouchedState;
		}

    }


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, ShowHelp
    /// <summary>
    /// Shows the help.
    /// </summary>
    public override IEnumerator ShowHelp()
	{
		// Converts the solution's end cell to a Vector2 and waits while the helper path is shown
		// up to it.
		Vector2		endCell		= new Vector2(mazeController.Maze.Solution.EndCellPosition.x, mazeController.Maze.Solution.EndCellPosition.y);
		yield return StartCoroutine(HelperPathShowTo(endCell));
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, arrowPointAt
	private IEnumerator arrowPointAt(Vector3 toPosition, Vector3 fromPosition, float radiusMin, float radiusMax)
	{
		// Stops a second arrow loop from starting while one is already running.
		if (isPointingAt)
		{
			yield break;
		}
		isPointingAt	= true;

		Arrow.SetActive(true);
		// The arrow sits on the line at the given angle from the target and bobs between radiusMin
		// and radiusMax; the callers use 120 and 160.
		float		angle		= PathController.AngleBetween(toPosition, fromPosition);
		Vector3		position0	= toPosition + PathController.ProjectedOffset(angle, radiusMin);
		Vector3		position1	= toPosition + PathController.ProjectedOffset(angle, radiusMax);
		Arrow.transform.position		= position1;
		// It starts at zero scale at the far point, then pops to 0.7, eases back to 0.5 and
		// settles at 0.6, taking 0.55 s in all.
		Arrow.transform.localScale		= Vector3.zero;

		Arrow.transform.eulerAngles		= new Vector3(0.0f, 0.0f, angle + 180.0f);
		// show
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(Arrow.transform, new Vector3(0.7f, 0.7f, 0.7f), 0.25f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(Arrow.transform, new Vector3(0.5f, 0.5f, 0.5f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(Arrow.transform, new Vector3(0.6f, 0.6f, 0.6f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInQuad));
		// Each bob pass takes 0.5 s, and the flag is checked only between passes, so after
		// arrowHide the arrow finishes its current pass before it shrinks away.
		while (isPointingAt)
		{
			yield return StartCoroutine(Vector3Easing.MoveToWithRealtime(Arrow.transform, position0, 0.25f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			yield return StartCoroutine(Vector3Easing.MoveToWithRealtime(Arrow.transform, position1, 0.25f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		}
		// hide
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(Arrow.transform, new Vector3(0.7f, 0.7f, 0.7f), 0.15f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(Arrow.transform, new Vector3(0.0f, 0.0f, 0.0f), 0.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, arrowHide
	private void arrowHide()
	{
		// Returns at once; the running arrowPointAt shrinks the arrow to zero scale but leaves the
		// Arrow object active.
		isPointingAt	= false;
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, handShow
	private IEnumerator handShow(Vector3 position)
	{
		Hand.SetActive(true);
		// The shadow gets its raised offset (radius 60 at -45°) to match the hand's raised start;
		// handRaiseLower(true) later takes it down to 0.
		Hand.transform.localScale	= new Vector3(1.0f, 1.0f, 1.0f);
		// Adjust the shadow.
		ShadowController		shadow		= Hand.GetComponent<ShadowController>();

		if (shadow != null)
		{
			shadow.UpdateStaticShadow(PathController.ProjectedOffset(-45.0f, 60.0f));
		}
		Hand.transform.position		= position;
		Hand.transform.localScale	= new Vector3(0.0f, 0.0f, 0.0f);
		// Show the hand.
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(Hand.transform, new Vector3(1.2f, 1.2f, 1.2f), 0.25f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(Hand.transform, new Vector3(0.9f, 0.9f, 0.9f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(Hand.transform, new Vector3(1.0f, 1.0f, 1.0f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInQuad));
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, handHide
	private IEnumerator handHide()
	{
		// The hand stays active at zero scale; handShow sets the scale again before its next use.
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(Hand.transform, new Vector3(1.2f, 1.2f, 1.2f), 0.15f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(Hand.transform, new Vector3(0.0f, 0.0f, 0.0f), 0.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, handRaiseLower
	private IEnumerator handRaiseLower(bool lower)
	{
		// Lowering moves the hand by offset(-45°, 60) while the shadow radius goes from 60 to 0,
		// and raising does the reverse, over 0.5 s of real time; at 0.25 s, t is 0.5, so the eased
		// shadow radius is 30.
		Vector3		fromPosition		= Hand.transform.position;
		Vector3		toPosition			= fromPosition + PathController.ProjectedOffset(-45.0f, 60.0f);
		float		fromShadowRadius	= 60.0f;
		float		toShadowRadius		= 0.0f;

		if (!lower)
		{
			toPosition			= fromPosition + PathController.ProjectedOffset(-45.0f, -60.0f);
			toShadowRadius		= 60.0f;
			fromShadowRadius	= 0.0f;
		}

		ShadowController		shadow		= Hand.GetComponent<ShadowController>();
		float					startTime	= Time.realtimeSinceStartup;
		float					time		= 0.0f;
		// t is clamped to 1, so the last frame places the hand and shadow at the end values before
		// the loop exits.
		while (time < 1.0f)
		{
			time					= Mathf.Clamp01((Time.realtimeSinceStartup - startTime) / 0.5f);
			float		shadowRadius	= FloatEasing.easeInOutQuad(fromShadowRadius, toShadowRadius, time);

			if (shadow != null)
			{
				shadow.UpdateStaticShadow(PathController.ProjectedOffset(-45.0f, shadowRadius));
			}
			Hand.transform.position	= Vector3Easing.easeInOutQuad(fromPosition, toPosition, time);

			yield return null;
		}
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, helperIntroduce
	private IEnumerator helperIntroduce()
	{
		yield return new WaitForSeconds(0.5f);
		StartCoroutine(NarrationController.Manager.Tutorial(0.5f, 0));

		gameController.IsEnabled					= false;
		gameController.Explore.collider.enabled		= false;
		gameController.Pause.collider.enabled		= false;
		gameController.Help.collider.enabled		= false;

		// The jester starts below and to the right of the UI's bottom-right corner and ends 300
		// units right of the bug. That end point is mapped from game-camera world space through
		// screen space into UI-camera world space.
		Vector3		startPosition		= gameController.UICameraController.BottomRight + new Vector3(-400.0f, -200.0f, 0.0f);
		Vector3		endPosition			= gameController.Bug.transform.position + new Vector3(300.0f, 0.0f, 0.0f);
		endPosition					= gameController.CameraController.camera.WorldToScreenPoint(endPosition);
		endPosition					= gameController.UICameraController.camera.ScreenToWorldPoint(endPosition);
		Vector3[]	path				=
		{
			startPosition,
			new Vector3(startPosition.x - 50.0f, endPosition.y - 50.0f, 0.0f),
			new Vector3(startPosition.x - 500.0f, endPosition.y, 0.0f),
			endPosition,
		};
		// The four control points are passed through ModifyPath and then set to airborne depth.
		path						= PathController.ModifyPath(path, 0, path.Length - 1, true, true);
		path						= PathController.SetZ(path, kEnvironmentAirborneZ);
		jesterBug.gameObject.SetActive(true);
		jesterBug.AutoFace();
		jesterBug.FlyWithRealtime();
		jesterBug.transform.position			= path[0];
		// Flight speed is about 650 units per second, so a 1300-unit path takes 2 s.
		float		duration					= PathController.PathLength(path) / 650.0f;
		yield return StartCoroutine(Vector3Easing.MovePath(jesterBug.transform, path, duration, FloatEasing.EaseTypeEnum.EaseOutQuad));
		// Not awaited; helperIntroduce ends once helperExplore has started.
		StartCoroutine(helperExplore());
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, pauseWithRealtime
	private IEnumerator pauseWithRealtime(float duration)
	{
		// Yields frame by frame until real elapsed time reaches duration, so it ignores time
		// scale; a zero or negative duration returns without yielding.
		float		startTime		= Time.realtimeSinceStartup;
		float		elapsedTime		= 0.0f;
		while (elapsedTime < duration)
		{
			elapsedTime			= Time.realtimeSinceStartup - startTime;
			yield return null;
		}
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, helperExplore
	private IEnumerator helperExplore()
	{
		Vector3		explorePosition		= gameController.Explore.transform.position;
		// This shifted z is used both for the arrow target and for the hand's depth later.
		explorePosition.z				-= 0.5f;
		Vector3		startPosition		= jesterBug.transform.position;
		Vector3		endPosition			= explorePosition + new Vector3(35.0f, -120.0f, 0.0f);
		Vector3[]	path				=
		{
			startPosition,
			new Vector3(),
			endPosition,
		};
		// The middle control point sits 100 units right of the end point, level with the start,
		// which bends the flight before it drops toward the button.
		path[1]						= new Vector3(path[2].x + 100.0f, path[0].y, 0.0f);

		// Points are spaced about 50 units apart before modifying, and the jester then flies at
		// about 600 units per second.
		path						= PathController.EqualizeBezierPath(path, 50.0f);
		path						= PathController.ModifyPath(path, 0, path.Length - 1, true, true);
		path						= PathController.SetZ(path, kEnvironmentAirborneZ);
		float		duration			= PathController.PathLength(path) / 600.0f;
		yield return StartCoroutine(Vector3Easing.MovePath(jesterBug.transform, path, duration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		// Auto-facing is stopped so RotateTo can turn the jester toward the explore button; the
		// -90 turns the path angle into the sprite's facing.
		jesterBug.StopAutoFacing();
		StartCoroutine(Vector3Easing.RotateTo(jesterBug.transform, new Vector3(0.0f, 0.0f, PathController.AngleBetween(jesterBug.transform.position, explorePosition) - 90.0f), 0.2f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return StartCoroutine(Vector3Easing.MoveBy(jesterBug.transform, new Vector3(50.0f, -260.0f, 0.0f), 0.85f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		StartCoroutine(NarrationController.Manager.Tutorial(0.0f, 1));
		gameController.Explore.collider.enabled	= true;
		// tutorialState is set after the arrow starts, so an explore tap made before this line
		// does not count.
		StartCoroutine(arrowPointAt(explorePosition, jesterBug.transform.position, 120.0f, 160.0f));
		tutorialState				= TutorialStateEnum.WaitingForExploreTouchState;
		while (tutorialState != TutorialStateEnum.ExploreTouchedState)
		{
			yield return null;
		}
	
		arrowHide();
		// Disables the explore button.
		gameController.Explore.collider.enabled		= false;
		// Help stays off while exploring is shown, so only the scripted demo runs.
		gameController.Help.IsEnabled				= false;
		// Animates the explore button.
		StartCoroutine(gameController.Explore.TutorialExplore());
		// The jester is parented to a new container at its own position, so scaling the container
		// to 1.25 enlarges the jester about that point while the jester rotates on its own.
		GameObject		jesterContainer		= new GameObject("JesterContainer");
		jesterContainer.transform.parent			= jesterBug.transform.parent;
		jesterContainer.transform.position			= jesterBug.transform.position;
		jesterBug.transform.parent					= jesterContainer.transform;
		// Enlarges the jester container.
		StartCoroutine(Vector3Easing.ScaleToWithRealtime(jesterContainer.transform, new Vector3(1.25f, 1.25f, 1.25f), 2.5f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		// Rotates the jester.
		yield return StartCoroutine(FloatEasing.RotateToWithRealtime(jesterBug.transform, -85.0f, 2.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		// Shows the hand.
		Vector3		handPosition0		= GameController.UICameraController.Center + new Vector3(0.0f, 300.0f, 0.0f);
		handPosition0.z					= explorePosition.z;
		yield return StartCoroutine(handShow(handPosition0));
		yield return pauseWithRealtime(0.5f);
		// Lowers the hand.
		yield return StartCoroutine(handRaiseLower(true));
		yield return pauseWithRealtime(0.25f);
		// Moves the ground and hand up.
		handPosition0									= Hand.transform.position;
		Vector3			handPosition1					= handPosition0 + new Vector3(0.0f, kEnvironmentGrassZ, 0.0f);
		Vector3			cameraPosition0					= gameController.CameraController.transform.position;
		Vector3			cameraPosition1					= cameraPosition0 + new Vector3(0.0f, 900.0f, 0.0f);
		// The camera move is started but not awaited; it runs for the same kCameraShowDuration as
		// the awaited hand move, so both finish together.
		StartCoroutine(gameController.CameraController.MoveToWithRealtime(cameraPosition1, kCameraShowDuration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return StartCoroutine(Vector3Easing.MoveToWithRealtime(Hand.transform, handPosition1, kCameraShowDuration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return pauseWithRealtime(0.25f);
		// Moves the ground and hand back down.
		StartCoroutine(gameController.CameraController.MoveToWithRealtime(cameraPosition0, kCameraShowDuration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return StartCoroutine(Vector3Easing.MoveToWithRealtime(Hand.transform, handPosition0, kCameraShowDuration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return pauseWithRealtime(0.25f);
		// Raises the hand.
		yield return StartCoroutine(handRaiseLower(false));
		yield return pauseWithRealtime(0.5f);
		// Hide the hand.
		yield return StartCoroutine(handHide());
		// Rotates the jester.
		yield return StartCoroutine(FloatEasing.RotateToWithRealtime(jesterBug.transform, PathController.AngleBetween(jesterBug.transform.position, explorePosition) - 90.0f, kCameraShowDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		StartCoroutine(NarrationController.Manager.Tutorial(0.0f, 2));
		// Enables the explore button.
		gameController.Explore.collider.enabled		= true;
		// Waits for tap on the explore button.
		StartCoroutine(arrowPointAt(explorePosition, jesterBug.transform.position, 120.0f, 160.0f));
		// This second tap on explore ends the explore demo.
		tutorialState									= TutorialStateEnum.WaitingForExploreTouchState;
		while (tutorialState != TutorialStateEnum.ExploreTouchedState)
		{
			yield return null;
		}
		
		arrowHide();
		// Disables the explore button.
		gameController.Explore.collider.enabled		= false;
		// The container is shrunk back to 1 before the jester is returned to its old parent, so
		// the jester keeps its normal scale when the container is destroyed.
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(jesterContainer.transform, new Vector3(1.0f, 1.0f, 1.0f), 2.5f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

		jesterBug.transform.parent					= jesterContainer.transform.parent;
		UnityEngine.Object.Destroy(jesterContainer);

		// Waits until exploring has fully stopped before the help step begins.
		yield return StartCoroutine(gameController.Explore.StopExploring());

		// Disallows other button presses.
		gameController.IsEnabled			= false;
		gameController.Help.IsEnabled		= true;

		StartCoroutine(helperHelp());
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, helperHelp
	private IEnumerator helperHelp()
	{
		Vector3			helpPosition		= gameController.Help.transform.position;
		helpPosition.z						-= 0.5f;
		// The -90 turns the angle toward the help button into the sprite's facing, as in
		// helperExplore.
		float			angleToHelp			= PathController.AngleBetween(jesterBug.transform.position, helpPosition) - 90.0f;
		yield return StartCoroutine(FloatEasing.RotateTo(jesterBug.transform, angleToHelp, 0.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		StartCoroutine(NarrationController.Manager.Tutorial(0.0f, 3) );
		gameController.Help.collider.enabled			= true;

		StartCoroutine(arrowPointAt(helpPosition, jesterBug.transform.position, 120.0f, 160.0f));
		tutorialState									= TutorialStateEnum.WaitingForHelpTouchState;
		while (tutorialState != TutorialStateEnum.HelpTouchedState)
		{
			yield return null;
		}

		arrowHide();
		gameController.Help.collider.enabled	= false;
		gameController.Help.IsEnabled			= false;
		yield return new WaitForSeconds(0.5f);
		// Maps the jester from UI-camera world space through screen space into game-camera world
		// space and puts it on this tile's layer, so it stays at the same on-screen spot but now
		// belongs to the maze view.
		Vector3		jesterPosition		= gameController.UICameraController.camera.WorldToScreenPoint(jesterBug.transform.position);
		jesterPosition					= gameController.CameraController.camera.ScreenToWorldPoint(jesterPosition);
		setLayer(jesterBug.gameObject, this.gameObject.layer);
		jesterBug.transform.position	= jesterPosition;
		StartCoroutine(Vector3Easing.RotateTo(jesterBug.transform, new Vector3(0.0f, 0.0f, PathController.AngleBetween(jesterBug.transform.position, gameController.Bug.transform.position) - 90.0f), 0.25f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		jesterBug.AutoFace();

		// Finds the cell path from the bug's cell to the exit, then replaces the first point with
		// the bug's exact position so the shown path starts at the bug rather than the cell
		// center.
		Vector2			bugCell			= mazeController.CellForWorldPosition(gameController.Bug.transform.position);
		Vector2[]		pathCells		= mazeController.Maze.FindPath(bugCell, new Vector2(exitPosition.X, exitPosition.Y));

		Vector3[]		path			= PathForCells(mazeController, pathCells);
		path[0]							= gameController.Bug.transform.position;

		yield return StartCoroutine(pathHelper.TutorialShowPath(path, -20.0f));
		// Help is turned back on only after the path has been shown.
		gameController.Help.IsEnabled						= true;
		StartCoroutine(helperTouch());
	}


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    // Метод, helperTouch
	private IEnumerator helperTouch()
	{
		StartCoroutine(NarrationController.Manager.Tutorial(0, 4));
		Vector3		bugPosition			= gameController.Bug.transform.position;
		bugPosition						= gameController.CameraController.camera.WorldToScreenPoint(bugPosition);
		bugPosition						= gameController.UICameraController.camera.ScreenToWorldPoint(bugPosition);
		bugPosition.z					= kEnvironmentAirborneZ;
		// Uses the second cell of the solution, so the solution must hold at least two cells.
		Vector3		nextPosition		= CellPosition(mazeController.Maze.Solution.CellPositionArray[1].x, mazeController.Maze.Solution.CellPositionArray[1].y);
		nextPosition					= gameController.CameraController.camera.WorldToScreenPoint(nextPosition);
		nextPosition					= gameController.UICameraController.camera.ScreenToWorldPoint(nextPosition);
		nextPosition.z					= kEnvironmentAirborneZ;
		Vector3		offset				= nextPosition - bugPosition;

		// The hand works between 20% and 40% of the way from the bug to the next cell. position0
		// includes the raise offset (-45°, -60) because the hand arrives raised. If offset is
		// (100, 0), lowering lands the hand at bug + (20, 0), it then slides to bug + (40, 0),
		// raises, and moves back to position0.
		Vector3		position0			= bugPosition + (offset * 0.2f) + PathController.ProjectedOffset(-45.0f, -60.0f);
		Vector3		position1			= bugPosition + (offset * 0.4f);

		// The state is set and the game enabled before the hand appears, so a play touch made
		// during handShow already ends the loop.
		tutorialState					= TutorialStateEnum.WaitingForPlayTouchState;
		gameController.IsEnabled		= true;

		yield return StartCoroutine(handShow(position0));
		yield return new WaitForSeconds(0.25f);
		gameController.Explore.IsEnabled				= true;
		gameController.Help.IsEnabled					= true;
		gameController.Pause.IsEnabled					= true;
		gameController.Explore.collider.enabled			= true;
		gameController.Pause.collider.enabled			= true;
		gameController.Help.collider.enabled			= true;
		float		time				= 0.0f;
		// Each step runs only while still waiting, so after a play touch the remaining steps are
		// skipped. Each pause lasts 0.25 s of scaled time, because time grows by deltaTime / 0.25
		// each frame.
		do
		{
			if (tutorialState == TutorialStateEnum.WaitingForPlayTouchState)
			{
				yield return StartCoroutine(handRaiseLower(true));
			}
			time							= 0.0f;
			while (time < 1.0f && tutorialState == TutorialStateEnum.WaitingForPlayTouchState)
			{
				time			= Mathf.Clamp01(time + (Time.deltaTime / 0.25f));
				yield return null;
			}
			if (tutorialState == TutorialStateEnum.WaitingForPlayTouchState)
			{
				yield return StartCoroutine(Vector3Easing.MoveTo(Hand.transform, position1, 1.0f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			}
			time							= 0.0f;
			while (time < 1.0f && tutorialState == TutorialStateEnum.WaitingForPlayTouchState)
			{
				time			= Mathf.Clamp01(time + (Time.deltaTime / 0.25f));
				yield return null;
			}
			if (tutorialState == TutorialStateEnum.WaitingForPlayTouchState)
			{
				yield return StartCoroutine(handRaiseLower(false));
			}
			time							= 0.0f;
			while (time < 1.0f && tutorialState == TutorialStateEnum.WaitingForPlayTouchState)
			{
				time			= Mathf.Clamp01(time + (Time.deltaTime / 0.25f));
				yield return null;
			}
			if (tutorialState == TutorialStateEnum.WaitingForPlayTouchState)
			{
				yield return StartCoroutine(Vector3Easing.MoveTo(Hand.transform, position0, 1.0f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			}
			time							= 0.0f;
			while (time < 1.0f && tutorialState == TutorialStateEnum.WaitingForPlayTouchState)
			{
				time			= Mathf.Clamp01(time + (Time.deltaTime / 0.25f));
				yield return null;
			}
		}
		while (tutorialState == TutorialStateEnum.WaitingForPlayTouchState);
		// After the play touch, the hand hides and the pause button is shown, both without
		// awaiting, and the tutorial is recorded as played.
		StartCoroutine(handHide());
		StartCoroutine(gameController.Pause.Show());
		BugMazing.HasPlayedTutorialHelp = true;
	}
}
