/*
 * These tests feed fake touches through Host.Touch and Host.Frame and record each TouchManager
 * event in order in a string list. scene() resets the host, builds the main camera and a block,
 * and subscribes five handlers to the static TouchManager events. Dispose removes them, so
 * handlers from one test don't fire in the next. A touch that starts over the block opens a drag
 * that moves the block to each suggested position.
 */
using System;
using System.Collections.Generic;

// TouchController turns Input touches into TouchManager events, hit tests and drags.
public class TouchInputTests : IDisposable
{
	/// <summary>
	/// The tests compare this list to exact sequences, so both the order and any duplicate entries
	/// matter.
	/// </summary>
	private readonly List<string> events = new List<string>();
	private BoxCollider block;

	// what a draggable piece does (as BugTouchController and the maze pieces do): on a touch over it, drag it
	private void onTouchStarted(TouchManagerTouch touch)
	{
		events.Add("started " + touch.id);
		// A touch that misses the block is still logged as started, but it opens no drag.
		if (!TouchManager.HitsCollider(touch, block)) return;
		TouchManagerDrag drag = TouchManager.drag(touch.id, block.gameObject);
		drag.OnDragMoved += (t, d) => block.transform.position = d.suggestedPosition;
		drag.OnDragDropped += (t, d) => events.Add("dropped " + t.id);
	}

	private void onUnpausableTouchStarted(TouchManagerTouch touch) { events.Add("unpausable " + touch.id); }
	private void onTouchMoved(TouchManagerTouch touch) { events.Add("moved " + touch.id); }
	private void onTouchEnded(TouchManagerTouch touch) { events.Add("ended " + touch.id); }
	private void onBackButton() { events.Add("back"); }

	private void scene()
	{
		Host.Reset();
		UiScene.MainCamera();
		// With the default size of 100, the box spans x 974 to 1074 and y 718 to 818.
		block = UiScene.Box("Block", null, new Vector3(1024f, 768f, 0f));
		TouchManager.OnTouchStarted += onTouchStarted;
		TouchManager.OnUnpausableTouchStarted += onUnpausableTouchStarted;
		TouchManager.OnTouchMoved += onTouchMoved;
		TouchManager.OnTouchEnded += onTouchEnded;
		TouchManager.OnBackButton += onBackButton;
	}

	public void Dispose()
	{
		TouchManager.OnTouchStarted -= onTouchStarted;
		TouchManager.OnUnpausableTouchStarted -= onUnpausableTouchStarted;
		TouchManager.OnTouchMoved -= onTouchMoved;
		TouchManager.OnTouchEnded -= onTouchEnded;
		TouchManager.OnBackButton -= onBackButton;
	}

	[Fact]
	public void TouchOnAColliderDragsItsObjectAndTheBackKeyIsReported()
	{
		scene();

		// 2048x1536 screen over the design size: one screen point is one world unit
		Host.Touch(3, new Vector2(1044f, 778f), TouchPhase.Began);
		// One frame lets TouchController pick up the queued Began touch.
		Host.Frame();
		Assert.Equal(1, TouchManager.TouchCount());
		Assert.True(TouchManager.isDragging(block.gameObject));

		Host.Touch(3, new Vector2(1500f, 1000f), TouchPhase.Moved);
		Host.Frame();
		// The touch went down 20 right of and 10 above the centre. Moving to (1500, 1000) puts the
		// block at (1480, 990), which keeps that grab offset.
		Assert.Equal(new Vector3(1480f, 990f, 0f), block.transform.position);

		Host.Touch(3, new Vector2(1500f, 1000f), TouchPhase.Ended);
		Host.PressKey(KeyCode.Escape);
		Host.Frame();
		// On release the drop comes before "ended", and the back key is logged last.
		Assert.Equal(new[] { "started 3", "unpausable 3", "moved 3", "dropped 3", "ended 3", "back" }, events);
		Assert.Equal(0, TouchManager.TouchCount());
		Assert.False(TouchManager.isDragging(block.gameObject));
	}

