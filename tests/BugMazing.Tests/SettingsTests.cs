/*
 * Tests the Settings screen and the services behind it. OpenSettings builds the scene under an
 * inactive root that is woken last: four sections of checkboxes, a scroll bar, the about card, the
 * dialogs and the kid lock. Unlock answers the kid lock's sum before any checkbox can be tapped.
 * Switches are checked through SettingsManager after Host.Restart, so they must be saved when the
 * screen closes. The last tests work SettingsManager.Language, QualityController and MusicManager
 * directly.
 */
using System;
using com.galbevex.toolkit.catalog;
using com.galbevex.toolkit.kidlock;
using com.galbevex.toolkit.profiles;
using com.galbevex.toolkit.settings;
using static ServicesScene;

/// <summary>
/// xUnit makes a new instance for each test and disposes it afterwards, so the cached quality level
/// is invalidated after every test.
/// </summary>
public class SettingsTests : IDisposable
{
	// the quality level that QualityController keeps in a static: none is left behind for the next test
	public void Dispose() { QualityController.Invalidate(); }

	// The Settings scene: its camera, the page with its four sections of checkboxes, the about card, the scroll bar,
	// the dialogs and the kid lock, and the controller holding them all, woken once its fields are wired.
	static SettingsController OpenSettings()
	{
		MainCamera();
		GameObject root = Part(null, "SettingsController");
		// Inactive until every field is wired, so SettingsController wakes with all of them set.
		root.SetActive(false);
		SettingsController settings = root.AddComponent<SettingsController>();

		// The page is a button covering the whole 2048 by 1536 area around (1024, 768), so a drag
		// anywhere on it reaches the page.
		GameObject page = Button(null, "Page", 1024f, 768f, 2048f, 1536f);
		Label(page, "Title", "SETTINGS");
		settings.PageTransform = page.transform;
		settings.PageCollider = page.collider;

		GameObject sections = Part(null, "Settings");
		GameObject play = Section(sections, "Play", "PLAY", 1500f, 600f);
		settings.PlaySection = play.GetComponent<SettingsSectionController>();
		// The option prefab is itself a checkbox built in the play section; the "Enable Vibration"
		// option that the first test looks up under this section is not built here.
		settings.PlaySection.OptionPrefab = Checkbox(play, "Option", "", -50f).gameObject;
		settings.PlayShowOthers = Checkbox(play, "PlayShowOthers", "Show other apps", -200f);
		settings.PlayReset = Checkbox(play, "PlayReset", "Reset all", -300f);
		// Only these two boxes are listed as already present in the section.
		settings.PlaySection.ExistingOptions = new GameObject[] { settings.PlayShowOthers.gameObject, settings.PlayReset.gameObject };

		GameObject profiles = Section(sections, "Profiles", "PROFILES", 0f, 300f);
		settings.ProfilesSection = profiles.GetComponent<SettingsSectionController>();
		settings.ProfilesEnabled = Checkbox(profiles, "ProfilesEnable", "Use profiles", -60f);
		settings.ProfilesAdmin = Checkbox(profiles, "ProfilesAdmin", "Profiles can be edited", -160f);
		settings.ProfilesRemember = Checkbox(profiles, "ProfilesRemember", "Remember the last profile", -260f);

		GameObject quality = Section(sections, "Quality", "QUALITY", 0f, 440f);
		settings.QualitySection = quality.GetComponent<SettingsSectionController>();
		// The label starts blank; the tests expect "Automatic (Best)" to be written into it, and
		// likewise "Automatic (English)" for the language box below.
		settings.PlayQualityAuto = Checkbox(quality, "Auto", "", -60f);
		settings.PlayQualityGood = Checkbox(quality, "Good", "Good", -160f);
		settings.PlayQualityBetter = Checkbox(quality, "Better", "Better", -260f);
		settings.PlayQualityBest = Checkbox(quality, "Best", "Best", -360f);

		GameObject language = Section(sections, "Language", "LANGUAGE", 0f, 100f);
		settings.LanguageSection = language.GetComponent<SettingsSectionController>();
		settings.Language = Checkbox(language, "Language", "", -60f);

		settings.CloseButton = Button(null, "CloseButton", 1900f, 1450f, 150f, 150f);

		GameObject scrollBar = Part(null, "ScrollBar", 2000f, 1300f);
		settings.ScrollBar = scrollBar.AddComponent<SettingsScrollBarController>();
		settings.ScrollBar.TopSprite = Sprite(scrollBar, "Top").GetComponent<tk2dSprite>();
		settings.ScrollBar.BottomSprite = Sprite(scrollBar, "Bottom").GetComponent<tk2dSprite>();
		GameObject dot = Sprite(scrollBar, "Dot");
		dot.AddComponent<BoxCollider>().size = new Vector3(60f, 60f, 10f);
		settings.ScrollBar.DotSprite = dot.GetComponent<tk2dSprite>();
		settings.ScrollBar.BarTransform = Part(scrollBar, "Bar").transform;

		GameObject about = Button(null, "About", 1024f, 0f, 600f, 200f);
		foreach (string line in new string[] { "Title", "TwoGuys", "SamCarter", "RobinMiles", "SpecialThanks1", "SpecialThanks2", "Email", "Copyright" })
			Label(about, line, line);
		Sprite(about, "DimmingLayer");
		settings.AboutTransform = about.transform;

		settings.ConfirmDialog = Dialog<ConfirmDialogController>("ConfirmDialog", "YesButton", "NoButton");
		settings.NotifyDialog = Dialog<NotifyDialogController>("NotifyDialog", "OKButton");
		settings.LanguageDialog = LanguageDialog();
		settings.KidLock = KidLock();

		root.SetActive(true);
		return settings;
	}

