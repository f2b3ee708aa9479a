/*
 * Slides a text dialog down from above to the camera center, holds it for two seconds, then slides
 * it back up and deactivates it, playing a pitch-shifted sound on the way in and on the way out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IntroductionDialogController : MonoBehaviour
{
	#region Public Members

	public TextMesh Text;
	
	#endregion
	
	
	
	#region Private Members
	
	#endregion
	
	
	
	#region Unity Methods
	
	void Awake()
	{
		// For non-English languages, Localization restyles the TextMesh once, before any Show call
		// sets its text.
		if (!Localization.IsEnglish)
		{
			Localization.LocalizeTextMeshAsIs(Text, string.Empty, Color.clear, new Vector2(6.0f, 6.0f), 800.0f);
		}
	}
	
	#endregion	
	
	
	
	#region Custom Methods 

	public IEnumerator Show(string text)
	{
		CameraController cameraController = Camera.main.GetComponent<CameraController>();
		Vector3 startPosition = cameraController.Center + new Vector3(0.0f, 1536.0f, 1000.0f);
		transform.position = startPosition;
		
		gameObject.SetActive(true);

		Text.text = text;
		
		audio.pitch = 0.8f;
		audio.Play();
		
		Vector3 centerPosition = cameraController.Center + new Vector3(0.0f, 0.0f, 1000.0f);
		
		yield return StartCoroutine(Vector3Easing.MoveTo(transform, centerPosition, 0.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad, null));
		
		// Fixed hold time, independent of the text length.
		yield return new WaitForSeconds(2.0f);
		
		audio.pitch = 1.1f;
		audio.Play();
		yield return StartCoroutine(Vector3Easing.MoveTo(transform, startPosition, 0.5f, Vector3Easing.EaseTypeEnum.EaseInQuad, null));
		
		gameObject.SetActive(false);
	}
	
	#endregion
}
