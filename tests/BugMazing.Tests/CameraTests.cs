// CameraController sizes, zooms, constrains and moves the view.
public class CameraTests
{
	/// <summary>
	/// Only x and y are compared, each within 0.01; z is ignored, so the one test that checks depth
	/// asserts it separately.
	/// </summary>
	private static void near(float x, float y, Vector3 actual)
	{
		Assert.True(Mathf.Abs(actual.x - x) < 0.01f && Mathf.Abs(actual.y - y) < 0.01f, "expected (" + x + ", " + y + ") but was " + actual);
	}

	/// <summary>
	/// The world is reset and the screen size set before the main camera is fetched, so every test
	/// starts from one fresh camera sized for its screen.
	/// </summary>
	private static CameraController camera(int screenWidth, int screenHeight)
	{
		Host.Reset();
		Host.SetScreen(screenWidth, screenHeight);
		return UiScene.MainCamera().GetComponent<CameraController>();
	}

	[Fact]
	public void A16By9ScreenShowsTheDesignWidthZoomsWithinLimitsAndMovesInsideItsConstraint()
	{
		var controller = camera(1920, 1080);

		// the design's 2048 units across; the height follows the screen's shape
		Assert.Equal(576f, controller.camera.orthographicSize, 3);
		// A 1920x1080 screen keeps the design's 2048 width, giving a height of 2048 * 1080 / 1920
		// = 1152, half of which is the orthographic size 576; 1152 / 1536 = 0.75 is the vertical
		// scale, and the edges sit at 768 ± 576, that is 192 and 1344.
		Assert.Equal(0.75f, controller.AspectScaleY, 3);
		Assert.Equal(2048f, controller.Width, 2);
		Assert.Equal(1152f, controller.Height, 2);
		near(1024f, 768f, controller.Center);
		near(0f, 192f, controller.BottomLeft);
		near(1024f, 192f, controller.BottomCenter);
		near(2048f, 192f, controller.BottomRight);
		near(0f, 1344f, controller.TopLeft);
		near(1024f, 1344f, controller.TopCenter);
		near(0f, 768f, controller.LeftCenter);
		near(2048f, 768f, controller.RightCenter);

		// Zoom is clamped to between 0.5 and 2: 4 becomes 2, which halves the size to 288 and the
		// width to 1024, and 0.1 becomes 0.5, which doubles the width to 4096.
		controller.Zoom = 4f;
		Assert.Equal(2f, controller.Zoom);
		Assert.Equal(288f, controller.camera.orthographicSize, 3);
		Assert.Equal(1024f, controller.Width, 2);
		controller.Zoom = 0.1f;
		Assert.Equal(0.5f, controller.Zoom);
		Assert.Equal(4096f, controller.Width, 2);
		controller.Zoom = 1f;

		// At zoom 0.5 the view is 4096 wide, exactly the constraint's width, so ZoomMin stays 0.5.
		// Asking for the origin puts the view's lower-left corner there, which makes the centre
		// half a view in: (1024, 576).
		controller.Constrain(Vector3.zero, new Vector3(4096f, 3072f, 0f));
		Assert.Equal(0.5f, controller.ZoomMin);
		controller.SetPosition(Vector3.zero);
		Assert.Equal(new Vector3(1024f, 576f, -2800f), controller.transform.position);

		// The target lies far outside, so the centre stops at the constraint's far corner less
		// half a view: 4096 - 1024 = 3072 and 3072 - 576 = 2496.
		controller.StartCoroutine(controller.MoveTo(new Vector3(9000f, 9000f, 0f), 1f, Vector3Easing.EaseTypeEnum.Linear));
		Host.Frames(20);
		Assert.InRange(controller.Center.x, 1100f, 3000f);
		Host.RunFor(1f);
		near(3072f, 2496f, controller.Center);
		Assert.Equal(-2800f, controller.Center.z);
	}

	[Fact]
	public void ZoomingOutInsideAConstraintStopsAtItsEdgesAndRecentresTheView()
	{
		var controller = camera(1920, 1080);
		controller.Constrain(Vector3.zero, new Vector3(4096f, 3072f, 0f));
		controller.SetPosition(Vector3.zero);

		// where a view would have to stand at another zoom, without moving the camera
		near(512f, 288f, controller.ConstrainPosition(Vector3.zero, 2f));
		near(1024f, 576f, controller.Center);

		// 0.25 is clamped to 0.5, a 4096 by 2304 view, which fits the constraint only when centred
		// at (2048, 1152).
		controller.Zoom = 0.25f;
		Assert.Equal(0.5f, controller.Zoom);
		near(2048f, 1152f, controller.Center);

		controller.StopConstraining();
		controller.SetPosition(new Vector3(-500f, -500f, 0f));
		near(-500f, -500f, controller.Center);
	}

	[Fact]
	public void MovingBySpeedGoesThereWaitsAndComesBack()
	{
		var controller = camera(2048, 1536);

		// 1000 units at 1000 units a second, half a second's stay, then the way back
		controller.StartCoroutine(controller.MoveTo(new Vector3(2024f, 768f, 0f), 1000f, Vector3Easing.EaseTypeEnum.EaseInOutQuad, 0.5f, true));
		// The trip out takes 1 s, so at 1.1 s the camera has arrived; at 1.4 s it is still inside
		// the 0.5 s stay, and by 2.7 s the 1 s return has ended back at the start.
		Host.RunFor(1.1f);
		near(2024f, 768f, controller.Center);
		Host.RunFor(0.3f);
		near(2024f, 768f, controller.Center);
		Host.RunFor(1.3f);
		near(1024f, 768f, controller.Center);
	}

	[Fact]
	public void ARealtimeMoveRunsWhileTheGameIsPausedAndAPlainMoveWaits()
	{
		var controller = camera(2048, 1536);
		Time.timeScale = 0f;

		controller.StartCoroutine(controller.MoveToWithRealtime(new Vector3(3000f, 768f, 0f), 0.5f, Vector3Easing.EaseTypeEnum.Linear));
		Host.RunFor(1f);
		near(3000f, 768f, controller.Center);

		controller.StartCoroutine(controller.MoveTo(new Vector3(1024f, 768f, 0f), 0.5f, Vector3Easing.EaseTypeEnum.Linear));
		Host.RunFor(1f);
		near(3000f, 768f, controller.Center);
	}

	[Fact]
	public void EnsureVisibleScrollsJustEnoughToShowAPoint()
	{
		var controller = camera(2048, 1536);

		// The 2048x1536 view spans y 0 to 1536, so y 1000 needs no move; y 2000 moves the centre
		// to 2000 - 768 = 1232, and y -100 moves it to -100 + 768 = 668.
		controller.EnsureVisible(new Vector3(500f, 1000f, 0f));
		near(1024f, 768f, controller.Center);

		controller.EnsureVisible(new Vector3(500f, 2000f, 0f));
		near(1024f, 1232f, controller.Center);

		controller.EnsureVisible(new Vector3(500f, -100f, 0f));
		near(1024f, 668f, controller.Center);
	}

	[Fact]
	public void ReenablingTheCameraKeepsItsZoomAndPlace()
	{
		var controller = camera(2048, 1536);
		controller.Zoom = 2f;
		controller.SetPosition(new Vector3(3000f, 3000f, 0f));

		controller.enabled = false;
		controller.enabled = true;

		Assert.Equal(2f, controller.Zoom);
		// Zoom 2 on a 1536-high view gives an orthographic size of 768 / 2 = 384.
		Assert.Equal(384f, controller.camera.orthographicSize, 3);
		near(3000f, 3000f, controller.Center);
	}
}
