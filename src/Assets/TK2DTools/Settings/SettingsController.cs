/*
 * Drives a scrollable settings page. Awake places the camera, stacks four section panels downward
 * by their heights, works out the page's scroll limits, localizes labels and loads the stored
 * values into the checkboxes. Start shows the kid lock unless the page reloaded itself, and
 * enables input only after that. Page drags write the scroll bar's percentage, and OnScrollChanged
 * applies the bar's percentage through ScrollPercent, which moves the page between its limits.
 * Reset and language changes disable the page, show a dialog and then reload this scene with the
 * static isResetting flag set, so the kid lock is skipped; leaving saves every checkbox value
 * first.
 */
using UnityEngine;
using System.Collections;
using com.galbevex.toolkit.common;
using com.galbevex.toolkit.settings;
using com.galbevex.toolkit.kidlock;
using com.galbevex.toolkit.profiles;
using com.galbevex.toolkit.catalog;

namespace com.galbevex.toolkit.settings
{

	public class SettingsController : MonoBehaviour, SettingsCheckboxControllerDelegate
	{
		
		private const float kLocalizedFontScale = 5.0f;
		/// <summary>
		/// Static so it survives Application.LoadLevel: loadLevel sets it only when the target is
		/// "Settings", and Start reads and clears it, so a reload of this page skips the kid lock.
		/// </summary>
		private static bool isResetting = false;
		
		public SettingsCheckboxController Language;
		public SettingsCheckboxController PlayQualityAuto;
		public SettingsCheckboxController PlayQualityGood;
		public SettingsCheckboxController PlayQualityBetter;
		public SettingsCheckboxController PlayQualityBest;
	 	public SettingsCheckboxController ProfilesEnabled;
	 	public SettingsCheckboxController ProfilesAdmin;
	 	public SettingsCheckboxController ProfilesRemember;
	 	public SettingsCheckboxController PlayReset;
		public SettingsCheckboxController PlayShowOthers;
		public GameObject CloseButton;
		public Collider PageCollider;
		public Transform PageTransform;
		public ConfirmDialogController ConfirmDialog;
		public NotifyDialogController NotifyDialog;
		public SettingsLanguageDialogController LanguageDialog;
		public SettingsScrollBarController ScrollBar;
		public Transform AboutTransform;
		public KidLockController KidLock;
		
		public SettingsSectionController PlaySection;
		public SettingsSectionController ProfilesSection;
		public SettingsSectionController QualitySection;
		public SettingsSectionController LanguageSection;
		
		/// <summary>
		/// Scene loaded on back or close and when the kid lock is not unlocked.
		/// </summary>
		public static string ReturnLevelName = "Main";
		
		private void loadLevel(string levelName)
		{
			isResetting = (levelName == "Settings");
			Application.LoadLevel(levelName);
		}
		
