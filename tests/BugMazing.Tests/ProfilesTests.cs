/*
 * Drives the Profiles screen as a player would: OpenProfiles builds its scene from the
 * ServicesScene parts, and the tests tap cards, buttons and dialogs, then check the card names,
 * the edit page and what ProfileManager holds. Each test resets the host, loads the language and
 * signs in the guest. It stores any profiles it needs before calling OpenProfiles, because the
 * controller wakes only at the end of that method. Cards, CardNames, CardPart and PictureChoice
 * find the objects the pages spawn from the prefabs, and Host.Restart checks what survives a
 * relaunch.
 */
using System;
using System.Reflection;
using com.galbevex.toolkit.profiles;
using static ServicesScene;

public class ProfilesTests
{
	// The Profiles scene: its camera, the three pages (the profile cards, one profile's card, the pictures) with the
	// card and picture prefabs, the dialogs, and the controller holding them, woken once its fields are wired.
	static ProfilesController OpenProfiles()
	{
		MainCamera();
		GameObject root = Part(null, "ProfilesController");
		// Kept inactive so that ProfilesController and its pages cannot wake before every field
		// below is set; the SetActive(true) at the end is what starts them.
		root.SetActive(false);
		ProfilesController profiles = root.AddComponent<ProfilesController>();
		Label(Part(null, "Page"), "Title", "PROFILES");
		profiles.CloseButton = Button(null, "CloseButton", 1900f, 1450f, 150f, 150f).collider;

		GameObject page1 = Part(null, "Page1");
		// Each page starts hidden, and the tests tell which page is showing from
		// activeInHierarchy, so only the controller's switching makes a page count as shown.
		page1.SetActive(false);
		profiles.Page1 = page1.AddComponent<ProfilesEditController>();
		profiles.Page1.Controller = profiles;
		profiles.Page1.NewButton = Button(page1, "NewButton", 0f, 0f, 400f, 150f);
		Label(profiles.Page1.NewButton, "Text", "NEW");
		profiles.Page1.Profiles = Part(page1, "Profiles");
		// Cards are spawned from this prefab, and CardPart finds their children by these names,
		// such as "SignInButton/Text", so renaming a child here breaks those lookups.
		GameObject card = Host.Prefab("ProfilePrefab");
		Label(card, "NameText", "", 0f, 250f);
		Sprite(card, "Picture");
		GameObject signIn = Button(card, "SignInButton", 0f, -200f, 300f, 100f);
		signIn.AddComponent<tk2dSprite>();
		Label(signIn, "Text", "SIGN IN");
		Label(Button(card, "EditButton", 0f, -350f, 300f, 100f), "Text", "EDIT");
		card.AddComponent<ProfilesProfileController>();
		profiles.Page1.ProfilePrefab = card;

		GameObject page2 = Part(null, "Page2");
		page2.SetActive(false);
		ProfileEditController edit = page2.AddComponent<ProfileEditController>();
		profiles.Page2 = edit;
		edit.Controller = profiles;
		edit.Card = Part(page2, "Card", 1024f, 0f);
		Label(edit.Card, "NameTitle", "NAME", -500f, 400f);
		GameObject name = Button(edit.Card, "NameButton", 0f, 400f, 700f, 120f);
		name.AddComponent<Renderer>();
		edit.NameButton = name.collider;
		edit.NameText = Label(name, "Text", "");
		GameObject picture = Button(edit.Card, "PictureButton", 0f, 200f, 500f, 120f);
		edit.PictureButton = picture.collider;
		edit.PictureText = Label(picture, "Text", "PICTURE");
		edit.ResetButton = Button(edit.Card, "ResetButton", 0f, 0f, 500f, 120f).collider;
		Label(edit.ResetButton.gameObject, "Text", "RESET");
		GameObject delete = Button(edit.Card, "DeleteButton", 0f, -200f, 500f, 120f);
		edit.DeleteButton = delete.collider;
		edit.DeleteText = Label(delete, "Text", "DELETE");
		edit.Picture = Sprite(edit.Card, "Picture", -600f, 200f).transform;
		edit.BackButton = Button(page2, "BackButton", 0f, 0f, 150f, 150f).collider;
		// Both dialogs start inactive and off the screen; the delete test waits a second for each
		// one before reading its message.
		edit.Confirm = Dialog<ConfirmDialogController>("ConfirmDialog", "YesButton", "NoButton");
		edit.Notify = Dialog<NotifyDialogController>("NotifyDialog", "OKButton");

		GameObject page3 = Part(null, "Page3");
		page3.SetActive(false);
		profiles.Page3 = page3.AddComponent<ProfilePicturesController>();
		profiles.Page3.Controller = profiles;
		profiles.Page3.Pictures = Part(page3, "Pictures");
		GameObject pictureChoice = Host.Prefab("PicturePrefab");
		// The choice needs its own collider because Tap aims at the centre of a component's
		// collider bounds.
		pictureChoice.AddComponent<BoxCollider>().size = new Vector3(380f, 140f, 10f);
		pictureChoice.AddComponent<Renderer>();
		pictureChoice.AddComponent<ProfilesPictureController>();
		profiles.Page3.PicturePrefab = pictureChoice;
		profiles.Page3.BackButton = Button(page3, "BackButton", 0f, 0f, 150f, 150f).collider;

		// Waking the root now lets the controller find every wired field and any profiles the test
		// stored beforehand.
		root.SetActive(true);
		return profiles;
	}

