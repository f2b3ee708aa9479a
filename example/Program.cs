// The start: plays the host's part, as Unity does when it opens the game's first scene.
// It creates that scene's objects with the project's own classes, runs frames on the
// stand-in loop, and prints what happens until the level "Main" is loaded.
using System;
using com.galbevex.toolkit.common;
using UnityEngine;

public static class Program
{
	public static int Main()
	{
		Host.Reset();

		// The first scene: the main camera, with the toolkit's camera and touch controllers and the loader.
		var camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		var cameraController = camera.AddComponent<CameraController>();
		camera.AddComponent<TouchController>();
		camera.AddComponent<LoaderIOSController>();
		Console.WriteLine("Scene started: camera at {0}, screen {1} x {2}", camera.transform.position, cameraController.Width, cameraController.Height);

		var frames = 0;
		while (Application.loadedLevelName != "Main" && frames < 600)
		{
			Host.Frame();
			frames++;
		}
		Console.WriteLine("After {0} frames, level \"{1}\" is loaded; camera at {2}, zoom {3}, view {4} x {5}",
			frames, Application.loadedLevelName, camera.transform.position, cameraController.Zoom, cameraController.Width, cameraController.Height);
		return Application.loadedLevelName == "Main" ? 0 : 1;
	}
}
