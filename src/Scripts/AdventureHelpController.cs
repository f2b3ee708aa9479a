/*
 * Drives the on-screen help button: a touch on it, when allowed, stops exploring, asks the game
 * controller to show the current tile's help, and then runs a timed recharge. The recharge shows a
 * ring that fills as the time runs out. Three renderers show the enabled, disabled and recharging
 * states, and updateState picks among them from isEnabled and isRecharging. Show and Hide animate
 * the button's scale in and out, and the button starts at zero scale until Show is called.
 */
using UnityEngine;
using System.Collections;

public class AdventureHelpController : MonoBehaviour
{
	// Private fields
	private AdventureGameController gameController;

	private bool isEnabled;
	protected bool isVisible;

	private Renderer enabledRenderer;
	private Renderer disabledRenderer;
	private Renderer ringRenderer;

	private CameraController uiCameraController;
	private Camera uiCamera;

	private bool isRecharging;
	/// <summary>
	/// Recharge time in seconds; the game controller sets it from the level.
	/// </summary>
	private float rechargeDuration = 1;

	// Unity Methods
	private void Awake()
	{
		this.gameController = FindObjectOfType<AdventureGameController>();

		this.uiCameraController = this.transform.parent.GetComponent<CameraController>();
		this.uiCameraController.InitializeCamera();
		this.uiCamera = this.uiCameraController.camera;
		// Placed at a fixed offset from the UI camera's top-left corner.
		this.transform.position = this.uiCameraController.TopLeft + new Vector3(220, -90, 500);

		this.enabledRenderer = this.renderer;
		this.disabledRenderer = this.transform.FindChild("Disabled").renderer;
		this.ringRenderer = this.transform.FindChild("Ring").renderer;

		// The flag is forced false first, so setting IsEnabled to true runs updateState and sets
		// the renderers.
		this.isEnabled = false;
		this.IsEnabled = true;

		this.transform.localScale = Vector3.zero;
	}

	private void OnEnable()
	{
		TouchManager.OnUnpausableTouchStarted += this.OnUnpausableTouchStarted;
	}

	private void OnDisable()
	{
		TouchManager.OnUnpausableTouchStarted -= this.OnUnpausableTouchStarted;
	}

	public float RechargeDuration
	{
		get { return this.rechargeDuration; }
		set { this.rechargeDuration = value; }
	}

	/// <summary>
	/// A touch is ignored while the button is disabled or recharging, while the game is paused, or
	/// when it misses the button's collider.
	/// </summary>
	private void OnUnpausableTouchStarted(TouchManagerTouch touch)
	{
		if (!this.isEnabled)
		{
			return;
		}

		if (this.isRecharging)
		{
			return;
		}

		if (this.gameController.Pause.IsPaused)
		{
			return;
		}

		if (!TouchManager.HitsCollider(touch, this.collider, this.uiCamera))
		{
			return;
		}

		this.StartCoroutine(this.goHelp());
	}

	private IEnumerator goHelp()
	{
		// Disabling first blocks repeated touches while the help sequence runs.
		this.IsEnabled = false;

		yield return this.StartCoroutine(this.gameController.Explore.StopExploring());
		yield return this.StartCoroutine(this.gameController.ShowHelp());

		this.StartCoroutine(this.recharge());
	}

	private void updateState()
	{
		// Get Current
		bool currentEnabled = (this.isEnabled && !this.isRecharging);

		// Set
		this.enabledRenderer.enabled = currentEnabled;
		this.disabledRenderer.enabled = !currentEnabled;
		this.ringRenderer.enabled = (!currentEnabled && this.isRecharging);
	}

	public bool IsEnabled
	{
		get
		{
			return this.isEnabled;
		}

		set
		{
			if (this.isEnabled == value)
			{
				return;
			}

			this.isEnabled = value;
			this.updateState();
		}
	}

	public bool IsVisible
	{
		get { return this.isVisible; }
	}

	private IEnumerator recharge()
	{
		if (this.isRecharging)
		{
			yield break;
		}

		this.isRecharging = true;
		this.updateState();

		Material ringMaterial = this.ringRenderer.material;

		float t = 0;
		while (t < this.rechargeDuration)
		{
			t += Time.deltaTime;
			float percent = t / this.rechargeDuration;

			// The cutoff falls from 1 to 0 over the recharge time; for example, with a 10-second
			// recharge, at 2.5 seconds it is 0.75.
			ringMaterial.SetFloat("_Cutoff", 1.0f - percent);

			yield return null;
		}

		this.isRecharging = false;
		this.updateState();
	}

	public IEnumerator Show()
	{
		// The button overshoots to 1.2, dips to 0.9, then settles at 1.0 over 0.6 seconds, and
		// localScale is then set to exactly 1.
		yield return this.StartCoroutine(Vector3Easing.ScaleToWithRealtime(this.transform, new Vector3(1.2f, 1.2f, 1.2f), 0.25f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return this.StartCoroutine(Vector3Easing.ScaleToWithRealtime(this.transform, new Vector3(0.9f, 0.9f, 0.9f), 0.2f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		yield return this.StartCoroutine(Vector3Easing.ScaleToWithRealtime(this.transform, new Vector3(1.0f, 1.0f, 1.0f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInQuad));

		this.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		this.IsEnabled = true;
		this.isVisible = true;
	}

	public IEnumerator Hide()
	{
		// The button swells to 1.2 and then shrinks to zero, and only then is it disabled and
		// marked hidden.
		yield return this.StartCoroutine(Vector3Easing.ScaleToWithRealtime(this.transform, new Vector3(1.2f, 1.2f, 1.2f), 0.15f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
		yield return this.StartCoroutine(Vector3Easing.ScaleToWithRealtime(this.transform, Vector3.zero, 0.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));

		this.IsEnabled = false;
		this.isVisible = false;
	}
}
