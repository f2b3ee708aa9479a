/*
 * Each test resets the host and builds a fresh MainScene. It then drives the menu by tapping its
 * colliders and advancing simulated time, and checks where the camera, the bugs and the dialog end
 * up and what is written to the profile, PlayerPrefs or the loaded level name. A tap on a hidden
 * or blocked button leaves the level name empty, which is how the tests tell that the tap was
 * ignored. The catalog tests depend on the impression's last-shown date in PlayerPrefs, which
 * decides whether the tab appears.
 */
using System;
using com.galbevex.toolkit.catalog;
using com.galbevex.toolkit.profiles;

// MainGameController starts an activity, changes the hero bug, opens Settings and Profiles, shows the catalog tab.
public class MainMenuTests
{
	[Fact]
	public void TouchingAnActivityOpensItsSetupDialog()
	{
		Host.Reset();
		var main = new MainScene();

		UiScene.Tap(main.Menu("ColorMaze"));
		Host.RunFor(0.5f);

		// The menu controller switches itself off while the dialog is up.
		Assert.False(main.Game.IsEnabled);
		Assert.True(main.Dialog.gameObject.activeInHierarchy);
		UiScene.Near(new Vector3(1024f, 768f, -2350f), main.Dialog.transform.position);
		Assert.Equal(ActivityEnum.ColorMaze, main.Dialog.Adventure.Activity);
		// A player with no progress starts on WoodLevel, the left-most plate of the slider.
		Assert.Equal(LevelEnum.WoodLevel, main.Dialog.Adventure.Level);
		// The ColorMaze dialog shows its Colors tag and hides the Adventure one.
		Assert.True(main.Dialog.transform.FindChild("Tag/Colors").gameObject.activeInHierarchy);
		Assert.False(main.Dialog.transform.FindChild("Tag/Adventure").gameObject.activeInHierarchy);

		// the menu stays deaf while the dialog is up
		UiScene.Tap(main.Game.SettingsButton);
		Assert.Equal("", Application.loadedLevelName);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TouchingAnUnlockedBugBelowMakesItTheHeroForThisAndLaterVisits()
	{
		Host.Reset();
		var main = new MainScene();
		var bee = main.Bugs[0];
		var dragon = main.Bugs[1];
		// With no last bug recorded, the bee is the hero and waits in the park.
		UiScene.Near(main.BugPark.position, bee.transform.position);
		// IndyBug starts inactive.
		Assert.False(main.Bugs[2].gameObject.activeInHierarchy);

		UiScene.Tap(main.Game.ChangeButton);
		Host.RunFor(1.2f);
		// The Change button moves the camera one screen height, 1536 units, down to the loot area,
		// from y 768 to y -768.
		UiScene.Near(new Vector3(1024f, -768f, -2800f), main.Camera.transform.position);

		// a hero not yet won stays put
		UiScene.Tap(main.Menu("IndyBugPark"));
		Host.RunFor(0.5f);
		// Tapping a locked bug records nothing in the profile.
		Assert.Null(ProfileManagerExtensions.ProfileLastBugUsed());

		UiScene.Tap(main.Menu("DragonBugPark"));
		Host.RunFor(6f);
		Assert.Equal("DragonBug", ProfileManagerExtensions.ProfileLastBugUsed());
		// the swap path is laid with nodes 25 apart, and the travel ends on its last inner node
		Assert.InRange((main.BugPark.position - dragon.transform.position).magnitude, 0f, 25.5f);
		// The bee that was swapped out goes back to its own park box.
		UiScene.Near(main.Menu("BeeBugPark").transform.position, bee.transform.position);
		// After the swap the camera returns to the menu and the menu takes taps again.
		UiScene.Near(new Vector3(1024f, 768f, -2800f), main.Camera.transform.position);
		Assert.True(main.Game.IsEnabled);
		Assert.Empty(Host.Errors);

		// Restart keeps the saved profile, unlike Reset, so the new scene starts with DragonBug
		// already in the park.
		Host.Restart();
		main = new MainScene();
		UiScene.Near(main.BugPark.position, main.Bugs[1].transform.position);
	}

	[Fact]
	public void SettingsAndProfilesButtonsLoadTheirLevelsAndProfilesShowOnlyWhenTurnedOn()
	{
		Host.Reset();
		var main = new MainScene();
		// Profiles are off by default, so the button is inactive and a tap on it is ignored.
		Assert.False(main.Game.ProfilesButton.gameObject.activeInHierarchy);
		UiScene.Tap(main.Game.ProfilesButton);
		Assert.Equal("", Application.loadedLevelName);
		UiScene.Tap(main.Game.SettingsButton);
		// Settings loads straight away, with no frame stepped.
		Assert.Equal("Settings", Application.loadedLevelName);

		Host.Reset();
		SettingsManager.ProfilesEnabled = true;
		main = new MainScene();
		// When profiles are on, the button's label shows the signed-in profile's name.
		Assert.Equal(ProfileManager.ProfileName(), main.Game.ProfilesButton.GetComponentInChildren<TextMesh>().text);
		UiScene.Tap(main.Game.ProfilesButton);
		Assert.Equal("Profiles", Application.loadedLevelName);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheCatalogTabWaitsOnTheFirstVisitThenShowsAndOpensTheCatalog()
	{
		Host.Reset();
		var main = new MainScene();
		Host.RunFor(1f);
		Assert.False(main.Catalog.TabSprite.gameObject.activeInHierarchy);
		// On the first visit the tab stays hidden, and the last-shown key is set to a time later
		// than now.
		Assert.True(CatalogManager.DecodeDateTime(PlayerPrefs.GetString(CatalogImpressionController.kCatalogImpressionLastShownKey)) > DateTime.Now);

		Host.Reset();
		CatalogManager.ImpressionProductId = null;
		// A last-shown date 30 days back, with no product chosen, lets the tab show and pick a
		// product with a non-empty label.
		PlayerPrefs.SetString(CatalogImpressionController.kCatalogImpressionLastShownKey, CatalogManager.EncodeDateTime(DateTime.Now.AddDays(-30)));
		main = new MainScene();
		Host.RunFor(1f);
		var tab = main.Catalog.TabSprite.transform;
		Assert.True(tab.gameObject.activeInHierarchy);
		UiScene.Near(new Vector3(2049f, 1536f, 0f), tab.position);
		Assert.NotNull(CatalogManager.ImpressionProductId);
		Assert.NotEqual("", main.Catalog.Text.text);

		// The tap is 100 by 50 off the tab's centre, which is still inside its 300 by 150
		// collider, whose half sizes are 150 and 75.
		UiScene.Tap(tab.position - new Vector3(100f, 50f, 0f));
		Host.Frame();
		Assert.Equal("Catalog", Application.loadedLevelName);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void WithTheCatalogTurnedOffThereIsNoTabAndTheMenuStillWorks()
	{
		Host.Reset();
		CatalogManager.IsCatalogEnabled = false;
		var main = new MainScene();
		Host.RunFor(1f);
		// When the catalog is off, the impression object is destroyed, so it compares equal to
		// null.
		Assert.True(main.Catalog == null);

		UiScene.Tap(main.Menu("LetterMaze"));
		Host.RunFor(0.5f);
		Assert.Equal(ActivityEnum.LetterMaze, main.Dialog.Adventure.Activity);
		Assert.Empty(Host.Errors);
	}
}