	static ProfilesProfileController[] Cards(ProfilesController profiles)
	{
		// Cards come back in hierarchy order, which the tests read as profile index order, with
		// card 0 the guest.
		return profiles.Page1.Profiles.GetComponentsInChildren<ProfilesProfileController>();
	}

	static string[] CardNames(ProfilesController profiles)
	{
		return Array.ConvertAll(Cards(profiles), card => card.Name);
	}

	static Transform CardPart(ProfilesController profiles, int card, string part)
	{
		// The part is a path below the card, so "SignInButton/Text" reaches the label inside the
		// button; a wrong name gives null and the test fails there.
		return Cards(profiles)[card].transform.FindChild(part);
	}

	static ProfilesPictureController PictureChoice(ProfilesController profiles, ProfileManager.PictureEnum picture)
	{
		// Array.Find gives null when no spawned choice shows that picture.
		return Array.Find(profiles.Page3.Pictures.GetComponentsInChildren<ProfilesPictureController>(), choice => choice.Picture == picture);
	}

	[Fact]
	public void APlayerMakesANamedProfileWithAPictureAndTheGuestSignsBackIn()
	{
		Host.Reset();
		Localization.LoadLanguage();
		ProfileManager.SignIn(ProfileManager.kGuestIndex);
		// Registers blank art under the name the edit page's picture is expected to use; the test
		// checks it by material name further down.
		Art<Material>("profile-girl1");
		ProfilesController profiles = OpenProfiles();
		// One frame lets the first page spawn its cards.
		Host.Frame();
		Assert.Equal(new[] { "Guest" }, CardNames(profiles));
		Assert.Equal("SIGNED IN", CardPart(profiles, 0, "SignInButton/Text").GetComponent<TextMesh>().text);

		Tap(profiles.Page1.NewButton);
		Assert.True(profiles.Page2.gameObject.activeInHierarchy);
		Assert.Equal("No Name", profiles.Page2.NameText.text);
		Tap(profiles.Page2.NameButton);
		// The keyboard opens empty, not with the "No Name" shown on the button.
		Assert.Equal("", Host.Keyboard.text);
		Host.Keyboard.text = "  Maximilian Alexander Smith ";
		Host.FinishKeyboard();
		// The typed name is expected to show after the frame that follows the keyboard closing.
		Host.Frame();

		Tap(profiles.Page2.PictureButton);
		Tap(PictureChoice(profiles, ProfileManager.PictureEnum.Girl1));
		Assert.True(profiles.Page2.gameObject.activeInHierarchy);
		// The typed "  Maximilian Alexander Smith " comes back without its outer spaces and cut
		// short to "Maximilian Alexander".
		Assert.Equal("Maximilian Alexander", profiles.Page2.NameText.text);
		Assert.Equal("profile-girl1", profiles.Page2.Picture.renderer.sharedMaterial.name);

		Tap(profiles.Page2.BackButton);
		Assert.Equal(new[] { "Guest", "Maximilian Alexander" }, CardNames(profiles));
		// The new profile is signed in as soon as it is made, so its card reads SIGNED IN and the
		// guest's no longer does.
		Assert.Equal("SIGNED IN", CardPart(profiles, 1, "SignInButton/Text").GetComponent<TextMesh>().text);
		Tap(CardPart(profiles, 0, "SignInButton"));

		Assert.Equal("Main", Application.loadedLevelName);
		Assert.Equal(ProfileManager.kGuestIndex, ProfileManager.SignedInIndex);
		Assert.Empty(Host.Errors);
		// After the restart the new profile is read back at index 1, with its name and picture.
		Host.Restart();
		Assert.Equal(2, ProfileManager.ProfileCount());
		Assert.Equal("Maximilian Alexander", ProfileManager.ProfileName(1));
		Assert.Equal(ProfileManager.PictureEnum.Girl1, ProfileManager.ProfilePicture(1));
	}

