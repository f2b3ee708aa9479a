/*
 * Stages this level's castle scenes: a scripted introduction and a finish that plays when the
 * player's bug reaches the trigger. In the introduction three guard actors and a villain move in,
 * a fight effect plays, the king spins away along its eject path and flees, and the villain
 * emerges. PrepareIntroduction parks the camera on the first point of the camera path that
 * PlayIntroduction then follows, and hides the player's bug while control is off. PrepareFinish
 * and PlayFinish both branch on TileController.IsCoinAward: with a coin award the complex finish
 * fights the villain off and the king hands over a coin, otherwise the simple finish has the king
 * present a jewel. Each sequence is one coroutine where awaited steps set the order and
 * non-awaited StartCoroutine calls run alongside; most actors and paths are found by child name,
 * so renaming scene objects breaks these lookups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Also implements AdventureCollissionListenerController, whose OnTriggerEnter is forwarded to the
/// base trigger handler at the end of the class.
/// </summary>
public class FinishCastle1Level5Controller : FinishCastleCastleController, AdventureCollissionListenerController {

    /// <summary>
    /// These three roots are toggled so that only one scene is active at a time: the introduction
    /// at first, then either ComplexFinish or SimpleFinish.
    /// </summary>
    public GameObject ComplexIntroduction;
    public GameObject ComplexFinish;
    public GameObject SimpleFinish;

    /// <summary>
    /// There is no yield before the yield break, so all of this setup is applied as soon as the
    /// coroutine is started.
    /// </summary>
    public override IEnumerator PrepareIntroduction() {
        ComplexFinish.SetActive(false);
        ComplexIntroduction.SetActive(true);
        SimpleFinish.SetActive(false);

        // Built with the same arguments as in PlayIntroduction, so point 0 here is where the
        // camera path later starts and the camera does not jump.
        Vector3[] cameraEnterPath = ComplexIntroduction.transform.Find("CameraEnterPath").GetComponent<PathController>().EqualizedPath(0.0f, 100.0f);

        StartCoroutine(TileController.ConstrainCamera(true));
        StartCoroutine(TileController.AudioManager.FadeInLoop("IntroductionMusic", 5.0f));

        // Player input and tracking are switched off and the player's bug is hidden for the whole
        // introduction; nothing in this method turns them back on.
        gameController.IsEnabled = false;
        gameController.IsTracking = false;
        gameController.Bug.gameObject.SetActive(false);
        // InterpolatePath at 0.0 gives the first point of the path.
        gameController.CameraController.SetPosition(Vector3Easing.InterpolatePath(cameraEnterPath, 0.0f));

        yield break;
    }

    /// <summary>
    /// Durations below are path length divided by a speed in units per second; for example, a
    /// 2048-unit camera path at 512 gives 4 s. Each yield return waits for a step, while narration,
    /// guard movement, the music fade and the king's flee run alongside.
    /// </summary>
    public override IEnumerator PlayIntroduction() {
        Vector3[] cameraEnterPath = ComplexIntroduction.transform.Find("CameraEnterPath").GetComponent<PathController>().EqualizedPath(0.0f, 100.0f);

        ActorController badGuard1Actor = ComplexIntroduction.transform.Find("BadGuard1/Bug").GetComponent<ActorController>();
        Vector3[] badGuard1EnterPath = ComplexIntroduction.transform.Find("BadGuard1/EnterPath").GetComponent<PathController>().EqualizedPath(-1200.0f, 100.0f);

        ActorController badGuard2Actor = ComplexIntroduction.transform.Find("BadGuard2/Bug").GetComponent<ActorController>();
        Vector3[] badGuard2EnterPath = ComplexIntroduction.transform.Find("BadGuard2/EnterPath").GetComponent<PathController>().EqualizedPath(-1200.0f, 100.0f);

        ActorController badGuard3Actor = ComplexIntroduction.transform.Find("BadGuard3/Bug").GetComponent<ActorController>();
        Vector3[] badGuard3EnterPath = ComplexIntroduction.transform.Find("BadGuard3/EnterPath").GetComponent<PathController>().EqualizedPath(-1200.0f, 100.0f);

        ActorController badGuyActor = ComplexIntroduction.transform.Find("BadGuy/Bug").GetComponent<ActorController>();
        Vector3[] badGuyEnterPath = ComplexIntroduction.transform.Find("BadGuy/EnterPath").GetComponent<PathController>().EqualizedPath(-50.0f, 100.0f);
        Vector3[] badGuyAttackPath = ComplexIntroduction.transform.Find("BadGuy/AttackPath").GetComponent<PathController>().EqualizedPath(-50.0f, 100.0f);
        Vector3[] badGuyEmergePath = ComplexIntroduction.transform.Find("BadGuy/EmergePath").GetComponent<PathController>().EqualizedPath(-50.0f, 100.0f);

        ActorController kingActor = ComplexIntroduction.transform.Find("King/Bug").GetComponent<ActorController>();
        Vector3[] kingEjectPath = ComplexIntroduction.transform.Find("King/EjectPath").GetComponent<PathController>().EqualizedPath(-50.0f, 100.0f);
        Vector3[] kingFleePath = ComplexIntroduction.transform.Find("King/FleePath").GetComponent<PathController>().EqualizedPath(-50.0f, 100.0f);

        FinishCastleFightEmissionController fightEmission = ComplexIntroduction.GetComponentInChildren<FinishCastleFightEmissionController>();

        // All three narration coroutines are started at once and none is awaited, so they run in
        // parallel with the rest of the sequence.
        StartCoroutine(NarrationController.Manager.AdventureIntroduction(3.0f, LevelEnum.GoldLevel, 0));
        StartCoroutine(NarrationController.Manager.AdventureIntroduction(9.0f, LevelEnum.GoldLevel, 1));
        StartCoroutine(NarrationController.Manager.AdventureIntroduction(20.0f, LevelEnum.GoldLevel, 2));

        float cameraEnterDuration = PathController.PathLength(cameraEnterPath) / 512.0f;
        StartCoroutine(gameController.CameraController.MovePath(cameraEnterPath, cameraEnterDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
        // The camera path is not awaited, so waiting half its duration and then zooming for the
        // other half makes the zoom to 0.5 end when the path ends (4 s path: 2 s wait plus a 2 s
        // zoom).
        yield return new WaitForSeconds(cameraEnterDuration * 0.5f);

        yield return StartCoroutine(gameController.CameraController.ZoomTo(0.5f, cameraEnterDuration * 0.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad));

        // The guards share one speed and are started without waiting; only the villain's enter
        // path is awaited before the attack.
        badGuard1Actor.StartMoving();
        float badGuard1EnterDuration = PathController.PathLength(badGuard1EnterPath) / 1024.0f;
        StartCoroutine(Vector3Easing.MovePath(badGuard1Actor.transform, badGuard1EnterPath, badGuard1EnterDuration));

        badGuard2Actor.StartMoving();
        float badGuard2EnterDuration = PathController.PathLength(badGuard2EnterPath) / 1024.0f;
        StartCoroutine(Vector3Easing.MovePath(badGuard2Actor.transform, badGuard2EnterPath, badGuard2EnterDuration));

        badGuard3Actor.StartMoving();
        float badGuard3EnterDuration = PathController.PathLength(badGuard3EnterPath) / 1024.0f;
        StartCoroutine(Vector3Easing.MovePath(badGuard3Actor.transform, badGuard3EnterPath, badGuard3EnterDuration));

        badGuyActor.StartMoving();
        float badGuyEnterDuration = PathController.PathLength(badGuyEnterPath) / 700.0f;
        yield return StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyEnterPath, badGuyEnterDuration));

        yield return new WaitForSeconds(0.25f);
        float badGuyAttackDuration = PathController.PathLength(badGuyAttackPath) / 1024.0f;
        // The attack eases in at 1024 units/s, then the fight effect runs for 3 s before the next
        // sound.
        yield return StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyAttackPath, badGuyAttackDuration, FloatEasing.EaseTypeEnum.EaseInQuad));
        TileController.AudioManager.Play("Fighting");
        yield return StartCoroutine(fightEmission.Play(3.0f));
        TileController.AudioManager.Play("WhoaWhoaWhoa");

        kingActor.StartMoving();
        kingActor.HitController.ShowStars();
        float kingEjectDuration = PathController.PathLength(kingEjectPath) / 850.0f;
        // The 1080° turn (three full spins) uses the same duration and easing as the eject path,
        // so spinning and flight end together.
        StartCoroutine(Vector3Easing.RotateBy(kingActor.transform, new Vector3(0.0f, 0.0f, 1080.0f), kingEjectDuration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingEjectPath, kingEjectDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

        yield return new WaitForSeconds(0.25f);
        TileController.AudioManager.Play("KingOhNo");

        // The flee is not awaited, so the villain starts emerging 0.25 s later while the king is
        // still moving.
        float kingFleeDuration = PathController.PathLength(kingFleePath) / 512.0f;
        StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingFleePath, kingFleeDuration, FloatEasing.EaseTypeEnum.EaseInQuad));

        yield return new WaitForSeconds(0.25f);
        float badGuyEmergeDuration = PathController.PathLength(badGuyEmergePath) / 300.0f;
        yield return StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyEmergePath, badGuyEmergeDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
        // The zoom back to 1.0 starts only after the villain has finished emerging.
        yield return StartCoroutine(gameController.CameraController.ZoomTo(1.0f, 2.75f, FloatEasing.EaseTypeEnum.EaseInOutQuad));

        StartCoroutine(TileController.AudioManager.FadeOutLoop("IntroductionMusic", 1.0f));
        TileController.AudioManager.Play("IntroductionClosing");
        yield return new WaitForSeconds(1.0f);
        // Raised after the music fade starts and one second of the closing sound; the null check
        // skips the call when nothing is subscribed.
        if (OnIntroductionApexMoment != null) {
            OnIntroductionApexMoment();
        }

        TileController.AudioManager.Play("LaughEvil");
        // Wobble: +3°, eight pairs of -6° and +6°, then -3°, so the villain ends at its starting
        // angle; total time is 0.05 + 8 × 0.2 + 0.05 = 1.7 s.
        yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0.0f, 0.0f, 3.0f), 0.05f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        for (int i = 0; i < 8; i++) {
            yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0.0f, 0.0f, -6.0f), 0.1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
            yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0.0f, 0.0f, 6.0f), 0.1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        }
        yield return StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0.0f, 0.0f, -3.0f), 0.05f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
    }

    public override void PrepareFinish() {
        // ComplexFinish and SimpleFinish take opposite states from IsCoinAward, and the
        // introduction root is hidden.
        ComplexFinish.SetActive(TileController.IsCoinAward);
        ComplexIntroduction.SetActive(false);
        SimpleFinish.SetActive(!TileController.IsCoinAward);

        // The simple finish's jewel is shrunk to zero here; PlayFinishSimple restores scale 1 and
        // keeps it hidden until the king arrives. If the child is missing, this step is skipped.
        Transform simpleKingJewelTransform = SimpleFinish.transform.Find("King/Bug/Jewel");
        if (simpleKingJewelTransform != null) {
            simpleKingJewelTransform.localScale = Vector3.zero;
        }
    }

    public override IEnumerator PlayFinish() {
        // Every EnvironmentalSoundController under the tile is stopped before either finish
        // begins.
        EnvironmentalSoundController[] environmentalSounds = TileController.GetComponentsInChildren<EnvironmentalSoundController>();
        foreach (EnvironmentalSoundController sound in environmentalSounds) {
            sound.Stop();
        }

        if (TileController.IsCoinAward) {
            yield return StartCoroutine(PlayFinishComplex());
        }
        else {
            yield return StartCoroutine(PlayFinishSimple());
        }
    }

    /// <summary>
    /// The player's bug walks in, the king enters, the jewel appears and the king presents it; then
    /// the camera pulls back to the castle, fireworks start and the award runs with the jewel's
    /// transform.
    /// </summary>
    private IEnumerator PlayFinishSimple() {
        // The approach path is passed the bug's current position and then resampled with
        // EqualizeBezierPath.
        Vector3[] userEnterPath = SimpleFinish.transform.Find("User/ApproachPath").GetComponent<PathController>().Path(gameController.Bug.transform.position, -50.0f);
        userEnterPath = PathController.EqualizeBezierPath(userEnterPath, 100.0f);

        ActorController kingActor = SimpleFinish.transform.Find("King/Bug").GetComponent<ActorController>();
        GameObject kingJewel = SimpleFinish.transform.Find("King/Bug/Jewel").gameObject;
        Vector3[] kingEnterPath = SimpleFinish.transform.Find("King/EnterPath").GetComponent<PathController>().EqualizedPath(-50.0f, 20.0f);
        Vector3[] kingPresentPath = SimpleFinish.transform.Find("King/PresentPath").GetComponent<PathController>().EqualizedPath(-50.0f, 100.0f);
        JewelController jewelController = kingJewel.GetComponent<JewelController>();
        // The jewel takes the adventure's current level before it is shown.
        jewelController.Level = TileController.GameController.Adventure.Level;
        kingJewel.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        kingJewel.SetActive(false);

        // Control goes off and soft tracking on; the two empty yields then wait two frames before
        // any actor starts moving.
        gameController.IsEnabled = false;
        gameController.IsTrackingSoft = true;

        yield return null;
        yield return null;

        gameController.Bug.Actor.StartMoving();
        kingActor.StartMoving();

        // The bug moves at 512 units/s; the king's paths below use a slower 350 units/s.
        float userEnterDuration = PathController.PathLength(userEnterPath) / 512.0f;
        yield return StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userEnterPath, userEnterDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

        float kingEnterDuration = PathController.PathLength(kingEnterPath) / 350.0f;
        yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingEnterPath, kingEnterDuration, FloatEasing.EaseTypeEnum.EaseInQuad));
        // The jewel appears only after the king's enter path completes; narration starts without
        // being awaited.
        kingJewel.SetActive(true);
        StartCoroutine(NarrationController.Manager.AdventureComplete(0.25f, false));
        yield return new WaitForSeconds(1.0f);

        float kingPresentDuration = PathController.PathLength(kingPresentPath) / 350.0f;
        yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingPresentPath, kingPresentDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));
        yield return new WaitForSeconds(0.5f);

        // Tracking is turned off first. The camera then moves to this castle's position while
        // zooming to ZoomMin over the same 2 s; only the zoom is awaited, and the two end
        // together.
        gameController.IsTracking = false;

        float cameraDuration = 2.0f;
        StartCoroutine(gameController.CameraController.MoveTo(transform.position, cameraDuration, Vector3Easing.EaseTypeEnum.Linear));
        yield return StartCoroutine(gameController.CameraController.ZoomTo(gameController.CameraController.ZoomMin, cameraDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
        // The music fades only after the camera has settled.
        MusicManager.Manager.FadeOutAndPause();

        // Fireworks run for about 5 s without being awaited, alongside the award coroutine that
        // this method does wait on.
        StartCoroutine(fireworks(5.0f));
        yield return StartCoroutine(LoaderController.Loader.Award(ActivityEnum.Adventure, gameController.CameraController, gameController.UICameraController, jewelController.transform));
    }

    /// <summary>
    /// The bug approaches, the villain reacts and charges, and the two fight; the villain is spun
    /// away and flees, the bug emerges and the king enters with the coin. The ending then matches
    /// the simple finish: camera, fireworks and award.
    /// </summary>
    private IEnumerator PlayFinishComplex() {
        // Repeats the coin-award activation from PrepareFinish so the complex scene is the one
        // shown.
        ComplexFinish.SetActive(true);
        ComplexIntroduction.SetActive(false);
        SimpleFinish.SetActive(false);

        Vector3[] userApproachPath = ComplexFinish.transform.Find("User/ApproachPath").GetComponent<PathController>().Path(gameController.Bug.transform.position, -50.0f);
        userApproachPath = PathController.EqualizeBezierPath(userApproachPath, 20.0f);
        Vector3[] userEnterPath = ComplexFinish.transform.Find("User/EnterPath").GetComponent<PathController>().EqualizedPath(-50.0f, 20.0f);
        Vector3[] userEmergePath = ComplexFinish.transform.Find("User/EmergePath").GetComponent<PathController>().EqualizedPath(-50.0f, 20.0f);

        ActorController kingActor = ComplexFinish.transform.Find("King/Bug").GetComponent<ActorController>();
        Vector3[] kingEnterPath = ComplexFinish.transform.Find("King/EnterPath").GetComponent<PathController>().EqualizedPath(-50.0f, 20.0f);
        Vector3[] kingPresentPath = ComplexFinish.transform.Find("King/PresentPath").GetComponent<PathController>().EqualizedPath(-50.0f, 20.0f);
        // The coin gets the adventure level and stays hidden until the king's enter path finishes.
        GameObject kingCoinObject = ComplexFinish.transform.Find("King/Bug/Coin").gameObject;
        CoinController kingCoin = kingCoinObject.GetComponent<CoinController>();
        kingCoin.Level = gameController.Adventure.Level;
        kingCoinObject.SetActive(false);

        ActorController badGuyActor = ComplexFinish.transform.Find("BadGuy/Bug").GetComponent<ActorController>();
        Vector3[] badGuyEnterPath = ComplexFinish.transform.Find("BadGuy/EnterPath").GetComponent<PathController>().EqualizedPath(-50.0f, 100.0f);
        Vector3[] badGuyFleePath = ComplexFinish.transform.Find("BadGuy/FleePath").GetComponent<PathController>().EqualizedPath(-50.0f, 100.0f);
        Vector3[] badGuyEjectPath = ComplexFinish.transform.Find("BadGuy/EjectPath").GetComponent<PathController>().EqualizedPath(-50.0f, 100.0f);

        FinishCastleFightEmissionController fightEmission = ComplexFinish.GetComponentInChildren<FinishCastleFightEmissionController>();

        gameController.IsEnabled = false;
        gameController.IsTrackingSoft = true;

        // Two frames pass after control is switched, then the three actors start moving, and two
        // more frames pass before the approach.
        yield return null;
        yield return null;

        gameController.Bug.Actor.StartMoving();
        badGuyActor.StartMoving();
        kingActor.StartMoving();

        yield return null;
        yield return null;

        float userApproachDuration = PathController.PathLength(userApproachPath) / 512.0f;
        yield return StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userApproachPath, userApproachDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

        badGuyActor.EmitExclamation(0.35f, gameController.Bug.transform.position, 140.0f);
        yield return new WaitForSeconds(0.5f);

        // The villain's charge is not awaited; the bug starts its enter path 0.25 s later, and the
        // method waits the bug's full enter duration before the fight.
        float badGuyEnterDuration = PathController.PathLength(badGuyEnterPath) / 512.0f;
        StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyEnterPath, badGuyEnterDuration, FloatEasing.EaseTypeEnum.EaseInQuad));
        yield return new WaitForSeconds(0.25f);

        float userEnterDuration = PathController.PathLength(userEnterPath) / 512.0f;
        StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userEnterPath, userEnterDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));
        yield return new WaitForSeconds(userEnterDuration);
        TileController.AudioManager.Play("Fighting");
        yield return StartCoroutine(fightEmission.Play(3.0f));
        badGuyActor.HitController.ShowStars();

        float badGuyEjectDuration = PathController.PathLength(badGuyEjectPath) / 850.0f;
        // The villain is set to -90° before spinning 1080°, so it ends at -90 + 1080 = 990°, the
        // same orientation as -90°.
        badGuyActor.transform.localEulerAngles = new Vector3(0.0f, 0.0f, -90.0f);
        StartCoroutine(Vector3Easing.RotateBy(badGuyActor.transform, new Vector3(0.0f, 0.0f, 1080.0f), badGuyEjectDuration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyEjectPath, badGuyEjectDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

        yield return new WaitForSeconds(0.5f);

        float badGuyFleeDuration = PathController.PathLength(badGuyFleePath) / 512.0f;
        // Flee and emerge overlap: the bug starts emerging 0.5 s after the villain starts fleeing,
        // and the king starts entering 1 s after that.
        StartCoroutine(Vector3Easing.MovePath(badGuyActor.transform, badGuyFleePath, badGuyFleeDuration, FloatEasing.EaseTypeEnum.EaseInQuad));

        yield return new WaitForSeconds(0.5f);

        float userEmergeDuration = PathController.PathLength(userEmergePath) / 350.0f;
        StartCoroutine(Vector3Easing.MovePath(gameController.Bug.transform, userEmergePath, userEmergeDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

        yield return new WaitForSeconds(1.0f);

        // The narration starts before the king enters and is not awaited.
        StartCoroutine(NarrationController.Manager.AdventureComplete(3.5f, true));

        float kingEnterDuration = PathController.PathLength(kingEnterPath) / 512.0f;
        yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingEnterPath, kingEnterDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));
        // The coin is shown only after the king's enter path completes.
        kingCoinObject.SetActive(true);

        float kingPresentDuration = PathController.PathLength(kingPresentPath) / 512.0f;
        yield return StartCoroutine(Vector3Easing.MovePath(kingActor.transform, kingPresentPath, kingPresentDuration, FloatEasing.EaseTypeEnum.EaseOutQuad));

        yield return new WaitForSeconds(0.25f);
        // The coin turns to 0 over 0.25 s before tracking stops and the camera pulls back.
        yield return StartCoroutine(FloatEasing.RotateTo(kingCoinObject.transform, 0.0f, 0.25f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
        gameController.IsTracking = false;

        float cameraDuration = 2.0f;
        StartCoroutine(gameController.CameraController.MoveTo(transform.position, cameraDuration, Vector3Easing.EaseTypeEnum.Linear));
        yield return StartCoroutine(gameController.CameraController.ZoomTo(gameController.CameraController.ZoomMin, cameraDuration, FloatEasing.EaseTypeEnum.EaseInOutQuad));
        MusicManager.Manager.FadeOutAndPause();

        StartCoroutine(fireworks(5.0f));
        // The award receives the coin's transform.
        yield return StartCoroutine(LoaderController.Loader.Award(ActivityEnum.Adventure, gameController.CameraController, gameController.UICameraController, kingCoin.transform));
    }

    /// <summary>
    /// Explicit interface implementation that forwards to the base class's public OnTriggerEnter,
    /// which reacts only to the player's bug and plays the finish only once.
    /// </summary>
    void AdventureCollissionListenerController.OnTriggerEnter(Collider other) {
        OnTriggerEnter(other);
    }
}
