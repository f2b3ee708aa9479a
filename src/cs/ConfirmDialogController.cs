/*
 * Runs a yes/no confirmation panel that slides in from the right of the camera view, waits for a
 * touch on one of its two buttons, then slides out to the left and turns itself off. Show sets the
 * message and stores both callbacks. OnTouchStarted is subscribed only while the object is
 * enabled; it picks the button that was hit and starts hide before it calls that button's
 * callback.
 */
using System;
using System.Collections;
using com.galbevex.toolkit.common;
using UnityEngine;

namespace com.galbevex.toolkit.common
{
	public class ConfirmDialogController : MonoBehaviour
	{
		/// <summary>
		/// True from Show until a button is hit. Touches that arrive while it is false, including
		/// during the slide-out, are ignored.
		/// </summary>
		private bool isActive;
		
		private Collider yesCollider;
		private Collider noCollider;
		private Action callbackYes;
		private Action callbackNo;
		
		private void Awake()
		{
			Localization.LocalizeGameObject ("(settings)", transform, "TitleText", "Are you sure?", Color.clear, new Vector2(5f,5f), 900f);
			
			Localization.LocalizeGameObject ("(settings)", transform, "NoButton/Text", "NO", Color.clear, new Vector2(8f,8f));
			Localization.LocalizeGameObject ("(settings)", transform, "YesButton/Text", "YES", Color.clear, new Vector2(8f,8f));
	
			// Cached once, so both button children must already exist under this object when it
			// first wakes.
			yesCollider = transform.FindChild("YesButton").collider;
			noCollider = transform.FindChild("NoButton").collider;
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
			
			if (TouchManager.HitsCollider(touch, yesCollider))
			{
				Camera.main.audio.Play();
				StartCoroutine (hide ());

				// hide has already run up to its first yield at this point, so isActive is false
				// by the time the callback runs.
				if (callbackYes != null) callbackYes();
				return;
			}

			if (TouchManager.HitsCollider(touch, noCollider))
			{
				Camera.main.audio.Play();
				StartCoroutine (hide ());

				if (callbackNo != null) callbackNo();
				return;
			}
		}

		public bool IsActive
		{
			get { return isActive; }
		}

		public void Show(String text, Action yesCallback, Action noCallback)
		{
			isActive = true;
			gameObject.SetActive(true);
			
			callbackNo = noCallback;
			callbackYes = yesCallback;

			var textMesh = transform.FindChild("MessageText").GetComponent<TextMesh>();
			Localization.LocalizeTextMeshAsIs(textMesh, text, Color.clear, new Vector2(4f,4f), 900f);

			// The panel ends centred on the camera in x and y but keeps its own depth. With the
			// camera at x 3 and kDesignScreenX 10, it starts at x 13 and eases to 3 over half a
			// second.
			var endPosition = Camera.main.transform.position;
			endPosition.z = transform.position.z;
						
			var startPosition = endPosition;
			startPosition.x += common.CameraController.kDesignScreenX;
			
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
			
			// Snapping to the centre first means the slide-out always covers one full design
			// width, wherever the show animation had reached.
			transform.position = start;
			
			yield return StartCoroutine(Vector3Easing.MoveTo(transform, end, .5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));

			// Deactivating also runs OnDisable, which drops the touch subscription until the next
			// Show.
			gameObject.SetActive(false);
		}
	}
}
