/// <summary>
/// Boots a bare camera that has LoaderIOSController and checks that Main loads within RunUntil's
/// limit of 60. It also checks that the camera is centred on a 2048 by 1536 area, since
/// orthographic size 768 is half of 1536, at zoom 1.
/// </summary>
public class StartTests
{
	[Fact]
	public void BootSceneInitialisesTheCameraAndLoadsMain()
	{
		Host.Reset();
		var camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		var cameraController = camera.AddComponent<CameraController>();
		camera.AddComponent<TouchController>();
		camera.AddComponent<LoaderIOSController>();

		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 60));
		Assert.Equal(768f, camera.camera.orthographicSize);
		Assert.Equal(new Vector3(1024f, 768f, -2800f), camera.transform.position);
		Assert.Equal(2048f, cameraController.Width);
		Assert.Equal(1f, cameraController.Zoom);
	}
}
