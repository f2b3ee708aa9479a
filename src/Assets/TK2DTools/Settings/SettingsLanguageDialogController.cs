/*
 * A language picker that slides in from the right. Show stores two callbacks, activates the
 * object, slides it to the camera position and ticks the box that matches the stored language. A
 * touch on a language collider writes SettingsManager.Language at once, with "Auto" stored as
 * null. That touch, or one on the close button, runs hide, which slides the panel out to the left,
 * calls the changed or cancelled callback and deactivates the object.
 */
using UnityEngine;
using System.Collections;
using System;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.settings
{

	public class SettingsLanguageDialogController : MonoBehaviour
	{
		public Collider[] LanguageColliders;
		public Collider CloseButton;
		
		private void Awake()
		{
		}
		
		private void OnEnable()
		{
			TouchManager.OnTouchStarted += OnTouchStarted;
		}
		private void OnDisable()
		{
			TouchManager.OnTouchStarted -= OnTouchStarted;
		}
		
		/// <summary>
		/// Set in Show and cleared at the start of hide, so touches during the slide-out are
		/// ignored and the callbacks run once.
		/// </summary>
		private bool isActive = false;
	
		public void OnTouchStarted(TouchManagerTouch touch)
		{
			if (!isActive)
				return;
			
			if (TouchManager.HitsCollider(touch, CloseButton))
			{
				Camera.main.audio.Play();
				StartCoroutine(hide(false));
				return;
			}
		
			foreach (Collider c in LanguageColliders)
			{
				if (TouchManager.HitsCollider(touch, c))
				{
					// Each collider's object name is taken as the language code stored in
					// settings.
					string languageCode = c.name;
					if (languageCode == "Auto")
						languageCode = null;
					
					SettingsManager.Language = languageCode;
					Camera.main.audio.Play();
					StartCoroutine(hide(true));
					return;
				}
			}
		}
		
		private		Action	callbackChanged;
		private		Action	callbackCancelled;
		
		public void Show(Action onChanged, Action onCancelled)
		{
			callbackChanged = onChanged;
			callbackCancelled = onCancelled;
			
			isActive = true;
			
			// Activating the object also subscribes to touches through OnEnable.
			if (!gameObject.activeInHierarchy)
				gameObject.SetActive(true);
			
			Vector3 pShow = Camera.main.transform.position;
			pShow.z = transform.position.z;
			
			// Starts 2048 units to the right of the camera position and eases in over 0.5 s.
			Vector3 pHide = pShow;
			pHide.x += 2048.0f;
			
			transform.position = pHide;
			StartCoroutine(Vector3Easing.MoveTo(transform, pShow, 0.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad, null));
			
			
			string languageCode = SettingsManager.Language;
			
			configureLanguage("Auto", languageCode);
			configureLanguage("da", languageCode);
			configureLanguage("de", languageCode);
			configureLanguage("en", languageCode);
			configureLanguage("es", languageCode);
			configureLanguage("fr", languageCode);
			configureLanguage("it", languageCode);
			configureLanguage("ja", languageCode);
			configureLanguage("ko", languageCode);
			configureLanguage("nl", languageCode);
			configureLanguage("pt", languageCode);
			configureLanguage("ru", languageCode);
			configureLanguage("sv", languageCode);
			configureLanguage("zh", languageCode);
		}
		
		private IEnumerator hide(bool wasChanged)
		{
			isActive = false;

			Vector3 pShow = Camera.main.transform.position;
			pShow.z = transform.position.z;
			
			Vector3 pHide = pShow;
			// Leaves to the left, the opposite side from where Show brings it in.
			pHide.x -= 2048.0f;
			
			transform.position = pShow;
			yield return StartCoroutine(Vector3Easing.MoveTo(transform, pHide, 0.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad, null));
			
			if (wasChanged)
			{
				if (callbackChanged != null)
					callbackChanged();
			}
			else
			{
				if (callbackCancelled != null)
					callbackCancelled();
			}
			
			// Deactivation after the callback unsubscribes from touches through OnDisable.
			gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Needs a child named by the code with BoxChecked and BoxUnchecked children; with a null
		/// setting only "Auto" is ticked, and its text names the device language, falling back to
		/// "en".
		/// </summary>
		private void configureLanguage(string languageCode, string settingLanguageCode)
		{
			bool isChecked = false;
			if (settingLanguageCode == languageCode)
				isChecked = true;
			
			if (languageCode == "Auto" && settingLanguageCode == null)
				isChecked = true;
			
			Transform t;
			
			t = transform.FindChild(languageCode);
			t.FindChild("BoxChecked").renderer.enabled = isChecked;
			t.FindChild("BoxUnchecked").renderer.enabled = !isChecked;
			
			if (languageCode == "Auto")
			{
				TextMesh tm = t.FindChild("Text").GetComponent<TextMesh>();
				string deviceLanguageCode = Localization.DeviceLanguageCode;
				if (deviceLanguageCode == null)
					deviceLanguageCode = "en";
				tm.text = string.Format(Localization.LocalizedString("(settings)", "Automatic ({0})"), Localization.LanguageName(deviceLanguageCode));
			}
		}
	}	  
}   
