/*
 * Plays the castle cutscenes for this level: an introduction in which two guards and a bad guy
 * take the castle and throw the king out, and a finish that runs one of two variants chosen by
 * TileController.IsCoinAward. PrepareIntroduction and PrepareFinish choose which of the three
 * scene roots is shown, and the matching Play coroutine then animates actors inside that root.
 * Actors and paths are found by fixed child names, so the scene hierarchy must contain those
 * names. Most durations are a path's length divided by a fixed speed in units per second. During
 * each cutscene the game controller's input and tracking flags are switched off and the camera is
 * driven directly.
 */
using UnityEngine;
using System.Collections;

public class FinishCastle1Level1Controller : FinishCastleCastleController, AdventureCollissionListenerController {

	/// <summary>
	/// Scene roots for the three cutscenes; after either Prepare method runs, only one of them is
	/// active.
	/// </summary>
	public GameObject ComplexIntroduction;
	public GameObject ComplexFinish;
	public GameObject SimpleFinish;

	/// <summary>
	/// Sets up the first frame of the introduction and returns at once: the other roots are hidden,
	/// player input and tracking are turned off, the player's bug is hidden, and the camera is
	/// placed at the start of the entry path. The camera constraint and the five-unit music fade-in
	/// are started as separate coroutines that keep running after this method ends.
	/// </summary>
	public override IEnumerator PrepareIntroduction() {
		ComplexFinish.SetActive(false);
		ComplexIntroduction.SetActive(true);
		SimpleFinish.SetActive(false);

		// Built with the same arguments PlayIntroduction uses, so the camera is placed exactly
		// where its later move along this path begins.
		Vector3[] cameraEnterPath = ComplexIntroduction.transform.FindChild("CameraEnterPath").GetComponent<PathController>().EqualizedPath(0, 100);
		StartCoroutine(TileController.ConstrainCamera(true));
		StartCoroutine(TileController.AudioManager.FadeInLoop("IntroductionMusic", 5));

		gameController.IsEnabled = false;
		gameController.IsTracking = false;
		gameController.Bug.gameObject.SetActive(false);
		gameController.CameraController.SetPosition(Vector3Easing.InterpolatePath(cameraEnterPath, 0));

		yield break;
	}