		private void Awake()
		{
			// Puts the camera's top edge at y = 1536: with Height 1536 the center is at y = 768.
			cameraController = Camera.main.GetComponent<CameraController>();
			cameraController.InitializeCamera();
			Vector3 cameraPosition = new Vector3(1024.0f, 1536.0f - cameraController.Height * 0.5f , 0.0f);
			cameraController.SetPosition(cameraPosition);
			
			// ConfigurePlaySettings runs before PlaySection.Height is read below; sections are
			// then laid out downward from PlaySection's position.
			Vector3 sectionTopPosition = PlaySection.transform.position;

			PlaySection.ConfigurePlaySettings();
			
			// Each section sits at the previous one's position minus its height: Play at y = 1400
			// with height 600 puts Profiles at y = 800.
			Vector3 profileBottomPosition = sectionTopPosition + new Vector3(0, -PlaySection.Height, 0);
			ProfilesSection.transform.position = profileBottomPosition;
			Vector3 qualityBottomPosition = profileBottomPosition + new Vector3(0, -ProfilesSection.Height, 0);
			QualitySection.transform.position = qualityBottomPosition;
			Vector3 languageBottomPosition = qualityBottomPosition + new Vector3(0, -QualitySection.Height, 0);			
			LanguageSection.transform.position = languageBottomPosition;
			
			float totalHeight = PlaySection.Height + ProfilesSection.Height + QualitySection.Height + LanguageSection.Height;
			
			ScrollBar.Length = cameraController.Height - 350.0f;
			
			// The page can move up by the content height that overflows the screen plus a 200
			// margin: total 3000 and camera height 1536 give positionMax.y = positionMin.y + 1664.
			positionMin = PageTransform.position;
			positionMax = positionMin + new Vector3(0, totalHeight - cameraController.Height + 200.0f, 0);	
			
			// Each call passes a font scale derived from kLocalizedFontScale and a per-label size
			// value.
			Localization.LocalizeGameObject("(settings)", "Page/Title", new Vector2(kLocalizedFontScale + 1, kLocalizedFontScale + 1), 1500.0f);
		
			Localization.LocalizeGameObject("(settings)", "Settings/Language/Title", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 390.0f);
		
			Localization.LocalizeGameObject("(settings)", "Settings/Play/Title", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 390.0f);			
			Localization.LocalizeGameObject("(settings)", "Settings/Play/PlayShowOthers/Label", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 1800.0f);
			Localization.LocalizeGameObject("(settings)", "Settings/Play/PlayReset/Label", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 1800.0f);
		
			Localization.LocalizeGameObject("(settings)", "Settings/Quality/Title", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 390.0f);			
			Localization.LocalizeGameObject("(settings)", "Settings/Quality/Good/Label", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 340.0f);
			Localization.LocalizeGameObject("(settings)", "Settings/Quality/Better/Label", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 340.0f);
			Localization.LocalizeGameObject("(settings)", "Settings/Quality/Best/Label", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 340.0f);
		
			Localization.LocalizeGameObject("(settings)", "Settings/Profiles/Title", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 390.0f);			
			Localization.LocalizeGameObject("(settings)", "Settings/Profiles/ProfilesEnable/Label", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 1800.0f);
			Localization.LocalizeGameObject("(settings)", "Settings/Profiles/ProfilesAdmin/Label", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 1800.0f);
			Localization.LocalizeGameObject("(settings)", "Settings/Profiles/ProfilesRemember/Label", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 1800.0f);
		
			Localization.LocalizeGameObject("(settings)", "About/Title", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 1500.0f);			
		
			Localization.LocalizeGameObject("(settings)", "About/TwoGuys", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 900.0f);
			Localization.LocalizeGameObject("(settings)", "About/SamCarter", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 900.0f);
			Localization.LocalizeGameObject("(settings)", "About/RobinMiles", new Vector2(kLocalizedFontScale, kLocalizedFontScale), 900.0f);
			Localization.LocalizeGameObject("(settings)", "About/SpecialThanks1", new Vector2(kLocalizedFontScale - 2, kLocalizedFontScale - 2), 1100.0f);
			Localization.LocalizeGameObject("(settings)", "About/SpecialThanks2", new Vector2(kLocalizedFontScale - 2, kLocalizedFontScale - 2), 1100.0f);
			Localization.LocalizeGameObject("(settings)", "About/Email", new Vector2(kLocalizedFontScale - 2, kLocalizedFontScale - 2), 1100.0f);
			Localization.LocalizeGameObject("(settings)", "About/Copyright", new Vector2(kLocalizedFontScale - 2, kLocalizedFontScale - 2), 1100.0f);
		
			// In English only, three About lines are overwritten with rich-text strings fetched
			// through LocalizedString.
			if (Localization.IsEnglish)
			{
				GameObject.Find("About/TwoGuys").GetComponent<TextMesh>().text = Localization.LocalizedString("(settings)", "<b>Two Guys.</b> Great Apps.");
				GameObject.Find("About/SamCarter").GetComponent<TextMesh>().text = Localization.LocalizedString("(settings)", "<b>Sam Carter</b> - The Coder");
				GameObject.Find("About/RobinMiles").GetComponent<TextMesh>().text = Localization.LocalizedString("(settings)", "<b>Robin Miles</b> - The Artist");
			}
		
			loadSettings();
		
			// Only these six checkboxes report to CheckboxChanged; the profile and show-others
			// boxes are read back only in saveSettings.
			PlayReset.Delegate = this;
			Language.Delegate = this;
			PlayQualityAuto.Delegate = this;
			PlayQualityGood.Delegate = this;
			PlayQualityBetter.Delegate = this;
			PlayQualityBest.Delegate = this;
			
			// Parks the About panel 420 units below the camera's bottom edge; ShowAbout later
			// moves it to the center and back to this spot.
			Vector3 aboutPosition = AboutTransform.position;
			aboutPosition.y = cameraController.BottomLeft.y - 420;
			AboutTransform.position = aboutPosition;
		}
		
