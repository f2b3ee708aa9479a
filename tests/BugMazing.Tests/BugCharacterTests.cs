using System;
using System.Collections.Generic;

// The bug characters: BugTouchController (drag, dizzy, sleep, wake), the actor's reactions and the
// walking and flying characters moving along their ways.
public class BugCharacterTests : IDisposable
{
	private ActorController hero;

	/// <summary>
	/// the main camera comes first: ScreenPoint goes through Camera.main
	/// </summary>
	private void scene(Vector3 heroPosition)
	{
		Host.Reset();
		UiScene.MainCamera();
		hero = BugScene.Hero(heroPosition);
		// a frame so the bug's components have started before a test touches it
		Host.Frame();
	}

	// the touch controller listens to TouchManager's static events until it is disabled
	public void Dispose()
	{
		if (hero != null) hero.TouchController.enabled = false;
	}

	[Fact]
	public void BugFollowsTheFingerAndTurnsDizzyAfterAFastSwirl()
	{
		scene(new Vector3(1024f, 768f, -50f));
		Transform bug = hero.transform;
		Renderer stars = bug.FindChild("Stars").renderer;

		// a finger held to its right: the bug turns that way and walks up to it
		var finger = new Vector3(1424f, 768f, -50f);
		// 400 units right of the bug
		Host.Touch(0, BugScene.ScreenPoint(finger), TouchPhase.Began);
		Host.Frames(90);
		// 90 frames, a second and a half at 60 frames a second
		Assert.InRange(Vector3.Distance(bug.position, finger), 0f, 20f);
		// facing right is -90 degrees about z; 0 faces up
		Assert.Equal(0f, Mathf.DeltaAngle(bug.eulerAngles.z, -90f), 1);
		Assert.True(bug.animation.IsPlaying("IndyBugWalk"));
		Host.Touch(0, BugScene.ScreenPoint(finger), TouchPhase.Ended);
		Host.Frame();

		// a finger swirled round it once a second: dizzy after two turns (720 degrees within three seconds)
		Vector3 center = bug.position;
		int frame = 0;
		// 6 degrees a frame is one turn a second: two turns take 120 frames, and 180 frames end
		// the three-second window
		for (; frame < 180 && !stars.enabled; frame++)
		{
			float angle = frame * 6f * Mathf.Deg2Rad;
			Vector3 swirl = center + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * 300f;
			// touch 1, a new finger after touch 0 ended
			Host.Touch(1, BugScene.ScreenPoint(swirl), frame == 0 ? TouchPhase.Began : TouchPhase.Moved);
			Host.Frame();
		}
		Assert.InRange(frame, 120, 179);
		Assert.True(hero.AudioDizzy[0].isPlaying);

		// the game turns the bug's touch off while it sways; that holds once the stars are gone
		hero.TouchController.IsEnabled = false;

		// three seconds of swaying under the stars, then the drag is let go though the finger is still down
		Assert.True(Host.RunUntil(() => !stars.enabled, 200));
		Vector3 dizzyPosition = bug.position;
		Vector2 aside = BugScene.ScreenPoint(center + new Vector3(400f, 0f, 0f));
		// the finger still down and moving: the bug must stay put
		Host.Touch(1, aside, TouchPhase.Moved);
		Host.Frames(30);
		Assert.Equal(dizzyPosition, bug.position);
		Assert.False(hero.TouchController.IsEnabled);
		Host.Touch(1, aside, TouchPhase.Ended);
		Host.Frame();
		// a fresh touch does not move it either while its touch is off
		Host.Touch(2, aside, TouchPhase.Began);
		Host.Frames(30);
		Assert.Equal(dizzyPosition, bug.position);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void BugLeftAloneFallsAsleepAndATouchWakesIt()
	{
		scene(Vector3.zero);
		BugTouchController touch = hero.TouchController;
		BugSleepController sleep = hero.SleepController;
		AdventureGameController game = BugScene.Adventure(touch);
		// touches count only once the game is enabled
		Assert.True(Host.RunUntil(() => game.IsEnabled, 120));

		// a walk, then nothing: fifteen seconds later it sleeps, snoring and puffing Z's
		Vector3 finger = hero.transform.position + new Vector3(300f, 0f, 0f);
		Host.Touch(0, BugScene.ScreenPoint(finger), TouchPhase.Began);
		Host.Frames(10);
		Host.Touch(0, BugScene.ScreenPoint(finger), TouchPhase.Ended);
		Host.Frame();
		float released = Time.time;
		Assert.True(Host.RunUntil(() => sleep.IsSleeping, 1200));
		// fifteen seconds from the release, to within a tenth of a second
		Assert.InRange(Time.time - released, 15f, 15.1f);
		Assert.True(hero.AudioSleeping[0].isPlaying);
		// the Z shows one frame after sleep begins
		Host.Frame();
		Assert.True(sleep.SleepZTemplate.transform.parent.FindChild("Z(Clone)").gameObject.activeInHierarchy);

		// a touch: the jester flies up and blows his horn, then the bug wakes, shakes and exclaims
		Host.Touch(0, BugScene.ScreenPoint(finger), TouchPhase.Began);
		Host.Frame();
		Host.Touch(0, BugScene.ScreenPoint(finger), TouchPhase.Ended);
		JesterBugController jester = null;
		Assert.True(Host.RunUntil(() => (jester = UnityEngine.Object.FindObjectOfType<JesterBugController>()) != null, 5));
		Assert.True(Host.RunUntil(() => jester.HornAudio.isPlaying, 600));
		// the horn plays while the bug still sleeps; it wakes only after
		Assert.True(sleep.IsSleeping);
		Assert.True(Host.RunUntil(() => !sleep.IsSleeping, 600));
		Vector3 jesterOffset = jester.transform.position - hero.transform.position;
		jesterOffset.z = 0f;
		// the jester stands 300 to 450 from the bug in the screen's plane
		Assert.InRange(jesterOffset.magnitude, 300f, 450f);
		Assert.False(hero.AudioSleeping[0].isPlaying);
		Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<ExclamationBubbleController>() != null, 300));
		Assert.True(Host.RunUntil(() => touch.IsEnabled, 300));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AHitLetsGoOfTheDragShowsStarsForTwoSecondsAndIgnoresHitsMeanwhileAndJustAfter()
	{
		scene(new Vector3(1024f, 768f, -50f));
		BugTouchController touch = hero.TouchController;
		Renderer stars = hero.transform.FindChild("Stars").renderer;
		// a finger held to the right, so the drag is under way when the hit lands
		Host.Touch(0, BugScene.ScreenPoint(new Vector3(1524f, 768f, -50f)), TouchPhase.Began);
		Host.Frames(5);

		hero.Hit();
		Vector3 hitPosition = hero.transform.position;
		Assert.True(hero.IsHit);
		Assert.False(touch.IsEnabled);
		Assert.False(hero.collider.enabled);
		Assert.True(stars.enabled);
		Assert.True(hero.AudioHit[0].isPlaying);
		Assert.Equal(1, Host.Vibrations);
		// a second hit while hit must not vibrate again; the count of 2 further down proves it
		hero.Hit();
		Assert.True(Host.RunUntil(() => !hero.IsHit, 200));
		// the hit lasts two seconds from near the start of the world
		Assert.InRange(Time.time, 2f, 2.2f);
		Host.Frame();
		Assert.False(stars.enabled);
		Assert.True(touch.IsEnabled);
		// the finger was held to the right all along, yet the bug did not move: the drag was let
		// go
		Assert.Equal(hitPosition, hero.transform.position);

		// straight after the stars go a hit is ignored; a second later one lands
		hero.Hit();
		Assert.False(hero.IsHit);
		Host.RunFor(1f);
		hero.Hit();
		Assert.True(hero.IsHit);
		Assert.Equal(2, Host.Vibrations);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void GuardWalksItsPathFacingAheadAndSightsTheBugOnlyInFront()
	{
		// the bug at x 1500, east of the path that runs from 0 to 1000
		scene(new Vector3(1500f, 0f, -50f));
		var path = new GameObject("GuardPath").AddComponent<PathController>();
		UiScene.Child("Start", path.transform, Vector3.zero);
		UiScene.Child("End", path.transform, new Vector3(1000f, 0f, 0f));
		var guardObject = new GameObject("Guard");
		// inactive until the guard's components are all added
		guardObject.SetActive(false);
		guardObject.AddComponent<Animation>().clip = new AnimationClip { name = "KnightWalk" };
		guardObject.AddComponent<KnightBugController>();
		var guard = guardObject.AddComponent<BugGuardController>();
		guardObject.SetActive(true);
		Transform walker = guardObject.transform;
		var sightings = new List<float>();
		// the position recorded on each sighting; it falls between 800 and 1000, so it is the
		// guard's, not the bug's at 1500
		guard.OnSighted += sighted => sightings.Add(sighted.transform.position.x);
		guard.Patrol(path);
		guard.Track(hero.transform);

		// on its way out, walking and facing east
		Host.RunFor(1f);
		Assert.InRange(walker.position.x, 100f, 900f);
		Assert.Equal(0f, Mathf.DeltaAngle(walker.eulerAngles.z, -90f), 1);
		Assert.True(walker.animation.IsPlaying("KnightWalk"));
		Assert.True(walker.animation["KnightWalk"].speed > 0f);

		// it sees the bug ahead once within 600 of it, and not after turning back
		Assert.True(Host.RunUntil(() => Mathf.Abs(Mathf.DeltaAngle(walker.eulerAngles.z, 90f)) < 1f, 400));
		Assert.NotEmpty(sightings);
		// 600 of sight from the bug at 1500 reaches no further west than 900; the range leaves 100
		// of slack
		Assert.All(sightings, x => Assert.InRange(x, 800f, 1000f));
		int seen = sightings.Count;
		// walking back west the bug is behind it: no new sighting
		Host.RunFor(1f);
		Assert.Equal(seen, sightings.Count);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void DragonSwarmsOntoTheBugFacingTheWayItFliesUntilCalledOff()
	{
		scene(new Vector3(1500f, 0f, -50f));
		var dragon = new GameObject("Dragon").AddComponent<DragonBugController>();
		Transform flyer = dragon.transform;
		// 750 units a second, as the step checked below shows
		dragon.Swarm(hero.gameObject, 750f, 75f);

		// it closes on the bug and flies through (it turns back only slowly from a force against its way)
		float closest = float.MaxValue;
		for (int frame = 0; frame < 180; frame++)
		{
			Host.Frame();
			Vector3 offset = flyer.position - hero.transform.position;
			offset.z = 0f;
			closest = Math.Min(closest, offset.magnitude);
		}
		Assert.InRange(closest, 0f, 20f);
		Vector3 before = flyer.position;
		Host.Frame();
		Vector3 step = flyer.position - before;
		// 750 / 60 = 12.5 units a frame
		Assert.Equal(750f / 60f, step.magnitude, 2);
		// the heading follows the step, with the same -90 degree offset as the walkers since 0
		// faces up
		Assert.Equal(0f, Mathf.DeltaAngle(flyer.eulerAngles.z, Mathf.Atan2(step.y, step.x) * Mathf.Rad2Deg - 90f), 1);

		dragon.StopSwarming();
		before = flyer.position;
		Host.Frames(5);
		// once called off it stops dead, with no drift
		Assert.Equal(before, flyer.position);
		Assert.Empty(Host.Errors);
	}
}
