using com.galbevex.toolkit.kidlock;

// KidLock asks a sum, takes the typed answer, unlocks or cancels.
public class KidLockTests
{
	private KidLockController kidLock;

	// the kid lock shown as the Settings scene shows it
	private void scene()
	{
		Host.Reset();
		var camera = UiScene.MainCamera();
		kidLock = UiScene.KidLock();

		// what SettingsController.Start does
		camera.GetComponent<CameraController>().StartCoroutine(kidLock.Show(true));
		Host.Frame();
	}

	private void type(string digits)
	{
		// digit - '0' turns '0' to '9' into indices 0 to 9 of NumberColliders.
		foreach (char digit in digits) UiScene.Tap(kidLock.NumberColliders[digit - '0']);
	}

	/// <summary>
	/// activeInHierarchy is also false when a parent is inactive, so this is true whichever of them
	/// is hidden.
	/// </summary>
	private bool hidden() { return !kidLock.gameObject.activeInHierarchy; }

	[Fact]
	public void TheRightAnswerUnlocks()
	{
		scene();
		// The question always has the form "AxB=" and is left open for the answer.
		Assert.Matches(@"^\d+x\d+=$", kidLock.QuestionText.text);
		Assert.Equal(new Vector3(1024f, 768f, -1000f), kidLock.transform.position);

		string answer = UiScene.KidLockAnswer(kidLock).ToString();
		type(answer);

		Assert.Equal(answer, kidLock.AnswerText.text);
		Assert.True(kidLock.CorrectAudio.isPlaying);
		// The correct sound plays while the panel is still shown, and the panel hides afterwards.
		Assert.True(Host.RunUntil(hidden, 120));
		Assert.True(kidLock.IsUnlocked);
		Assert.False(kidLock.DimmingLayer.renderer.enabled);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AWrongAnswerStaysLockedAndClearStartsTheAnswerOver()
	{
		scene();
		type("1");
		Assert.Equal("1", kidLock.AnswerText.text);
		UiScene.Tap(kidLock.ClearCollider);
		Assert.Equal("", kidLock.AnswerText.text);

		// every question's answer lies between 20 and 90
		type("11");

		Assert.True(kidLock.WrongSprite.renderer.enabled);
		Assert.True(kidLock.WrongAudio.isPlaying);
		Assert.True(Host.RunUntil(hidden, 120));
		Assert.False(kidLock.IsUnlocked);
	}

	[Fact]
	public void CloseAndATapBesideThePanelCancelAtOnce()
	{
		scene();
		UiScene.Tap(kidLock.CloseCollider);
		// The wait is shorter than after an answer, because cancelling has no feedback delay.
		Assert.True(Host.RunUntil(hidden, 40));
		Assert.False(kidLock.IsUnlocked);
		Assert.False(kidLock.WrongSprite.renderer.enabled);

		// shown again: a tap on the dimmed screen outside the panel
		var caller = Camera.main.GetComponent<CameraController>();
		caller.StartCoroutine(kidLock.Show(true));
		Host.Frame();
		Assert.False(hidden());
		// This point lies on the dimmed screen, beyond the panel's edges.
		UiScene.Tap(new Vector3(1900f, 100f, 0f));
		Assert.True(Host.RunUntil(hidden, 40));
		Assert.False(kidLock.IsUnlocked);
	}
}