	/// <summary>
	/// The title sits 30 above the section's origin and the bar sits its height below; every
	/// checkbox offset used with a section stays above that bar, for example Quality's lowest box
	/// at -360 within its 440.
	/// </summary>
	static GameObject Section(GameObject parent, string name, string title, float y, float height)
	{
		GameObject section = Part(parent, name, 300f, y);
		Label(section, "Title", title, 0f, 30f);
		Part(section, "Bar", 0f, -height);
		section.AddComponent<SettingsSectionController>().Bar = section.transform.FindChild("Bar").gameObject;
		return section;
	}

	/// <summary>
	/// A 300 by 80 touch area with its check sprite and its label 200 to the right.
	/// </summary>
	static SettingsCheckboxController Checkbox(GameObject section, string name, string label, float y)
	{
		GameObject box = Button(section, name, 0f, y, 300f, 80f);
		Sprite(box, "Check");
		Label(box, "Label", label, 200f, 0f);
		return box.AddComponent<SettingsCheckboxController>();
	}

	/// <summary>
	/// Fourteen entries with "Auto" first; this order sets both the grid place and the
	/// LanguageColliders order, and each choice is named by its code so a test can find it as "fr".
	/// </summary>
	static readonly string[] kLanguageCodes = { "Auto", "da", "de", "en", "es", "fr", "it", "ja", "ko", "nl", "pt", "ru", "sv", "zh" };

	static SettingsLanguageDialogController LanguageDialog()
	{
		GameObject dialog = Part(null, "LanguageDialog", 3072f, 768f, -500f);
		dialog.SetActive(false);
		Collider[] colliders = new Collider[kLanguageCodes.Length];
		for (int i = 0; i < kLanguageCodes.Length; i++)
		{
			// Seven choices to a row, 250 apart from x -750, and rows 300 apart from y 150: "nl"
			// at i = 9 falls in column 2, row 1, so (-250, -150).
			GameObject choice = Button(dialog, kLanguageCodes[i], -750f + 250f * (i % 7), 150f - 300f * (i / 7), 240f, 150f);
			Sprite(choice, "BoxChecked");
			Sprite(choice, "BoxUnchecked");
			Label(choice, "Text", kLanguageCodes[i]);
			colliders[i] = choice.collider;
		}
		SettingsLanguageDialogController languageDialog = dialog.AddComponent<SettingsLanguageDialogController>();
		languageDialog.LanguageColliders = colliders;
		languageDialog.CloseButton = Button(dialog, "Close", 800f, 600f, 150f, 150f).collider;
		return languageDialog;
	}

