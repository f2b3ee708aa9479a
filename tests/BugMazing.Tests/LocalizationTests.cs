/*
 * Checks how Localization picks a language and how components show its strings. The language is
 * the saved SettingsManager.Language if a file exists for it, then the host's system language if a
 * file exists for that, and otherwise English. WithLanguageFile makes a language file available
 * only while its callback runs. Each test therefore calls LoadLanguage after changing the saved or
 * system language, then reads the texts of controllers created afterwards.
 */
using com.galbevex.toolkit.kidlock;
using com.galbevex.toolkit.profiles;
using static ServicesScene;

public class LocalizationTests
{
	// the kid lock as its scene holds it, with the texts the editor gave it
	static KidLockController KidLock()
	{
		GameObject kidLock = Part(null, "KidLock");
		// Created inactive so that the labels exist before the controller wakes and localizes
		// them.
		kidLock.SetActive(false);
		// The label texts act as lookup keys under the "(kidlock)" prefix; the German file's
		// "(kidlock)CLEAR" entry is one of them.
		Label(kidLock, "TitleText", "ASK A GROWN-UP");
		Label(Part(kidLock, "ClearText"), "Text", "CLEAR");
		KidLockController controller = kidLock.AddComponent<KidLockController>();
		kidLock.SetActive(true);
		return controller;
	}

	/// <summary>
	/// The path can hold "/" to reach a nested child, for example "YesButton/Text".
	/// </summary>
	static string Text(Component parent, string path) { return parent.transform.FindChild(path).GetComponent<TextMesh>().text; }

	[Fact]
	public void TheEnglishStringsAreReadAndALanguageWithoutAFileFallsBackToEnglish()
	{
		Host.Reset();
		// Neither German nor French has a language file in this test, so the saved "fr" and the
		// device's German both give way to English.
		Host.SystemLanguage = SystemLanguage.German;
		SettingsManager.Language = "fr";
		Localization.LoadLanguage();
		Assert.Equal("en", Localization.LanguageCode);
		Assert.True(Localization.IsEnglish);

		MainCamera();
		ConfirmDialogController confirm = Dialog<ConfirmDialogController>("ConfirmDialog", "YesButton", "NoButton");
		confirm.Show("Reset the scores and achievements", null, null);
		Assert.Equal("Are you sure?", Text(confirm, "TitleText"));
		Assert.Equal("YES", Text(confirm, "YesButton/Text"));
		Assert.Equal("NO", Text(confirm, "NoButton/Text"));
		Assert.Equal("Guest", ProfileManager.ProfileName(ProfileManager.kGuestIndex));
		Assert.Equal("No Name", ProfileManager.kNoName);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AStringMissingFromTheLanguageFileShowsWithoutItsPrefix()
	{
		Host.Reset();
		Localization.LoadLanguage();
		KidLockController kidLock = KidLock();
		Assert.Equal("ASK A GROWN-UP", Text(kidLock, "TitleText"));
		Assert.Equal("CLEAR", Text(kidLock, "ClearText/Text"));

		// The German file holds only the CLEAR entry, so the button shows the German word while
		// the title keeps the editor's English text.
		WithLanguageFile("de", "\"(kidlock)CLEAR\" = \"LÖSCHEN\";\n", () =>
		{
			// Registers the font and the material that a non-English language switches text meshes
			// to; the title checks below read that font and its scale.
			Art<Font>("LocalizedFont");
			Art<Material>("LocalizedFontMaterial");
			SettingsManager.Language = "de";
			Localization.LoadLanguage();
			kidLock = KidLock();
			Assert.Equal("LÖSCHEN", Text(kidLock, "ClearText/Text"));
			Assert.Equal("ASK A GROWN-UP", Text(kidLock, "TitleText"));
			TextMesh title = kidLock.transform.FindChild("TitleText").GetComponent<TextMesh>();
			Assert.Equal("LocalizedFont", title.font.name);
			Assert.Equal(new Vector3(6f, 6f, 1f), title.transform.localScale);
		});
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheLanguageIsTheSavedChoiceElseTheDevicesElseEnglish()
	{
		Host.Reset();
		WithLanguageFile("de", "\"(settings)YES\" = \"JA\";\n", () =>
		{
			Host.SystemLanguage = SystemLanguage.German;
			Localization.LoadLanguage();
			Assert.Equal("de", Localization.LanguageCode);
			Assert.False(Localization.IsEnglish);
			// Lookups take the prefix and the key separately.
			Assert.Equal("JA", Localization.LocalizedString("(settings)", "YES"));

			SettingsManager.Language = "en";
			Localization.LoadLanguage();
			Assert.Equal("en", Localization.LanguageCode);

			// A saved choice with a file wins over the device language: Japanese on the device,
			// "de" saved, gives "de".
			Host.SystemLanguage = SystemLanguage.Japanese;
			SettingsManager.Language = "de";
			Localization.LoadLanguage();
			Assert.Equal("de", Localization.LanguageCode);

			// With no saved choice and a device language that has no file, English is used, and
			// the lookup returns the key itself.
			SettingsManager.Language = null;
			Localization.LoadLanguage();
			Assert.Equal("en", Localization.LanguageCode);
			Assert.Equal("YES", Localization.LocalizedString("(settings)", "YES"));
		});
	}

	[Fact]
	public void VoiceOversAreNamedPerColorLetterAndNumberInTheLanguagesFolder()
	{
		Host.Reset();
		Localization.LoadLanguage();
		// Each format string leads to a resource name in the language's folder, for example "red"
		// gives "en/voice-color-red".
		Assert.Equal("en/voice-color-red", Localization.LocalizedResource(string.Format(Localization.LocalizedString("VoiceOverColorFormat"), "red")));
		Assert.Equal("en/voice-letter-Q", Localization.LocalizedResource(string.Format(Localization.LocalizedString("VoiceOverLetterFormat"), 'Q')));
		Assert.Equal("en/voice-number-17", Localization.LocalizedResource(string.Format(Localization.LocalizedString("VoiceOverNumberFormat"), 17)));
		// In English the alphabet string comes back with all 26 letters.
		Assert.Equal(26, Localization.LocalizedString("ABCDEFGHIJKLMNOPQRSTUVWXYZ").Length);
	}
}