	/// <summary>
	/// Runs the introduction as one timed sequence. Some moves are awaited and others run
	/// alongside, so the order of yields sets which actors overlap on screen.
	/// </summary>
	public override IEnumerator PlayIntroduction() {

		Vector3[] cameraEnterPath = ComplexIntroduction.transform.FindChild("CameraEnterPath").GetComponent<PathController>().EqualizedPath(0, 100);

		ActorController badGuard1Actor = ComplexIntroduction.transform.FindChild("BadGuard1/Bug").GetComponent<ActorController>();
		Vector3[] badGuard1EnterPath = ComplexIntroduction.transform.FindChild("BadGuard1/EnterPath").GetComponent<PathController>().EqualizedPath(-50, 100);

		ActorController badGuard2Actor = ComplexIntroduction.transform.FindChild("BadGuard2/Bug").GetComponent<ActorController>();
		Vector3[] badGuard2EnterPath = ComplexIntroduction.transform.FindChild("BadGuard2/EnterPath").GetComponent<PathController>().EqualizedPath(-50, 100);

		ActorController badGuyActor = ComplexIntroduction.transform.FindChild("BadGuy/Bug").GetComponent<ActorController>();
		Vector3[] badGuyEnterPath = ComplexIntroduction.transform.FindChild("BadGuy/EnterPath").GetComponent<PathController>().EqualizedPath(-50, 100);
		Vector3[] badGuyAttackPath = ComplexIntroduction.transform.FindChild("BadGuy/AttackPath").GetComponent<PathController>().EqualizedPath(-50, 100);
		Vector3[] badGuyEmergePath = ComplexIntroduction.transform.FindChild("BadGuy/EmergePath").GetComponent<PathController>().EqualizedPath(-50, 100);

		ActorController kingActor = ComplexIntroduction.transform.FindChild("King/Bug").GetComponent<ActorController>();
		Vector3[] kingEjectPath = ComplexIntroduction.transform.FindChild("King/EjectPath").GetComponent<PathController>().EqualizedPath(-50, 100);
		Vector3[] kingFleePath = ComplexIntroduction.transform.FindChild("King/FleePath").GetComponent<PathController>().EqualizedPath(-50, 100);

		FinishCastleFightEmissionController fightEmission = ComplexIntroduction.GetComponentInChildren<FinishCastleFightEmissionController>();

		// All three narration coroutines start now and run alongside the whole sequence; only the
		// first argument differs between them (4, 8, 17), along with the last (0, 1, 2).
		StartCoroutine(NarrationController.Manager.AdventureIntroduction(4, LevelEnum.WoodLevel, 0));
		StartCoroutine(NarrationController.Manager.AdventureIntroduction(8, LevelEnum.WoodLevel, 1));
		StartCoroutine(NarrationController.Manager.AdventureIntroduction(17, LevelEnum.WoodLevel, 2));

		// The speed is 512 units per second, so a path 1024 units long gives a 2 s move.
		float cameraEnterDuration = PathController.PathLength(cameraEnterPath) / 512f;
		StartCoroutine(gameController.CameraController.MovePath(cameraEnterPath, cameraEnterDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		// The camera move is not awaited. Waiting half its length and then zooming for the other
		// half makes the zoom end at about the same moment the camera reaches the end of its path.
		yield return new WaitForSeconds(cameraEnterDuration * 0.5f);
		yield return StartCoroutine(gameController.CameraController.ZoomTo(0.5f, cameraEnterDuration * 0.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad));

		// The guards' moves are not awaited. Only the bad guy's entrance holds up the sequence, so
		// a guard whose path takes longer at 768 units per second can still be walking when the
		// attack starts.
		badGuard1Actor.StartMoving();
		float badGuard1EnterDuration = PathController.PathLength(badGuard1EnterPath) / 768f;
		StartCoroutine(Vector3Easing.MovePath(badGuard1Actor.transform, badGuard1EnterPath, badGuard1EnterDuration));

		badGuard2Actor.StartMoving();
		float badGuard2EnterDuration = PathController.PathLength(badGuard2EnterPath) / 768f;
		StartCoroutine(Vector3Easing.MovePath(badGuard2Actor.transform, badGuard2EnterPath, badGuard2EnterDuration));

		badGuyActor.StartMoving();
		float badGuyEnterDuration = PathController.PathLength(badGuyEnterPath) / 700f;
		yield return StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyEnterPath, badGuyEnterDuration));

		yield return new WaitForSeconds(0.5f);

		float badGuyAttackDuration = PathController.PathLength(badGuyAttackPath) / 1024f;
		// EaseInQuad speeds the bad guy up toward the end of his path, into the fight.
		yield return StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyAttackPath, badGuyAttackDuration, FloatEasing.EaseTypeEnum.EaseInQuad));

		TileController.AudioManager.Play("Fighting");
		// The fight effect is awaited, so the king is ejected only after it finishes.
		yield return StartCoroutine(fightEmission.Play(3));
		TileController.AudioManager.Play("WhoaWhoaWhoa");

		kingActor.StartMoving();
		kingActor.HitController.ShowStars();
		float kingEjectDuration = PathController.PathLength(kingEjectPath) / 850f;
		// Three full turns (1080 degrees) run over the same duration as the eject move, so the
		// spin and the flight end together.
		StartCoroutine(Vector3Easing.RotateBy(kingActor.transform, new Vector3(0f, 0f, 360f * 3), kingEjectDuration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingEjectPath, kingEjectDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

		yield return new WaitForSeconds(0.25f);
		TileController.AudioManager.Play("KingOhNo");

		float kingFleeDuration = PathController.PathLength(kingFleePath) / 512f;
		// The king's flight is not awaited; 0.25 s later the bad guy starts emerging while the
		// king is still running.
		StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingFleePath, kingFleeDuration, FloatEasing.EaseTypeEnum.EaseInQuad));

		yield return new WaitForSeconds(0.25f);

		float badGuyEmergeDuration = PathController.PathLength(badGuyEmergePath) / 300f;
		yield return StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyEmergePath, badGuyEmergeDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));

		// Zooms back out to 1 after the earlier zoom in to 0.5.
		yield return StartCoroutine(gameController.CameraController.ZoomTo(1f, 2.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		yield return new WaitForSeconds(0.5f);

		StartCoroutine(TileController.AudioManager.FadeOutLoop("IntroductionMusic", 1));
		TileController.AudioManager.Play("IntroductionClosing");

		yield return new WaitForSeconds(1);
		// The event is checked for null so that the call is skipped when nothing has subscribed.
		if (OnIntroductionApexMoment != null) {
			OnIntroductionApexMoment();
		}

		TileController.AudioManager.Play("LaughEvil");
		// The wobble rotates +3, then eight pairs of -6 and +6, then -3 degrees. The net rotation
		// is zero, so the bad guy ends at his starting angle, and the whole shake takes 0.05 + 8 ×
		// 0.2 + 0.05 = 1.7 s.
		yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0f, 0f, 3f), 0.05f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		for (int i = 0; i < 8; i++) {
			yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0f, 0f, -6f), 0.1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0f, 0f, 6f), 0.1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		}
		yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0f, 0f, -3f), 0.05f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
	}

	/// <summary>
	/// Shows the coin finish when a coin is awarded and the simple finish otherwise, then hides the
	/// simple finish's jewel by scaling it to zero. The lookup is checked because it may return
	/// null.
	/// </summary>
	public override void PrepareFinish() {
		ComplexFinish.SetActive(TileController.IsCoinAward);
		ComplexIntroduction.SetActive(false);
		SimpleFinish.SetActive(!TileController.IsCoinAward);

		Transform kingJewel = SimpleFinish.transform.FindChild("King/Bug/Jewel");
		if (kingJewel != null) {
			kingJewel.localScale = Vector3.zero;
		}
	}

	public override IEnumerator PlayFinish() {

		// Stops every environmental sound under the tile before the finish plays.
		EnvironmentalSoundController[] environmentalSounds = TileController.GetComponentsInChildren<EnvironmentalSoundController>();
		foreach (EnvironmentalSoundController sound in environmentalSounds) {
			sound.Stop();
		}

		// Uses the same flag PrepareFinish used. PlayFinishComplex sets its own active roots
		// again, but PlayFinishSimple relies on the roots PrepareFinish chose.
		if (TileController.IsCoinAward) {
			yield return StartCoroutine(PlayFinishComplex());
		} else {
			yield return StartCoroutine(PlayFinishSimple());
		}
	}

	/// <summary>
	/// Simple finish: the player walks to the castle, the king walks up and presents the jewel, the
	/// camera pulls back to this tile, and the award screen is awaited.
	/// </summary>
	private IEnumerator PlayFinishSimple() {

		// Calculate the user's path into the castle.
		Vector3[] userEnterPath = SimpleFinish.transform.FindChild("User/ApproachPath").GetComponent<PathController>().Path(gameController.Bug.transform.position, -50);
		userEnterPath = PathController.EqualizeBezierPath(userEnterPath, 100);

		// Collect data for the king's entrance.
		ActorController kingActor = SimpleFinish.transform.FindChild("King/Bug").GetComponent<ActorController>();
		GameObject kingJewel = SimpleFinish.transform.FindChild("King/Bug/Jewel").gameObject;
		Vector3[] kingEnterPath = SimpleFinish.transform.FindChild("King/EnterPath").GetComponent<PathController>().EqualizedPath(-50, 20);
		Vector3[] kingPresentPath = SimpleFinish.transform.FindChild("King/PresentPath").GetComponent<PathController>().EqualizedPath(-50, 100);

		// Prepare the jewel.
		JewelController jewelController = kingJewel.GetComponent<JewelController>();
		// The jewel is given the current adventure level before it is shown.
		jewelController.Level = TileController.GameController.Adventure.Level;

		// Hide the jewel until it's presented.
		kingJewel.transform.localScale = new Vector3(1, 1, 1);
		kingJewel.SetActive(false);

		// Soft track the user.
		gameController.IsEnabled = false;
		gameController.IsTrackingSoft = true;
		// Two frames pass after soft tracking is switched on and before anything starts to move.
		yield return null;
		yield return null;
		gameController.Bug.Actor.StartMoving();
		kingActor.StartMoving();
		float userEnterDuration = PathController.PathLength(userEnterPath) / 512f;

		// Move the player toward the castle.
		yield return StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userEnterPath, userEnterDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

		// Walk the king up to the user.
		float kingEnterDuration = PathController.PathLength(kingEnterPath) / 350f;
		// The king walks at 350 units per second, slower than the player's 512.
		yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingEnterPath, kingEnterDuration, FloatEasing.EaseTypeEnum.EaseInQuad));

		// Present the jewel.
		kingJewel.SetActive(true);
		// Narration is started and not awaited, so the king's presentation plays while it runs.
		StartCoroutine(NarrationController.Manager.AdventureComplete(0.5f, false));
		yield return new WaitForSeconds(1f);
		float kingPresentDuration = PathController.PathLength(kingPresentPath) / 350f;
		yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingPresentPath, kingPresentDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));
		yield return new WaitForSeconds(0.5f);

		// Tracking is turned off before the camera is moved by hand to this tile's position.
		gameController.IsTracking = false;

		float cameraDuration = 2f;
		// The move and the zoom share the 2 s duration. Only the zoom is awaited, and both finish
		// together.
		StartCoroutine(gameController.CameraController.MoveTo(transform.position, cameraDuration));
		yield return StartCoroutine(gameController.CameraController.ZoomTo(gameController.CameraController.ZoomMin, cameraDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));

		MusicManager.Manager.FadeOutAndPause();
		StartCoroutine(fireworks(5));
		// The award sequence is handed the jewel's transform and is awaited, so PlayFinish ends
		// only when the award has finished.
		yield return StartCoroutine(LoaderController.Loader.Award(ActivityEnum.Adventure, gameController.CameraController, gameController.UICameraController, jewelController.transform));
	}

	/// <summary>
	/// Coin finish: the player approaches, the bad guy notices and runs in, the two fight, the bad
	/// guy is thrown out and flees, and the king presents the coin before the same camera pull-back
	/// and award as the simple finish.
	/// </summary>
	private IEnumerator PlayFinishComplex() {

		// Sets the active roots again here instead of relying on PrepareFinish.
		ComplexFinish.SetActive(true);
		ComplexIntroduction.SetActive(false);
		SimpleFinish.SetActive(false);

		// Calculate the user's path into the castle.
		Vector3[] userApproachPath = ComplexFinish.transform.FindChild("User/ApproachPath").GetComponent<PathController>().Path(gameController.Bug.transform.position, -50);
		// Resampled with 20, where the simple finish uses 100.
		userApproachPath = PathController.EqualizeBezierPath(userApproachPath, 20);
		Vector3[] userEnterPath = ComplexFinish.transform.FindChild("User/EnterPath").GetComponent<PathController>().EqualizedPath(-50, 20);
		Vector3[] userEmergePath = ComplexFinish.transform.FindChild("User/EmergePath").GetComponent<PathController>().EqualizedPath(-50, 20);

		// Collect data for the king's entrance.
		ActorController kingActor = ComplexFinish.transform.FindChild("King/Bug").GetComponent<ActorController>();
		Vector3[] kingEnterPath = ComplexFinish.transform.FindChild("King/EnterPath").GetComponent<PathController>().EqualizedPath(-50, 20);
		Vector3[] kingPresentPath = ComplexFinish.transform.FindChild("King/PresentPath").GetComponent<PathController>().EqualizedPath(-50, 20);
		GameObject kingCoinObject = ComplexFinish.transform.FindChild("King/Bug/Coin").gameObject;
		CoinController kingCoin = kingCoinObject.GetComponent<CoinController>();
		// The coin takes the adventure level from gameController.Adventure, while the jewel in the
		// simple finish is reached through TileController.GameController.
		kingCoin.Level = gameController.Adventure.Level;

		// Hide the coin until it's presented.
		kingCoinObject.SetActive(false);

		// Collect data for the bad guy's entrance.
		ActorController badGuyActor = ComplexFinish.transform.FindChild("BadGuy/Bug").GetComponent<ActorController>();
		Vector3[] badGuyEnterPath = ComplexFinish.transform.FindChild("BadGuy/EnterPath").GetComponent<PathController>().EqualizedPath(-50, 100);
		Vector3[] badGuyFleePath = ComplexFinish.transform.FindChild("BadGuy/FleePath").GetComponent<PathController>().EqualizedPath(-50, 100);
		Vector3[] badGuyEjectPath = ComplexFinish.transform.FindChild("BadGuy/EjectPath").GetComponent<PathController>().EqualizedPath(-50, 100);

		// Get the fight.
		FinishCastleFightEmissionController fightEmission = ComplexFinish.GetComponentInChildren<FinishCastleFightEmissionController>();

		// Track the user as it decelerates.
		gameController.IsEnabled = false;
		gameController.IsTrackingSoft = true;
		yield return null;
		yield return null;
		gameController.Bug.Actor.StartMoving();
		badGuyActor.StartMoving();
		kingActor.StartMoving();

		// Let the tracking settle a bit before closing.
		yield return null;
		yield return null;

		// Move the player toward the castle.
		float userApproachDuration = PathController.PathLength(userApproachPath) / 512f;
		yield return StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userApproachPath, userApproachDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

		// The exclamation is aimed at the player's position just after the approach ends.
		badGuyActor.EmitExclamation(0.35f, gameController.Bug.transform.position, 140);
		yield return new WaitForSeconds(0.5f);

		// Walk the bad guy into the castle.
		float badGuyEnterDuration = PathController.PathLength(badGuyEnterPath) / 512f;
		// The bad guy's entrance is not awaited. The player starts in 0.25 s later, and the wait
		// for the player's entry time makes the fight start when the player arrives.
		StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyEnterPath, badGuyEnterDuration, FloatEasing.EaseTypeEnum.EaseInQuad));

		yield return new WaitForSeconds(0.25f);

		// Attack!
		float userEnterDuration = PathController.PathLength(userEnterPath) / 512f;
		StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userEnterPath, userEnterDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

		yield return new WaitForSeconds(userEnterDuration);

		TileController.AudioManager.Play("Fighting");
		yield return StartCoroutine(fightEmission.Play(3));
		badGuyActor.HitController.ShowStars();

		// Eject the villain.
		float badGuyEjectDuration = PathController.PathLength(badGuyEjectPath) / 850f;
		// The rotation is reset to -90 degrees before the three full turns, so the bad guy ends at
		// -90 whatever angle he had before.
		badGuyActor.transform.localEulerAngles = new Vector3(0, 0, -90);	// Correction for an inportant spinning issue.
		StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0f, 0f, 360f * 3), badGuyEjectDuration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyEjectPath, badGuyEjectDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

		yield return new WaitForSeconds(0.5f);

		// Send the villan off.
		float badGuyFleeDuration = PathController.PathLength(badGuyFleePath) / 512f;
		// The flee and the player's emergence are started 0.5 s apart and are not awaited, so they
		// overlap with the king's entrance.
		StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyFleePath, badGuyFleeDuration, FloatEasing.EaseTypeEnum.EaseInQuad));

		yield return new WaitForSeconds(0.5f);

		// Send the user off.
		float userEmergeDuration = PathController.PathLength(userEmergePath) / 350f;
		StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userEmergePath, userEmergeDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

		yield return new WaitForSeconds(1f);
		// Narration here is called with 2.5 and true, against 0.5 and false in the simple finish.
		StartCoroutine(NarrationController.Manager.AdventureComplete(2.5f, true));

		// Walk the king up to the user.	
		float kingEnterDuration = PathController.PathLength(kingEnterPath) / 512f;
		yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingEnterPath, kingEnterDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

		yield return new WaitForSeconds(0.5f);

		// Present the coin.
		kingCoinObject.SetActive(true);
		float kingPresentDuration = PathController.PathLength(kingPresentPath) / 512f;
		yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingPresentPath, kingPresentDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));
		yield return new WaitForSeconds(0.25f);
		// After the king's presentation move, the coin is rotated back to 0 over 0.25 s before the
		// camera pull-back.
		yield return StartCoroutine(FloatEasing.RotateTo(kingCoinObject.transform, 0, 0.25f));

		gameController.IsTracking = false;

		float cameraDuration = 2f;
		StartCoroutine(gameController.CameraController.MoveTo(transform.position, cameraDuration));
		yield return StartCoroutine(gameController.CameraController.ZoomTo(gameController.CameraController.ZoomMin, cameraDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));

		MusicManager.Manager.FadeOutAndPause();
		StartCoroutine(fireworks(5));
		// Same ending as the simple finish, except the award is handed the coin's transform.
		yield return StartCoroutine(LoaderController.Loader.Award(ActivityEnum.Adventure, gameController.CameraController, gameController.UICameraController, kingCoin.transform));
	}

}
