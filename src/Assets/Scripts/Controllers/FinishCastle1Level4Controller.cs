/*
 * Scripts the introduction and finish cutscenes of a castle level by switching between three
 * alternate scene roots and moving actors, the player's bug and the camera along paths read from
 * named child objects. The Prepare methods choose which root is active and set the start state,
 * and the Play coroutines then look up actors and PathControllers by hierarchy name under that
 * root. A step that is awaited with yield return blocks the sequence, while a bare StartCoroutine
 * overlaps it with the next steps. Most durations are path length divided by a fixed speed, so a
 * longer path takes proportionally longer. PlayFinish picks the coin or jewel branch from
 * TileController.IsCoinAward, the same flag PrepareFinish uses, and both branches end with a
 * camera pull-back, fireworks and an awarded item.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Also implements AdventureCollissionListenerController so trigger events reaching it through that
/// interface are forwarded to the inherited handler.
/// </summary>
public class FinishCastle1Level4Controller : FinishCastleCastleController, AdventureCollissionListenerController {
	
	/// <summary>
	/// Root holding the introduction actors and paths; only PrepareIntroduction turns it on.
	/// </summary>
	public GameObject ComplexIntroduction;
	/// <summary>
	/// Finish variant used when a coin is awarded; exactly one of ComplexFinish and SimpleFinish is
	/// active after PrepareFinish.
	/// </summary>
	public GameObject ComplexFinish;
	public GameObject SimpleFinish;
	
	public override IEnumerator PrepareIntroduction() {
		
		ComplexFinish.SetActive(false);
		ComplexIntroduction.SetActive(true);

		SimpleFinish.SetActive(false);

		// PlayIntroduction rebuilds this path with the same arguments, so the camera start set
		// below matches the path its MovePath follows.
		Vector3[] cameraEnterPath = ComplexIntroduction.transform.FindChild("CameraEnterPath").GetComponent<PathController>().EqualizedPath(0f, 100f);
		StartCoroutine(TileController.ConstrainCamera(true));
		StartCoroutine(TileController.AudioManager.FadeInLoop("IntroductionMusic", 5f));

		// Input and tracking are off and the player's bug is hidden, so nothing but the scripted
		// path drives the camera during the introduction.
		gameController.IsEnabled = false;
		gameController.IsTracking = false;
		gameController.Bug.gameObject.SetActive(false);
		gameController.CameraController.SetPosition(Vector3Easing.InterpolatePath(cameraEnterPath, 0f));
		
		// Finishes at once; the method only sets state and is a coroutine to fit the overridden
		// signature.
		yield break;
	}
	
	public override IEnumerator PlayIntroduction() {
		
		Vector3[] cameraEnterPath = ComplexIntroduction.transform.FindChild("CameraEnterPath").GetComponent<PathController>().EqualizedPath(0f, 100f);
		
		ActorController badGuard1Actor = ComplexIntroduction.transform.FindChild("BadGuard1/Bug").GetComponent<ActorController>();
		Vector3[] badGuard1EnterPath = ComplexIntroduction.transform.FindChild("BadGuard1/EnterPath").GetComponent<PathController>().EqualizedPath(-50f, 100f);

		ActorController badGuard2Actor = ComplexIntroduction.transform.FindChild("BadGuard2/Bug").GetComponent<ActorController>();
		Vector3[] badGuard2EnterPath = ComplexIntroduction.transform.FindChild("BadGuard2/EnterPath").GetComponent<PathController>().EqualizedPath(-50f, 100f);

		ActorController badGuyActor = ComplexIntroduction.transform.FindChild("BadGuy/Bug").GetComponent<ActorController>();
		Vector3[] badGuyEnterPath = ComplexIntroduction.transform.FindChild("BadGuy/EnterPath").GetComponent<PathController>().EqualizedPath(-50f, 100f);
		Vector3[] badGuyAttackPath = ComplexIntroduction.transform.FindChild("BadGuy/AttackPath").GetComponent<PathController>().EqualizedPath(-50f, 100f);
		Vector3[] badGuyEmergePath = ComplexIntroduction.transform.FindChild("BadGuy/EmergePath").GetComponent<PathController>().EqualizedPath(-50f, 100f);
		
		ActorController kingActor = ComplexIntroduction.transform.FindChild("King/Bug").GetComponent<ActorController>();
		Vector3[] kingEjectPath = ComplexIntroduction.transform.FindChild("King/EjectPath").GetComponent<PathController>().EqualizedPath(-50f, 100f);
		Vector3[] kingFleePath = ComplexIntroduction.transform.FindChild("King/FleePath").GetComponent<PathController>().EqualizedPath(-50f, 100f);

		// GetComponentInChildren skips inactive objects, so this finds the emitter only while
		// ComplexIntroduction is active as PrepareIntroduction leaves it; otherwise it is null and
		// fightEmission.Play below throws.
		FinishCastleFightEmissionController fightEmission = ComplexIntroduction.GetComponentInChildren<FinishCastleFightEmissionController>();
		
		// narrate the introduction
		StartCoroutine(NarrationController.Manager.AdventureIntroduction(4.0f, LevelEnum.PlatinumLevel, 0));
		// None of the narration coroutines is awaited, so they run alongside the camera and actor
		// moves below.
		StartCoroutine(NarrationController.Manager.AdventureIntroduction(8.0f, LevelEnum.PlatinumLevel, 1));
		StartCoroutine(NarrationController.Manager.AdventureIntroduction(18.0f, LevelEnum.PlatinumLevel, 2));
		
		// enter camera
		float cameraEnterDuration = PathController.PathLength(cameraEnterPath) / 512f;
		// Camera speed is 512 units per second, so a 1024-unit path takes 2 s.
		StartCoroutine(gameController.CameraController.MovePath(cameraEnterPath, cameraEnterDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		// Waiting half the move and then zooming over the other half makes the zoom end with the
		// move: for a 2 s path the zoom runs from 1 s to 2 s.
		yield return new WaitForSeconds(cameraEnterDuration * 0.5f);
		yield return StartCoroutine(gameController.CameraController.ZoomTo(0.5f, cameraEnterDuration * 0.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		
		// Both guards start at 768 units per second without being awaited; the sequence waits only
		// on the bad guy's entry, so a guard on a longer path can still be moving when the attack
		// begins.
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

		// EaseInQuad makes the bad guy accelerate into the fight at a base speed of 1024 units per
		// second.
		float badGuyAttackDuration = PathController.PathLength(badGuyAttackPath) / 1024f;
		yield return StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyAttackPath, badGuyAttackDuration, FloatEasing.EaseTypeEnum.EaseInQuad));

		TileController.AudioManager.Play("Fighting");
		// The fight effect is awaited, so the king is ejected only after it ends.
		yield return StartCoroutine(fightEmission.Play(3f));

		TileController.AudioManager.Play("WhoaWhoaWhoa");
		kingActor.StartMoving();
		kingActor.HitController.ShowStars();
		float kingEjectDuration = PathController.PathLength(kingEjectPath) / 1024f;
		// 1080 degrees is three full turns over the same duration and easing as the eject move;
		// only the move is awaited, and the spin ends with it.
		StartCoroutine(Vector3Easing.RotateBy(kingActor.transform, new Vector3(0f, 0f, 1080f), kingEjectDuration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingEjectPath, kingEjectDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

		yield return new WaitForSeconds(0.25f);
		TileController.AudioManager.Play("KingOhNo");

		float kingFleeDuration = PathController.PathLength(kingFleePath) / 512f;
		// The flee is not awaited, so 0.25 s later the bad guy emerges while the king is still
		// running.
		StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingFleePath, kingFleeDuration, FloatEasing.EaseTypeEnum.EaseInQuad));

		yield return new WaitForSeconds(0.25f);
		float badGuyEmergeDuration = PathController.PathLength(badGuyEmergePath) / 300f;
		yield return StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyEmergePath, badGuyEmergeDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));

		// Zooms back out to 1.0 after the half zoom used on entry.
		yield return StartCoroutine(gameController.CameraController.ZoomTo(1.0f, 2f, FloatEasing.EaseTypeEnum.EaseInOutQuad));

		StartCoroutine(TileController.AudioManager.FadeOutLoop("IntroductionMusic", 1f));
		
		TileController.AudioManager.Play("IntroductionClosing");

		yield return new WaitForSeconds(1f);
		
		// The null check keeps the invocation from throwing when nothing is subscribed.
		if(OnIntroductionApexMoment != null) OnIntroductionApexMoment();

		TileController.AudioManager.Play("LaughEvil");
		// The laugh wobble is +3, then eight pairs of -6 and +6, then -3 degrees, a net turn of
		// zero, lasting 0.05 + 8 × 0.2 + 0.05 = 1.7 s.
		yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0f, 0f, 3f), 0.05f));
		for(int i=0; i<8; i++) {
			yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0f, 0f, -6f), 0.1f));
			yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0f, 0f, 6f), 0.1f));
		}
		yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0f, 0f, -3f), 0.05f));
	}
	
	public override void PrepareFinish() {
		
		// The intro root is turned off, and IsCoinAward shows exactly one of the two finish roots.
		ComplexFinish.SetActive(TileController.IsCoinAward);
		ComplexIntroduction.SetActive(false);
		SimpleFinish.SetActive(!TileController.IsCoinAward);

		Transform kingJewel = SimpleFinish.transform.FindChild("King/Bug/Jewel");
		// A zero scale hides the jewel until PlayFinishSimple sets its scale back to 1; the null
		// check allows a SimpleFinish without this child.
		if(kingJewel != null) kingJewel.localScale = Vector3.zero;
	}
	
	public override IEnumerator PlayFinish() {

		EnvironmentalSoundController[] environmentalSounds = TileController.GetComponentsInChildren<EnvironmentalSoundController>();
		// Stops the tile's ambient sounds before either finish sequence.
		foreach(EnvironmentalSoundController sound in environmentalSounds) sound.Stop();

		if(TileController.IsCoinAward) {
			yield return StartCoroutine(PlayFinishComplex());	
		} else {
			yield return StartCoroutine(PlayFinishSimple());
		}
	}
	
	private IEnumerator PlayFinishSimple() {
		
		// The approach path is built from the bug's current position, so the walk starts wherever
		// the player finished.
		Vector3[] userEnterPath = SimpleFinish.transform.FindChild("User/ApproachPath").GetComponent<PathController>().Path(gameController.Bug.transform.position, -50f);
		userEnterPath = PathController.EqualizeBezierPath(userEnterPath, 100f);
		
		ActorController kingActor = SimpleFinish.transform.FindChild("King/Bug").GetComponent<ActorController>();
		GameObject kingJewel = SimpleFinish.transform.FindChild("King/Bug/Jewel").gameObject;
		Vector3[] kingEnterPath = SimpleFinish.transform.FindChild("King/EnterPath").GetComponent<PathController>().EqualizedPath(-50f, 20f);
		Vector3[] kingPresentPath = SimpleFinish.transform.FindChild("King/PresentPath").GetComponent<PathController>().EqualizedPath(-50f, 100f);
		
		JewelController jewelController = kingJewel.GetComponent<JewelController>();
		// Gives the jewel the current adventure level before it is shown.
		jewelController.Level = TileController.GameController.Adventure.Level;
		kingJewel.transform.localScale = new Vector3(1f, 1f, 1f);
		// The jewel stays inactive until the king finishes his entry path.
		kingJewel.SetActive(false);
		
		gameController.IsEnabled = false;
		// Input is off but soft tracking stays on, so the camera follows the bug while the script
		// moves it.
		gameController.IsTrackingSoft = true;

		yield return null;
		yield return null;
	
		gameController.Bug.Actor.StartMoving();
		kingActor.StartMoving();
		
		// The player walks in first at 512 units per second, and the king enters only after that
		// move completes.
		float userEnterDuration = PathController.PathLength(userEnterPath) / 512f;
		yield return StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userEnterPath, userEnterDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

		float kingEnterDuration = PathController.PathLength(kingEnterPath) / 350f;
		yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingEnterPath, kingEnterDuration, FloatEasing.EaseTypeEnum.EaseInQuad));
		
		kingJewel.SetActive(true);
		
		// Not awaited, so the narration overlaps the king's presentation; the complex finish
		// passes true instead of false.
		StartCoroutine(NarrationController.Manager.AdventureComplete(0.5f, false));

		yield return new WaitForSeconds(1f);
		
		float kingPresentDuration = PathController.PathLength(kingPresentPath) / 350f;
		yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingPresentPath, kingPresentDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));
		yield return new WaitForSeconds(0.5f);
		
		// Tracking is stopped so following the bug does not fight the MoveTo; the move and the
		// zoom both last 2 s and only the zoom is awaited.
		gameController.IsTracking = false;
		float cameraDuration = 2f;
		StartCoroutine(gameController.CameraController.MoveTo(transform.position, cameraDuration, Vector3Easing.EaseTypeEnum.Linear));
		yield return StartCoroutine(gameController.CameraController.ZoomTo(gameController.CameraController.ZoomMin, cameraDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		
		MusicManager.Manager.FadeOutAndPause();
		// Fireworks run for 5 s unawaited while the award sequence, targeted at the jewel, is
		// awaited.
		StartCoroutine(this.fireworks(5f));
		yield return StartCoroutine(LoaderController.Loader.Award(ActivityEnum.Adventure, gameController.CameraController, gameController.UICameraController, jewelController.transform));
	}
	
	private IEnumerator PlayFinishComplex() {
		
		// Setting the roots again here means the GetComponentInChildren call below, which skips
		// inactive objects, finds the fight emitter under ComplexFinish.
		ComplexFinish.SetActive(true);
		ComplexIntroduction.SetActive(false);
		SimpleFinish.SetActive(false);
		
		Vector3[] userApproachPath = ComplexFinish.transform.FindChild("User/ApproachPath").GetComponent<PathController>().Path(gameController.Bug.transform.position, -50f);
		// This branch equalizes the approach with 20f, where the simple finish uses 100f.
		userApproachPath = PathController.EqualizeBezierPath(userApproachPath, 20f);
		Vector3[] userEnterPath = ComplexFinish.transform.FindChild("User/EnterPath").GetComponent<PathController>().EqualizedPath(-50f, 20f);
		Vector3[] userEmergePath = ComplexFinish.transform.FindChild("User/EmergePath").GetComponent<PathController>().EqualizedPath(-50f, 20f);
		
		ActorController kingActor = ComplexFinish.transform.FindChild("King/Bug").GetComponent<ActorController>();
		Vector3[] kingEnterPath = ComplexFinish.transform.FindChild("King/EnterPath").GetComponent<PathController>().EqualizedPath(-50f, 20f);
		Vector3[] kingPresentPath = ComplexFinish.transform.FindChild("King/PresentPath").GetComponent<PathController>().EqualizedPath(-50f, 20f);
		GameObject kingCoinObject = ComplexFinish.transform.FindChild("King/Bug/Coin").gameObject;
		CoinController kingCoin = kingCoinObject.GetComponent<CoinController>();
		// The coin takes the adventure's level and stays hidden until the king finishes entering.
		kingCoin.Level = gameController.Adventure.Level;
		kingCoinObject.SetActive(false);
		
		ActorController badGuyActor = ComplexFinish.transform.FindChild("BadGuy/Bug").GetComponent<ActorController>();
		Vector3[] badGuyEnterPath = ComplexFinish.transform.FindChild("BadGuy/EnterPath").GetComponent<PathController>().EqualizedPath(-50f, 100f);
		Vector3[] badGuyFleePath = ComplexFinish.transform.FindChild("BadGuy/FleePath").GetComponent<PathController>().EqualizedPath(-50f, 100f);
		Vector3[] badGuyEjectPath = ComplexFinish.transform.FindChild("BadGuy/EjectPath").GetComponent<PathController>().EqualizedPath(-50f, 100f);

		FinishCastleFightEmissionController fightEmission = ComplexFinish.GetComponentInChildren<FinishCastleFightEmissionController>();
		
		gameController.IsEnabled = false;
		gameController.IsTrackingSoft = true;

		yield return null;
		yield return null;
	
		gameController.Bug.Actor.StartMoving();
		badGuyActor.StartMoving();
		kingActor.StartMoving();
		
		yield return null;
		yield return null;
		
		float userApproachDuration = PathController.PathLength(userApproachPath) / 512f;
		yield return StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userApproachPath, userApproachDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));
		// The bad guy reacts toward the position the player's bug reached at the end of its
		// approach.
		badGuyActor.EmitExclamation(0.35f, gameController.Bug.transform.position, 140);
		yield return new WaitForSeconds(0.5f);
		
		float badGuyEnterDuration = PathController.PathLength(badGuyEnterPath) / 512f;
		// The bad guy's entry is not awaited; the player starts 0.25 s later and the fight begins
		// when the player's move ends, so with a 1 s bad guy path and a 0.5 s player path the
		// fight starts at 0.75 s, before the bad guy arrives.
		StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyEnterPath, badGuyEnterDuration, FloatEasing.EaseTypeEnum.EaseInQuad));
		
		yield return new WaitForSeconds(0.25f);
		float userEnterDuration = PathController.PathLength(userEnterPath) / 512f;
		StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userEnterPath, userEnterDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

		yield return new WaitForSeconds(userEnterDuration);
		
		TileController.AudioManager.Play("Fighting");
		yield return StartCoroutine(fightEmission.Play(3f));
		

		badGuyActor.HitController.ShowStars();
		float badGuyEjectDuration = PathController.PathLength(badGuyEjectPath) / 850f;
		// The bad guy is set to -90 degrees before spinning three full turns while flying along
		// the eject path.
		badGuyActor.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
		StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0f, 0f, 1080f), badGuyEjectDuration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyEjectPath, badGuyEjectDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));
		
		yield return new WaitForSeconds(0.5f);
		// Flee and emerge are started 0.5 s apart without being awaited, so the bad guy leaves
		// while the player emerges.
		float badGuyFleeDuration = PathController.PathLength(badGuyFleePath) / 512f;
		StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyFleePath, badGuyFleeDuration, FloatEasing.EaseTypeEnum.EaseInQuad));
		
		yield return new WaitForSeconds(0.5f);
		float userEmergeDuration = PathController.PathLength(userEmergePath) / 350f;
		StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userEmergePath, userEmergeDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));
		
		yield return new WaitForSeconds(1f);
		
		// The narration is started before the king's entry, which is awaited at 512 units per
		// second.
		StartCoroutine(NarrationController.Manager.AdventureComplete(2.5f, true));
		float kingEnterDuration = PathController.PathLength(kingEnterPath) / 512f;
		yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingEnterPath, kingEnterDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));
		yield return new WaitForSeconds(0.5f);
		
		kingCoinObject.SetActive(true);
		
		float kingPresentDuration = PathController.PathLength(kingPresentPath) / 512f;
		yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingPresentPath, kingPresentDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));
		
		yield return new WaitForSeconds(0.25f);
		
		// Eases the coin to an angle of 0 over 0.25 s before the camera pulls back.
		yield return StartCoroutine(FloatEasing.RotateTo(kingCoinObject.transform, 0f, 0.25f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		
		// Same pull-back as the simple finish: tracking off, a 2 s move to this controller's
		// position and an awaited zoom to ZoomMin.
		gameController.IsTracking = false;
		float cameraDuration = 2f;
		StartCoroutine(gameController.CameraController.MoveTo(transform.position, cameraDuration, Vector3Easing.EaseTypeEnum.Linear));
		yield return StartCoroutine(gameController.CameraController.ZoomTo(gameController.CameraController.ZoomMin, cameraDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
		
		MusicManager.Manager.FadeOutAndPause();
		StartCoroutine(this.fireworks(5f));
		// The award is aimed at the coin the king presented.
		yield return StartCoroutine(LoaderController.Loader.Award(ActivityEnum.Adventure, gameController.CameraController, gameController.UICameraController, kingCoin.transform));
	}

	/// <summary>
	/// Explicit implementation, reachable only through the interface type, that hands the collider
	/// to this class's own OnTriggerEnter.
	/// </summary>
	void AdventureCollissionListenerController.OnTriggerEnter(Collider other) { this.OnTriggerEnter(other);  }
}
