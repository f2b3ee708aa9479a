/*
 * Runs a single-button notice panel that slides in from the right of the camera view, waits for a
 * touch on its OK button, then slides out to the left and turns itself off. Show stores the
 * callback and sets the text. The touch handler is subscribed only while the object is enabled; it
 * starts hide and then calls the callback.
 */
using System;
using System.Collections;
using com.galbevex.toolkit.common;
using UnityEngine;

namespace com.galbevex.toolkit.common
{
	public class NotifyDialogController : MonoBehaviour
	{
		/// <summary>
		/// Cleared at the start of hide, so taps during the slide-out do nothing.
		/// </summary>
		private bool isActive;
		
		private Collider okCollider;
		private Action callback;

		private void Awake()
		{	
			Localization.LocalizeGameObject ("(settings)", transform, "OKButton/Text", "OK", Color.clear, new Vector2(8f,8f));
	
			okCollider = transform.FindChild("OKButton").collider;
		}

		private void OnEnable()
		{
			TouchManager.OnTouchStarted += OnTouchStarted;
		}

		private void OnDisable()
		{
			TouchManager.OnTouchStarted -= OnTouchStarted;
		}

		public void OnTouchStarted(TouchManagerTouch touch)
		{
			if (!isActive) return;
			
			if (TouchManager.HitsCollider(touch, okCollider)) 
			{
				Camera.main.audio.Play();

				StartCoroutine (hide ());
				
				if (callback != null) callback();
				return;
			}
		}

		public bool IsActive
		{
			get { return isActive; }
		}

		public void Show(String text, Action callback)
		{
			isActive = true;
			
			this.callback = callback;

			var textMesh = transform.FindChild("MessageText").GetComponent<TextMesh>();
			// LocalizeTextMesh gets an empty string here. The caller's raw text is then written
			// directly, and ShrinkToFit is called on it with a 950 limit.
			Localization.LocalizeTextMesh(textMesh, String.Empty, Color.clear, new Vector2(4f,4f), 900f);
			textMesh.text = text;
			Localization.ShrinkToFit(textMesh, 950f);

			var endPosition = Camera.main.transform.position;
			endPosition.z = transform.position.z;
						
			var startPosition = endPosition;
			startPosition.x += common.CameraController.kDesignScreenX;
			
			// Enabling the object here subscribes the touch handler through OnEnable before the
			// slide-in starts.
			gameObject.SetActive(true);
			transform.position = startPosition;
			
			StartCoroutine(Vector3Easing.MoveTo(transform, endPosition, .5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		}

		private IEnumerator hide()
		{
			isActive = false;

			var start = Camera.main.transform.position;
			start.z = transform.position.z;

			var end = start;
			end.x -= common.CameraController.kDesignScreenX;
			
			transform.position = start;
			
			yield return StartCoroutine(Vector3Easing.MoveTo(transform, end, .5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));

			gameObject.SetActive(false);
		}
	}
}