	// the lock's panel (1400 square) with its sums and keys, over a dimming layer that covers the screen
	static KidLockController KidLock()
	{
		GameObject kidLock = Part(null, "KidLock");
		kidLock.SetActive(false);
		kidLock.AddComponent<BoxCollider>().size = new Vector3(1400f, 1400f, 10f);
		// The sound is added to the lock object itself, because Sound reuses the parent when its
		// name matches.
		Sound(kidLock, "KidLock");
		KidLockController controller = kidLock.AddComponent<KidLockController>();
		controller.TitleText = Label(kidLock, "TitleText", "ASK A GROWN-UP", 0f, 600f);
		controller.QuestionText = Label(kidLock, "QuestionText", "", -200f, 450f);
		controller.AnswerText = Label(kidLock, "AnswerText", "", 200f, 450f);
		// The CLEAR label sits on its own part, at the same place as the Clear collider.
		Label(Part(kidLock, "ClearText", -250f, -450f), "Text", "CLEAR");
		controller.ClearCollider = Button(kidLock, "Clear", -250f, -450f, 200f, 200f).collider;
		controller.CloseCollider = Button(kidLock, "Close", 550f, 550f, 150f, 150f).collider;
		controller.NumberColliders = new Collider[10];
		for (int digit = 0; digit < 10; digit++)
		{
			// Digits 1 to 9 fill a 3 by 3 grid from (-250, 250) to (250, -250), and 0 sits at (0,
			// -450) below the middle column; digit 5 gives (5-1)%3 = 1 and (5-1)/3 = 1, so (0, 0).
			float x = digit == 0 ? 0f : -250f + 250f * ((digit - 1) % 3);
			float y = digit == 0 ? -450f : 250f - 250f * ((digit - 1) / 3);
			// NumberColliders is indexed by the digit itself, which Unlock relies on.
			controller.NumberColliders[digit] = Button(kidLock, digit.ToString(), x, y, 200f, 200f).collider;
		}
		controller.WrongSprite = Sprite(kidLock, "WrongSprite").GetComponent<tk2dSprite>();
		// The dimming layer lies behind the panel at z 10, with a collider larger than the screen.
		GameObject dimming = Sprite(kidLock, "DimmingLayer", 0f, 0f, 10f);
		dimming.AddComponent<BoxCollider>().size = new Vector3(4096f, 3072f, 10f);
		controller.DimmingLayer = dimming.transform;
		controller.CorrectAudio = Sound(kidLock, "Correct");
		controller.WrongAudio = Sound(kidLock, "Wrong");
		return controller;
	}

	// the grown-up works out the lock's sum and types it
	static void Unlock(KidLockController kidLock)
	{
		// Each digit of the answer is tapped in turn; for "7x8=" that is 5, then 6.
		foreach (char digit in UiScene.KidLockAnswer(kidLock).ToString())
			Tap(kidLock.NumberColliders[digit - '0']);
		// The lock has to hide within RunUntil's limit of 200, and the extra frame afterwards lets
		// the settings page take over.
		Assert.True(Host.RunUntil(() => !kidLock.gameObject.activeInHierarchy, 200));
		Host.Frame();
	}

