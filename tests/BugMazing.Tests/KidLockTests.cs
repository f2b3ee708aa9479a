using com.galbevex.toolkit.kidlock;

// Job 24: KidLock asks a sum, takes the typed answer, unlocks or cancels.
public class KidLockTests
{
	private KidLockController kidLock;

	// the kid lock panel as the Settings and Catalog scenes hold it (inactive until shown)
	private void scene()
	{
		Host.Reset();
		var camera = UiScene.MainCamera();
		var root = new GameObject("KidLock");
		root.SetActive(false);
		root.AddComponent<BoxCollider>().size = new Vector3(1200f, 900f, 10f);
		root.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>("Click");
		kidLock = root.AddComponent<KidLockController>();
		kidLock.QuestionText = UiScene.Text("QuestionText", root.transform, new Vector3(0f, 300f, 0f));
		kidLock.AnswerText = UiScene.Text("AnswerText", root.transform, new Vector3(0f, 150f, 0f));
		kidLock.TitleText = UiScene.Text("TitleText", root.transform, new Vector3(0f, 400f, 0f));
		kidLock.CloseCollider = UiScene.Box("Close", root.transform, new Vector3(550f, 400f, 0f));
		kidLock.ClearCollider = UiScene.Box("Clear", root.transform, new Vector3(400f, -300f, 0f));
		kidLock.NumberColliders = new Collider[10];
		for (int i = 0; i < 10; i++)
			kidLock.NumberColliders[i] = UiScene.Box("Number" + i, root.transform, new Vector3(-450f + i * 100f, 0f, 0f), 80f);
		kidLock.WrongSprite = UiScene.Sprite("Wrong", root.transform, new Vector3(0f, 150f, -5f));
		var dimming = UiScene.Sprite("Dimming", root.transform, new Vector3(0f, 0f, 50f));
		dimming.gameObject.AddComponent<BoxCollider>().size = new Vector3(4096f, 4096f, 1f);
		kidLock.DimmingLayer = dimming.transform;
		kidLock.CorrectAudio = UiScene.Sound("Correct", root.transform);
		kidLock.WrongAudio = UiScene.Sound("Wrong", root.transform);

		// what SettingsController.Start does
		camera.GetComponent<CameraController>().StartCoroutine(kidLock.Show(true));
		Host.Frame();
	}

	private void type(string digits)
	{
		foreach (char digit in digits) UiScene.Tap(kidLock.NumberColliders[digit - '0']);
	}

	private int answer()
	{
		string[] factors = kidLock.QuestionText.text.TrimEnd('=').Split('x');
		return int.Parse(factors[0]) * int.Parse(factors[1]);
	}

	private bool hidden() { return !kidLock.gameObject.activeInHierarchy; }

	[Fact]
	public void TheRightAnswerUnlocks()
	{
		scene();
		Assert.Matches(@"^\d+x\d+=$", kidLock.QuestionText.text);
		Assert.Equal(new Vector3(1024f, 768f, -1000f), kidLock.transform.position);

		type(answer().ToString());

		Assert.Equal(answer().ToString(), kidLock.AnswerText.text);
		Assert.True(kidLock.CorrectAudio.isPlaying);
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
		Assert.True(Host.RunUntil(hidden, 40));
		Assert.False(kidLock.IsUnlocked);
		Assert.False(kidLock.WrongSprite.renderer.enabled);

		// shown again: a tap on the dimmed screen outside the panel
		var caller = Camera.main.GetComponent<CameraController>();
		caller.StartCoroutine(kidLock.Show(true));
		Host.Frame();
		Assert.False(hidden());
		UiScene.Tap(new Vector3(1900f, 100f, 0f));
		Assert.True(Host.RunUntil(hidden, 40));
		Assert.False(kidLock.IsUnlocked);
	}
}