	[Fact]
	public void DeletingAProfileAsksFirstAndTheLastProfileTakesItsPlace()
	{
		Host.Reset();
		Localization.LoadLanguage();
		ProfileManager.SignIn(ProfileManager.kGuestIndex);
		// New returns indices 1, 2 and 3 after the guest at 0, and Boy1 + i gives Ann, Bob and Cat
		// the pictures Boy1, Boy2 and Boy3.
		string[] names = { "Ann", "Bob", "Cat" };
		for (int i = 0; i < names.Length; i++)
		{
			int index = ProfileManager.New();
			ProfileManager.ProfileNameSet(index, names[i]);
			ProfileManager.ProfilePictureSet(index, ProfileManager.PictureEnum.Boy1 + i);
		}
		// Cat, at index 3, gets a last bug and the sign-in, so the test can see that both follow
		// her when she moves.
		ProfileManagerExtensions.ProfileLastBugUsedSet(3, "Ladybug");
		ProfileManager.SignIn(3);
		ProfilesController profiles = OpenProfiles();
		Host.Frame();
		Assert.Equal(new[] { "Guest", "Ann", "Bob", "Cat" }, CardNames(profiles));

		Tap(CardPart(profiles, 1, "EditButton"));
		Tap(profiles.Page2.DeleteButton);
		// A second lets the confirm dialog come in before its message is read.
		Host.RunFor(1f);
		Assert.Equal("Delete the user profile and its scores", Message(profiles.Page2.Confirm));
		Tap(profiles.Page2.Confirm.transform.FindChild("YesButton"));
		Host.RunFor(1f);
		Assert.Equal("User profile has been deleted", Message(profiles.Page2.Notify));
		Tap(profiles.Page2.Notify.transform.FindChild("OKButton"));

		Assert.True(profiles.Page1.gameObject.activeInHierarchy);
		// Deleting Ann at index 1 moves Cat from the last index into her slot: Cat's name, her
		// Boy3 picture, her last bug and the signed-in index all move to 1, and index 3's name key
		// is removed.
		Assert.Equal(new[] { "Guest", "Bob", "Cat" }, CardNames(profiles));
		Assert.Equal(3, ProfileManager.ProfileCount());
		Assert.Equal("Cat", ProfileManager.ProfileName(1));
		Assert.Equal(ProfileManager.PictureEnum.Boy3, ProfileManager.ProfilePicture(1));
		Assert.Equal("Ladybug", ProfileManagerExtensions.ProfileLastBugUsed(1));
		Assert.Equal(1, ProfileManager.SignedInIndex);
		Assert.False(PlayerPrefs.HasKey(string.Format(ProfileManager.kUserNameKey, 3)));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void WithoutAdminRightsTheScreenOnlySignsIn()
	{
		Host.Reset();
		Localization.LoadLanguage();
		ProfileManager.SignIn(ProfileManager.kGuestIndex);
		ProfileManager.ProfileNameSet(ProfileManager.New(), "Ann");
		// With admin rights off, NEW and EDIT are expected to do nothing: page 1 stays up and the
		// count stays at 2, while signing in still loads Main.
		SettingsManager.ProfilesAdmin = false;
		ProfilesController profiles = OpenProfiles();
		Host.Frame();

		Tap(profiles.Page1.NewButton);
		Tap(CardPart(profiles, 1, "EditButton"));
		Assert.True(profiles.Page1.gameObject.activeInHierarchy);
		Assert.Equal(2, ProfileManager.ProfileCount());
		Tap(CardPart(profiles, 1, "SignInButton"));
		Assert.Equal("Main", Application.loadedLevelName);
		Assert.Equal(1, ProfileManager.SignedInIndex);
	}

	[Fact]
	public void ABlankNameIsNoNameAndTheGuestKeepsItsNameAndPicture()
	{
		Host.Reset();
		Localization.LoadLanguage();
		ProfileManager.SignIn(ProfileManager.kGuestIndex);
		int ann = ProfileManager.New();
		ProfileManager.ProfileNameSet(ann, "Ann");
		// A name made only of spaces reads back as "No Name".
		ProfileManager.ProfileNameSet(ann, "   ");
		Assert.Equal("No Name", ProfileManager.ProfileName(ann));

		// Setting the guest's name or picture has no effect; it stays "Guest" with the default
		// picture.
		ProfileManager.ProfileNameSet(ProfileManager.kGuestIndex, "Zed");
		ProfileManager.ProfilePictureSet(ProfileManager.kGuestIndex, ProfileManager.PictureEnum.Bug5);
		Assert.Equal("Guest", ProfileManager.ProfileName(ProfileManager.kGuestIndex));
		Assert.Equal(ProfileManager.PictureEnum.Default, ProfileManager.ProfilePicture(ProfileManager.kGuestIndex));
	}

	[Fact]
	public void TheGuestCannotBeDeletedAndDeletingTheSignedInProfileSignsInTheGuest()
	{
		Host.Reset();
		Localization.LoadLanguage();
		ProfileManager.SignIn(ProfileManager.kGuestIndex);
		ProfileManager.ProfileNameSet(ProfileManager.New(), "Ann");
		ProfileManager.ProfileNameSet(ProfileManager.New(), "Bob");
		// Deleting the guest is ignored, so all three profiles remain.
		ProfileManager.Delete(ProfileManager.kGuestIndex);
		Assert.Equal(3, ProfileManager.ProfileCount());

		ProfileManager.SignIn(2);
		// Deleting the signed-in Bob at index 2 leaves Ann at 1 and signs the guest back in.
		ProfileManager.Delete(2);
		Assert.Equal(2, ProfileManager.ProfileCount());
		Assert.Equal("Ann", ProfileManager.ProfileName(1));
		Assert.Equal(ProfileManager.kGuestIndex, ProfileManager.SignedInIndex);

		// Index 2 no longer exists, so signing in to it leaves the guest signed in.
		ProfileManager.SignIn(2);
		Assert.Equal(ProfileManager.kGuestIndex, ProfileManager.SignedInIndex);
	}

	[Fact]
	public void ANewLaunchSignsInTheLastProfileOnlyWhenProfilesAreOnAndRemembered()
	{
		Host.Reset();
		Localization.LoadLanguage();
		ProfileManager.SignIn(ProfileManager.kGuestIndex);
		int ann = ProfileManager.New();
		ProfileManager.ProfileNameSet(ann, "Ann");
		// The private static isSignedIn flag is cleared after each restart, as a fresh launch
		// would find it, so SignedInIndex is then read as at launch.
		FieldInfo isSignedIn = typeof(ProfileManager).GetField("isSignedIn", BindingFlags.NonPublic | BindingFlags.Static);
		// Each pair sets ProfilesEnabled and then ProfilesRemember; only true with true should
		// bring Ann back, and the other two fall back to the guest.
		foreach (bool[] settings in new[] { new[] { true, true }, new[] { true, false }, new[] { false, true } })
		{
			ProfileManager.SignIn(ann);
			SettingsManager.ProfilesEnabled = settings[0];
			SettingsManager.ProfilesRemember = settings[1];
			// Saved before the restart so the settings are there to be read afterwards.
			PlayerPrefs.Save();
			Host.Restart();
			isSignedIn.SetValue(null, false);
			Assert.Equal(settings[0] && settings[1] ? ann : ProfileManager.kGuestIndex, ProfileManager.SignedInIndex);
		}
	}
}
