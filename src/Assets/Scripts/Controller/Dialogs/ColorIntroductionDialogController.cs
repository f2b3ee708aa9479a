/*
 * Runs a color-pattern tutorial dialog as a coroutine. Show hides every swatch set, picks the set
 * whose size matches the pattern, colors and shows those swatches, and slides the dialog down to
 * the camera center. It then walks the tutorial arrow across the swatches one by one, adding each
 * color to the history bar and waiting for its spoken name. Finally it hides the arrow, slides the
 * dialog back up and deactivates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColorIntroductionDialogController : MonoBehaviour
{
	#region Public Members

	/// <summary>
	/// Hidden from the Inspector, so it must be assigned in code before Show reaches the first
	/// spoken color name.
	/// </summary>
	[HideInInspector] public AudioManager AudioManager;
	
	public TutorialArrowController Arrow;
	public GameObject[] Set4;
	public GameObject[] Set3;
	public GameObject[] Set2;
	
	#endregion
	
	
	
	#region Private Members	
	
	#endregion
	
	
	
	#region Unity Methods
	
	void Awake()
	{
	}
	
	#endregion	
	
	
	
	#region Custom Methods 

	public IEnumerator Show(string[] levelPattern, HistoryBarController historyBar)
	{
		for (int i = 0; i < Set2.Length; i++)
		{
			Set2[i].SetActive(false);
		}
		
		for (int i = 0; i < Set3.Length; i++)
		{
			Set3[i].SetActive(false);
		}
		
		for (int i = 0; i < Set4.Length; i++)
		{
			Set4[i].SetActive(false);
		}

		GameObject[] patternObjects = null;
		// Only lengths 2, 3 and 4 pick a swatch set; any other length leaves patternObjects null.
		switch (levelPattern.Length)
		{
		case 2:
			patternObjects = Set2;
			break;
		case 3:
			patternObjects = Set3;
			break;
		case 4:
			patternObjects = Set4;
			break;
		}
		
		for (int i = 0; i < patternObjects.Length; i++)
		{
			HistoryBarValueController valueController = patternObjects[i].GetComponent<HistoryBarValueController>();
			valueController.Color = ColorMazeMazeController.ColorByName(levelPattern[i]);
			patternObjects[i].SetActive(true);
		}
		
		CameraController cameraController = Camera.main.GetComponent<CameraController>();
		// Starts 1536 units above the camera center at the same depth offset used for the centered
		// position, so the slide-in is purely vertical.
		Vector3 startPosition = cameraController.Center + new Vector3(0.0f, 1536.0f, 1000.0f);
		transform.position = startPosition;
		
		gameObject.SetActive(true);
		
		// The same clip plays on entry at pitch 0.8 and on exit at 1.1.
		audio.pitch = 0.8f;
		audio.Play();
		
		Vector3 centerPosition = cameraController.Center + new Vector3(0.0f, 0.0f, 1000.0f);
		
		yield return StartCoroutine(Vector3Easing.MoveTo(transform, centerPosition, 0.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad, null));
		
		Vector3 arrowCenterPosition = patternObjects[0].transform.position;
		arrowCenterPosition.x = transform.position.x;
		// The arrow rests 150 units below the first swatch, centered horizontally on the dialog
		// and 10 units nearer the camera.
		arrowCenterPosition.y -= 150.0f;
		arrowCenterPosition.z -= 10.0f;
		Vector3 arrowMinPosition = arrowCenterPosition;
		Vector3 arrowMaxPosition = arrowCenterPosition;
		// With two swatches min and max stay equal, so the arrow only rotates. Three swatches give
		// a 170-unit sweep and four give 250.
		switch (patternObjects.Length)
		{
		case 2:
			break;
		case 3:
			arrowMaxPosition.x += 85.0f;
			arrowMinPosition.x -= 85.0f;
			break;
		case 4:
			arrowMaxPosition.x += 125.0f;
			arrowMinPosition.x -= 125.0f;
			break;
		}
		
		for (int i = 0; i < levelPattern.Length; i++)
		{
			Vector3 valuePosition = patternObjects[i].transform.position;
			valuePosition.z -= 10.0f;
			
			// Spreads the arrow evenly across the sweep. For three swatches, i = 0, 1, 2 gives 0,
			// 0.5 and 1, which are x offsets of -85, 0 and +85.
			float percent = (float)i / (float)(levelPattern.Length - 1);
			Vector3 arrowPosition = Vector3.Lerp(arrowMinPosition, arrowMaxPosition, percent);
			
			// The first swatch places and aims the arrow instantly, then waits for it to scale in.
			// Later swatches turn and slide it, and only the 0.25 s slide is awaited.
			if (i == 0)
			{
				Arrow.transform.position = arrowPosition;
				StartCoroutine(Arrow.PointTowards(valuePosition, 0.0f, FloatEasing.EaseTypeEnum.Linear));
				
				yield return StartCoroutine(Arrow.Show(new Vector3(0.5f, 0.5f, 0.5f)));
			}
			else
			{
				float angle = PathController.AngleBetween(arrowPosition, valuePosition);
				StartCoroutine(FloatEasing.RotateTo(Arrow.transform, angle, 0.25f, FloatEasing.EaseTypeEnum.EaseInOutQuad, (Action)null));
				
				yield return StartCoroutine(Vector3Easing.MoveTo(Arrow.transform, arrowPosition, 0.25f, Vector3Easing.EaseTypeEnum.EaseInOutQuad, null));
			}

			StartCoroutine(Arrow.BounceTowards(valuePosition, 25.0f));
			
			yield return new WaitForSeconds(0.1f);
			
			historyBar.AddColor(ColorMazeMazeController.ColorByName(levelPattern[i]), 0.0f);
			
			// Pads each color step to at least 0.75 s. A clip lasting 0.5 s adds a 0.25 s wait,
			// and a clip over 0.75 s adds none.
			float time = Time.timeSinceLevelLoad;
			
			yield return StartCoroutine(AudioManager.PlayAndWait(levelPattern[i].ToUpper()));
			
			float elapsed = Time.timeSinceLevelLoad - time;
			yield return new WaitForSeconds(Mathf.Clamp01(0.75f - elapsed));
			
			yield return new WaitForSeconds(0.1f);
			
			yield return StartCoroutine(Arrow.StopBouncing());
		}
		
		yield return StartCoroutine(Arrow.Hide());
		
		audio.pitch = 1.1f;
		audio.Play();
		yield return StartCoroutine(Vector3Easing.MoveTo(transform, startPosition, 0.5f, Vector3Easing.EaseTypeEnum.EaseInQuad, null));
		
		gameObject.SetActive(false);
	}
	
	#endregion
}