		private IEnumerator Start()
		{
			// A reload of this page leaves isResetting true, so the kid lock is not shown a second
			// time.
			if (!isResetting)
			{
				yield return StartCoroutine(KidLock.Show(true));
				
				if (!KidLock.IsUnlocked)
				{
					loadLevel(ReturnLevelName);
					yield break;
				}
			}
			
			// Cleared so the next entry from another scene shows the kid lock again.
			isResetting = false;
			
			// Sections and scroll bar stay disabled until the kid lock is passed.
			IsEnabled = true;
		}
	
		private void loadSettings()
		{
			//
			// language
			//
			{
				// A null code means automatic: the label then shows the device language's name,
				// with "en" as fallback, inside "Automatic ({0})".
				string languageCode = SettingsManager.Language;
				string language = null;
				
				if (languageCode == null)
				{
					string deviceLanguageCode = Localization.DeviceLanguageCode;
					if (deviceLanguageCode == null)
						deviceLanguageCode = "en";
					
					string localizedString = Localization.LocalizedString("(settings)", "Automatic ({0})");
					
					language = string.Format(localizedString, Localization.LanguageName(deviceLanguageCode));
				}
				else
				{
					language = Localization.LanguageName(languageCode);
				}
				Localization.LocalizeGameObjectAsIs("(settings)", "Settings/Language/Language/Label", 
					language, Color.clear, new Vector2(kLocalizedFontScale, kLocalizedFontScale), 1200.0f);
			}
			
			
			//
			// quality
			//
			{
				// Exactly one quality box ends up checked, the one matching the stored enum.
				SettingsManager.QualitySettingEnum qualitySetting = SettingsManager.QualitySetting;
	
				PlayQualityAuto.IsChecked = (qualitySetting == SettingsManager.QualitySettingEnum.Auto);
				PlayQualityGood.IsChecked = (qualitySetting == SettingsManager.QualitySettingEnum.Good);
				PlayQualityBetter.IsChecked = (qualitySetting == SettingsManager.QualitySettingEnum.Better);
				PlayQualityBest.IsChecked = (qualitySetting == SettingsManager.QualitySettingEnum.Best);
				
				string localizedString = Localization.LocalizedString("(settings)", "Automatic ({0})");
				
				// The Auto label names the level QualityController currently picks, localized
				// through its ToString name.
				string autoString = string.Format(localizedString, Localization.LocalizedString("(settings)", QualityController.AutomaticQualityLevel.ToString()));
				Localization.LocalizeGameObjectAsIs("(settings)", "Settings/Quality/Auto/Label", 
					autoString, Color.clear, new Vector2(kLocalizedFontScale, kLocalizedFontScale), 1200.0f);
			}
						
			PlaySection.LoadPlaySettings();
			ProfilesEnabled.IsChecked = SettingsManager.ProfilesEnabled;
			ProfilesAdmin.IsChecked = SettingsManager.ProfilesAdmin;
			ProfilesRemember.IsChecked = SettingsManager.ProfilesRemember;
			
			PlayShowOthers.IsChecked = CatalogManager.IsCatalogEnabled;
			// PlayReset always starts unchecked; checking it opens the reset dialog.
			PlayReset.IsChecked = false;
		}
		