	[Fact]
	public void SettingsOpenBehindTheKidLockAndTheirSwitchesAreSavedOnClose()
	{
		Host.Reset();
		QualityController.Invalidate();
		Localization.LoadLanguage();
		SettingsController settings = OpenSettings();
		Host.Frame();
		Assert.True(settings.KidLock.gameObject.activeInHierarchy);
		// The lock shows its sum as digits, x, digits and =, with nothing in the answer yet.
		Assert.Matches(@"^\d+x\d+=$", settings.KidLock.QuestionText.text);

		Unlock(settings.KidLock);

		Assert.True(settings.PlayQualityAuto.IsChecked);
		Assert.Equal("Automatic (Best)", GameObject.Find("Settings/Quality/Auto/Label").GetComponent<TextMesh>().text);
		Assert.Equal("Automatic (English)", GameObject.Find("Settings/Language/Language/Label").GetComponent<TextMesh>().text);
		SettingsCheckboxController vibration = settings.PlaySection.transform.FindChild("Enable Vibration").GetComponent<SettingsCheckboxController>();
		Assert.True(vibration.IsChecked);

		// a finger dragged 50 up the page scrolls it 50 up
		float top = settings.PageTransform.position.y;
		Host.Touch(0, new Vector2(1024f, 300f), TouchPhase.Began);
		Host.Frame();
		Host.Touch(0, new Vector2(1024f, 350f), TouchPhase.Moved);
		Host.Frame();
		Host.Touch(0, new Vector2(1024f, 350f), TouchPhase.Ended);
		Host.Frame();
		// The last argument is xUnit's precision, so the position must match to one decimal place.
		Assert.Equal(top + 50f, settings.PageTransform.position.y, 1);

		Tap(settings.PlayQualityGood);
		// Choosing a fixed quality clears Automatic.
		Assert.False(settings.PlayQualityAuto.IsChecked);
		Tap(vibration);
		// ProfilesEnabled starts off, so this one tap turns it on, as read back after the restart;
		// PlayShowOthers is turned off, which shows up as the catalog being disabled.
		Tap(settings.ProfilesEnabled);
		Tap(settings.PlayShowOthers);
		// Closing saves the switches and loads Main, and the quality level is already Good before
		// any restart.
		Tap(settings.CloseButton);

		Assert.Equal("Main", Application.loadedLevelName);
		Assert.Equal(QualityController.QualityLevelEnum.Good, QualityController.QualityLevel);
		Host.Restart();
		Assert.Equal(SettingsManager.QualitySettingEnum.Good, SettingsManager.QualitySetting);
		Assert.False(SettingsManager.EnableVibration);
		// Music was never touched, so it stays on.
		Assert.True(SettingsManager.PlayBackgroundMusic);
		Assert.True(SettingsManager.ProfilesEnabled);
		Assert.False(CatalogManager.IsCatalogEnabled);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AWrongSumOrATapBesideTheLockGoesBackWithoutOpeningSettings()
	{
		foreach (bool tapBeside in new bool[] { false, true })
		{
			Host.Reset();
			Localization.LoadLanguage();
			SettingsController settings = OpenSettings();
			Host.Frame();
			if (tapBeside)
				Tap(new Vector3(100f, 100f, 0f));
			else
				for (int i = 0; i < 3; i++) Tap(settings.KidLock.NumberColliders[0]);
			Assert.Equal(!tapBeside, settings.KidLock.WrongSprite.renderer.enabled);

			// Either way the game goes back to Main with the lock still locked and no Quality key
			// saved.
			Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 200));
			Assert.False(settings.KidLock.IsUnlocked);
			Assert.False(PlayerPrefs.HasKey("Quality"));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void ResetAsksFirstThenWipesEverythingAndReopensSettingsUnlocked()
	{
		Host.Reset();
		Localization.LoadLanguage();
		ProfileManager.SignIn(ProfileManager.kGuestIndex);
		ProfileManager.ProfileNameSet(ProfileManager.New(), "Ann");
		// Set before the reset to show that the measured frame rate survives it.
		QualityController.DeviceFrameRate = 30f;
		SettingsController settings = OpenSettings();
		Host.Frame();
		Unlock(settings.KidLock);

		Tap(settings.PlayReset);
		Host.RunFor(1f);
		Assert.Equal("Reset all game data and scores", settings.ConfirmDialog.transform.FindChild("MessageText").GetComponent<TextMesh>().text);
		// While the confirm dialog is up, a tap on Best does not check it.
		Tap(settings.PlayQualityBest);
		Assert.False(settings.PlayQualityBest.IsChecked);
		// Answering No keeps both profiles and leaves the reset box unchecked.
		Tap(settings.ConfirmDialog.transform.FindChild("NoButton"));
		Host.RunFor(1f);
		Assert.False(settings.PlayReset.IsChecked);
		Assert.Equal(2, ProfileManager.ProfileCount());

		Tap(settings.PlayReset);
		Host.RunFor(1f);
		Tap(settings.ConfirmDialog.transform.FindChild("YesButton"));
		Host.RunFor(1f);
		// Yes leaves only the guest and keeps the frame rate at 30; after the notice, Settings is
		// loaded again.
		Assert.Equal(1, ProfileManager.ProfileCount());
		Assert.Equal(30f, QualityController.DeviceFrameRate);
		Assert.Equal("All data has been reset", settings.NotifyDialog.transform.FindChild("MessageText").GetComponent<TextMesh>().text);
		Tap(settings.NotifyDialog.transform.FindChild("OKButton"));
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Settings", 200));

		settings = OpenSettings();
		Host.Frame();
		// Reopened after a reset, Settings skips the kid lock, and the page takes taps at once.
		Assert.False(settings.KidLock.gameObject.activeInHierarchy);
		Tap(settings.PlayQualityBest);
		Assert.True(settings.PlayQualityBest.IsChecked);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AChosenLanguageIsSavedAndSettingsReopenInIt()
	{
		Host.Reset();
		Localization.LoadLanguage();
		SettingsController settings = OpenSettings();
		Host.Frame();
		Unlock(settings.KidLock);

		Tap(settings.Language);
		Host.RunFor(1f);
		Transform auto = settings.LanguageDialog.transform.FindChild("Auto");
		Assert.True(auto.FindChild("BoxChecked").renderer.enabled);
		Assert.Equal("Automatic (English)", auto.FindChild("Text").GetComponent<TextMesh>().text);
		Tap(settings.LanguageDialog.transform.FindChild("fr"));
		// Choosing French reloads Settings, while the language loaded in this test stays English.
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Settings", 200));
		Assert.Equal("en", Localization.LanguageCode);

		settings = OpenSettings();
		Host.Frame();
		Assert.False(settings.KidLock.gameObject.activeInHierarchy);
		// The reopened screen skips the lock and names the chosen language in its label, and after
		// a restart SettingsManager.Language is still "fr".
		Assert.Equal("Francais", GameObject.Find("Settings/Language/Language/Label").GetComponent<TextMesh>().text);
		Assert.Empty(Host.Errors);
		Host.Restart();
		Assert.Equal("fr", SettingsManager.Language);
	}

	[Fact]
	public void OnlyKnownLanguagesAreKeptAndAnyOtherMeansAutomatic()
	{
		Host.Reset();
		SettingsManager.Language = "de";
		Assert.Equal("de", SettingsManager.Language);
		// An unknown code is not stored; the setting reads back as null, which means automatic.
		SettingsManager.Language = "xx";
		Assert.Null(SettingsManager.Language);
		SettingsManager.Language = "sv";
		Host.Restart();
		Assert.Equal("sv", SettingsManager.Language);
	}

	[Fact]
	public void AutomaticQualityFollowsTheDevicesFrameRateAndHoldsUntilInvalidated()
	{
		Host.Reset();
		// At 30 frames a second, automatic quality is Better, with shadows but no shadow layer; at
		// 60 it is Best, with the shadow layer.
		QualityController.DeviceFrameRate = 30f;
		Assert.Equal(QualityController.QualityLevelEnum.Better, QualityController.QualityLevel);
		Assert.True(QualityController.EnableShadows);
		Assert.False(QualityController.EnableShadowLayer);

		QualityController.DeviceFrameRate = 60f;
		Assert.Equal(QualityController.QualityLevelEnum.Best, QualityController.QualityLevel);
		Assert.True(QualityController.EnableShadowLayer);

		// The level is cached: picking Good changes nothing until Invalidate, after which shadows
		// are off as well.
		SettingsManager.QualitySetting = SettingsManager.QualitySettingEnum.Good;
		Assert.Equal(QualityController.QualityLevelEnum.Best, QualityController.QualityLevel);
		QualityController.Invalidate();
		Assert.Equal(QualityController.QualityLevelEnum.Good, QualityController.QualityLevel);
		Assert.False(QualityController.EnableShadows);
	}

	[Fact]
	public void TheMusicSwitchStopsAndRestartsTheMusic()
	{
		Host.Reset();
		Art<AudioClip>("My_Little_Adventure__Loop");
		// Music is off when the manager wakes, so no track plays.
		SettingsManager.PlayBackgroundMusic = false;
		MusicManager music = Part(null, "MusicManager").AddComponent<MusicManager>();
		Assert.Null(music.ActiveTrackName);

		SettingsManager.PlayBackgroundMusic = true;
		// One frame after music is switched on, the registered loop is the active track.
		Host.Frame();
		Assert.Equal("My_Little_Adventure__Loop", music.ActiveTrackName);
		SettingsManager.PlayBackgroundMusic = false;
		// Turning music off clears the track name at once, and a frame later the manager has no
		// children left.
		Assert.Null(music.ActiveTrackName);
		Host.Frame();
		Assert.Equal(0, music.transform.childCount);
	}
}