	[Fact]
	public void TouchBesideAColliderMissesItAndMovesNothing()
	{
		scene();

		// x = 1200 lies outside the block's 974 to 1074 span.
		Host.Touch(0, new Vector2(1200f, 768f), TouchPhase.Began);
		Host.Frame();
		Host.Touch(0, new Vector2(1300f, 900f), TouchPhase.Moved);
		Host.Frame();

		Assert.False(TouchManager.isDragging(block.gameObject));
		Assert.Equal(new Vector3(1024f, 768f, 0f), block.transform.position);
	}

	[Fact]
	public void WhilePausedOnlyUnpausableListenersHearTouches()
	{
		scene();
		// A time scale of zero stands for the paused game.
		Time.timeScale = 0f;

		UiScene.TapScreen(new Vector2(100f, 100f), 1);

		// The paused tap reaches only the unpausable listener and leaves no touch counted.
		Assert.Equal(new[] { "unpausable 1" }, events);
		Assert.Equal(0, TouchManager.TouchCount());
	}

	[Fact]
	public void EachFingerMovesOnlyItsOwnDragAndStandingStillIsNoMove()
	{
		scene();
		Host.Touch(0, new Vector2(1024f, 768f), TouchPhase.Began);
		Host.Touch(1, new Vector2(200f, 200f), TouchPhase.Began);
		Host.Frame();
		Assert.Equal(2, TouchManager.TouchCount());
		events.Clear();

		// Finger 0 reports the same point, so no "moved 0" is logged and the block stays put.
		Host.Touch(0, new Vector2(1024f, 768f), TouchPhase.Moved);
		Host.Touch(1, new Vector2(300f, 300f), TouchPhase.Moved);
		Host.Frame();
		Assert.Equal(new[] { "moved 1" }, events);
		Assert.Equal(new Vector3(1024f, 768f, 0f), block.transform.position);

		// a cancelled drag leaves the object where the finger last put it
		TouchManager.dragCancel(block.gameObject);
		// After dragCancel, finger 0 still reports its move, but the block no longer follows it.
		Host.Touch(0, new Vector2(1100f, 800f), TouchPhase.Moved);
		Host.Touch(1, new Vector2(300f, 300f), TouchPhase.Canceled);
		Host.Frame();
		Assert.Equal(new Vector3(1024f, 768f, 0f), block.transform.position);
		Assert.Equal(new[] { "moved 1", "moved 0", "ended 1" }, events);
		// Finger 1 was cancelled and logged as ended, so only finger 0 is still counted.
		Assert.Equal(1, TouchManager.TouchCount());
	}

	[Fact]
	public void AnInterfaceColliderIsHitThroughItsOwnCamera()
	{
		scene();
		// both cameras start over the design area; the game's camera has since moved on
		Camera.main.GetComponent<CameraController>().SetPosition(new Vector3(5000f, 5000f, 0f));
		var ui = UiScene.UICamera();
		var button = UiScene.Box("Pause", ui.transform, new Vector3(900f, 650f, 2900f));
		bool hitThroughUi = false, hitThroughMain = false;
		Action<TouchManagerTouch> check = touch =>
		{
			hitThroughUi = TouchManager.HitsCollider(touch, button, ui.camera);
			hitThroughMain = TouchManager.HitsCollider(touch, button);
		};
		TouchManager.OnUnpausableTouchStarted += check;
		// The tap lands at screen centre plus the button's offset, one screen point per world
		// unit.
		UiScene.TapScreen(new Vector2(1024f + 900f, 768f + 650f));
		// The check is removed right away, because Dispose does not unsubscribe it.
		TouchManager.OnUnpausableTouchStarted -= check;

		Assert.True(hitThroughUi);
		// Through the moved main camera, the same touch misses the button.
		Assert.False(hitThroughMain);
	}
}