		private void OnEnable()
		{
			// Subscribed only while this component is enabled and removed in OnDisable.
			TouchManager.OnTouchStarted += OnTouchStarted;
			TouchManager.OnTouchMoved += OnTouchMoved;
			TouchManager.OnTouchEnded += OnTouchEnded;
			TouchManager.OnBackButton += OnBackButton;
			ScrollBar.OnScrollChanged += OnScrollChanged;
		}
		private void OnDisable()
		{
			TouchManager.OnTouchStarted -= OnTouchStarted;
			TouchManager.OnTouchMoved -= OnTouchMoved;
			TouchManager.OnTouchEnded -= OnTouchEnded;
			TouchManager.OnBackButton -= OnBackButton;
			ScrollBar.OnScrollChanged -= OnScrollChanged;
		}
		
		private void saveSettings()
		{
			PlaySection.SavePlaySettings();
			
			SettingsManager.ProfilesEnabled = ProfilesEnabled.IsChecked;
			SettingsManager.ProfilesAdmin = ProfilesAdmin.IsChecked;
			SettingsManager.ProfilesRemember = ProfilesRemember.IsChecked;
			
			// Quality and catalog values below are written after this SaveImmediately call.
			SettingsManager.SaveImmediately();

			// Later checks win, so Good beats Better beats Best: with Best and Good both checked
			// the result is Good; with none checked it stays Auto.
			SettingsManager.QualitySettingEnum qualitySetting = SettingsManager.QualitySettingEnum.Auto;
			if (PlayQualityBest.IsChecked)
				qualitySetting = SettingsManager.QualitySettingEnum.Best;
			if (PlayQualityBetter.IsChecked)
				qualitySetting = SettingsManager.QualitySettingEnum.Better;
			if (PlayQualityGood.IsChecked)
				qualitySetting = SettingsManager.QualitySettingEnum.Good;
			
			SettingsManager.QualitySetting = qualitySetting;
			QualityController.Invalidate();
			
			// With profiles turned off, profile 0 is signed in.
			if (!SettingsManager.ProfilesEnabled)
				ProfileManager.SignIn(0);
		
			CatalogManager.IsCatalogEnabled = PlayShowOthers.IsChecked;
		}
		
		private bool isEnabled = false;
		
		/// <summary>
		/// Setting this pushes the same flag to the scroll bar and all four sections;
		/// OnTouchStarted also reads the backing field.
		/// </summary>
		private bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			
			set
			{
				isEnabled = value;
				ScrollBar.IsEnabled = isEnabled;
				PlaySection.IsEnabled = isEnabled;
				ProfilesSection.IsEnabled = isEnabled;
				QualitySection.IsEnabled = isEnabled;
				LanguageSection.IsEnabled = isEnabled;
				
			}
		}
		
		/// <summary>
		/// Shared by the hardware back button and the close button: save first, then leave.
		/// </summary>
		public void OnBackButton()
		{
			saveSettings();
			
			loadLevel(ReturnLevelName);
		}
		
		/// <summary>
		/// While a dialog is up, this keeps Language and PlayReset checks from opening another one.
		/// </summary>
		private bool isConfirming = false;
		
		private void resetConfirm()
		{
			IsEnabled = false;
			
			isConfirming = true;
			
			string message = Localization.LocalizedString("(settings)", "Reset all game data and scores");
			
			ConfirmDialog.Show(
				message,
				resetConfirmed,
				resetCancelled
			);
		}
	
		private void resetCancelled()
		{
			PlayReset.IsChecked = false;
			
			isConfirming = false;
			
			IsEnabled = true;
		}
		
		/// <summary>
		/// Reloads the checkboxes so they show the reset values; the page stays disabled and
		/// isConfirming stays set until the scene reloads.
		/// </summary>
		private void resetConfirmed()
		{
			SettingsManager.Reset();
			
			loadSettings();
			
			string message = Localization.LocalizedString("(settings)", "All data has been reset");
			
			NotifyDialog.Show(
				message,
				resetNotified
			);
		}
		
		private void resetNotified()
		{
			// Invoke finds the method by name, so this string must match delayedClearConfirming;
			// the page reloads 0.75 s after the notice is closed.
			Invoke("delayedClearConfirming", 0.75f);
		}
	
	
		/// <summary>
		/// Dispatches on the checkbox GameObject's name, so the objects must be named "Language",
		/// "PlayReset", "Auto", "Good", "Better" and "Best"; unchecking Language or PlayReset does
		/// nothing here.
		/// </summary>
		public void CheckboxChanged(SettingsCheckboxController checkbox)
		{
			if (checkbox.name == "Language" && !isConfirming && checkbox.IsChecked)
			{
				languageChange();
			}
			if (checkbox.name == "PlayReset" && !isConfirming && checkbox.IsChecked)
			{
				resetConfirm();
			}
			// Radio behaviour: the touched quality box becomes the only checked one, even if it
			// was just unchecked.
			if (checkbox.name == "Auto" || checkbox.name == "Good" || checkbox.name == "Better" || checkbox.name == "Best")
			{
				PlayQualityAuto.IsChecked = (checkbox.name == "Auto");
				PlayQualityGood.IsChecked = (checkbox.name == "Good");			
				PlayQualityBetter.IsChecked = (checkbox.name == "Better");			
				PlayQualityBest.IsChecked = (checkbox.name == "Best");		
				
				QualityController.Invalidate();
			}
		}
		
		/// <summary>
		/// Reloads the language and then this scene; loadLevel sets isResetting, so the kid lock is
		/// skipped.
		/// </summary>
		void delayedClearConfirming()
		{
			Localization.LoadLanguage();
			loadLevel("Settings");
		}
		
		void languageChange()
		{
			IsEnabled = false;
			
			isConfirming = true;
			
			LanguageDialog.Show(
				LanguageNotified,
				LanguageCancelled);
		}
	
		/// <summary>
		/// The dialog has already stored the chosen code in SettingsManager.Language; this reload
		/// applies it.
		/// </summary>
		public void LanguageNotified()
		{
			Localization.LoadLanguage();
			loadLevel("Settings");
		}
	
		public void LanguageCancelled()
		{
			Language.IsChecked = false;
			
			IsEnabled = true;
			
			isConfirming = false;
		}
		
		
		
		void OnTouchStarted(TouchManagerTouch touch)
		{
			// While About is open, every touch plays the click, but only a touch on the panel
			// closes it; other touches fall through and stop at the isEnabled check.
			if (isShowingAbout)
			{
				Camera.main.audio.Play();
				if (TouchManager.HitsCollider(touch, AboutTransform.collider))
				{
					isShowingAbout = false;
					return;
				}
			}
			if (isDragging)
				return;
			
			if (!isEnabled)
				return;
			
			if (TouchManager.HitsCollider(touch, CloseButton.collider))
			{
				Camera.main.audio.Play();
				OnBackButton();
				return;
			}

			if (TouchManager.HitsCollider(touch, AboutTransform.collider))
			{
				Camera.main.audio.Play();
				StartCoroutine(ShowAbout());
				return;
			}

			// Touches on the scroll bar's dot, or while the bar is being dragged, do not start a
			// page drag.
			if (TouchManager.HitsCollider(touch, ScrollBar.DotSprite.collider))
				return;
			
			if (ScrollBar.IsDragging)
				return;
			
			if (TouchManager.HitsCollider(touch, PageCollider))
			{
				// The drag is tied to this touch id, and later moves are measured from the page
				// position saved here.
				isDragging = true;
				dragTouchId = touch.id;
				dragStartPosition = PageTransform.position;
			}
		}
		
		void OnTouchMoved(TouchManagerTouch touch)
		{
			// Ignores other fingers; the touch's offset from its start point is added to the
			// page's start y and clamped, e.g. min 0, max 1664, start 500 and offset +300 give
			// 800, about 48 %.
			if (isDragging && dragTouchId == touch.id)
			{
				Vector3 deltaTouch = touch.lastPosition - touch.startPosition;
				Vector3 newPosition = dragStartPosition;
				newPosition.y = Mathf.Clamp(newPosition.y + deltaTouch.y, positionMin.y, positionMax.y);
				float percent = Mathf.InverseLerp(positionMin.y, positionMax.y, newPosition.y);
				// The page is not moved here; it moves through the scroll bar's percentage and
				// OnScrollChanged.
				ScrollBar.ScrollPercent = percent;
			}
		}
		
		void OnTouchEnded(TouchManagerTouch touch)
		{
			if (isDragging && dragTouchId == touch.id)
			{
				isDragging = false;
			}
		}
		
		private CameraController cameraController;
		private bool isDragging = false;
		private int dragTouchId = 0;
		private Vector3 dragStartPosition = Vector3.zero;
		private Vector3 positionMin = Vector3.zero;
		private Vector3 positionMax = Vector3.zero;
		private float scrollPercent = 0f;

		public float ScrollPercent
		{
			get
			{
				return scrollPercent;
			}
			set
			{
				// Clamped to 0–1, so the page never leaves positionMin..positionMax.
				scrollPercent = Mathf.Clamp01(value);
				PageTransform.position = Vector3.Lerp(positionMin, positionMax, scrollPercent);
			}
		}

		void OnScrollChanged(float percent)
		{
			ScrollPercent = percent;
		}
		
		private bool isShowingAbout = false;
		
		/// <summary>
		/// Disables the page, fades in a dimming layer to 0.75, moves the panel to the camera
		/// center keeping its z, and rotates it upright; it then waits until OnTouchStarted clears
		/// isShowingAbout and reverses to the stored position and rotation.
		/// </summary>
		IEnumerator ShowAbout() 
		{
			IsEnabled = false;
			
			Transform dimmingLayer = AboutTransform.FindChild("DimmingLayer");
			FloatEasing.SetAlphaTK2D(dimmingLayer, 0f);
			dimmingLayer.renderer.enabled = true;
			
			Vector3 hidePosition = AboutTransform.position;
			float hideRotation = AboutTransform.eulerAngles.z;
			Vector3 showPosition = hidePosition; // keep the z order
			showPosition.x = cameraController.Center.x;
			showPosition.y = cameraController.Center.y;
			float showRotation = 0;
			
			StartCoroutine(FloatEasing.FadeToTK2D(dimmingLayer, 0.75f, 0.5f, FloatEasing.EaseTypeEnum.EaseInQuad, null));
			StartCoroutine(Vector3Easing.MoveTo(AboutTransform, showPosition, 0.5f, Vector3Easing.EaseTypeEnum.EaseInOutQuad, null));
			// Only the rotation is awaited; all three tweens run 0.5 s, so they finish together.
			yield return StartCoroutine(FloatEasing.RotateTo(AboutTransform, showRotation, 0.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad, null));
			
			// Set only after the opening animation, so touches during it cannot close the panel.
			isShowingAbout = true;
			while (isShowingAbout)
				yield return null;
						
			StartCoroutine(FloatEasing.FadeToTK2D(dimmingLayer, 0f, 0.5f, FloatEasing.EaseTypeEnum.EaseInQuad, null));
			StartCoroutine(Vector3Easing.MoveTo(AboutTransform, hidePosition, 0.5f, Vector3Easing.EaseTypeEnum.EaseInOutQuad, null));
			yield return StartCoroutine(FloatEasing.RotateTo(AboutTransform, hideRotation, 0.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad, null));
			
			dimmingLayer.renderer.enabled = false;
			
			IsEnabled = true;
		}
	}	  
}   
