/*
 * Covers the screen with randomly timed blobs, loads a level behind them, and then clears the
 * blobs and removes its own camera rig in the newly loaded scene. loadLevel runs ScreenBlackout,
 * destroys several interface objects, sets isLoadingLevel and starts the load. When the load is
 * asynchronous on a device above the memory threshold, the parent object is kept across the load,
 * so OnLevelWasLoaded can run destroySelf there. Award and AwardNothing first show a closure
 * panel, either with the awarded coin or jewel or with a "Good Try" message, and then load "Main".
 * ScreenBlackout and ScreenClear share the blob array, and the awarded fields choose how
 * destroySelf exits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// manages loading through AsyncLoad
public class LoaderController : MonoBehaviour {
	/// <summary>
	/// Compared with SystemInfo.systemMemorySize, which is in megabytes. Devices at or below 500
	/// take the plain load path in loadLevel.
	/// </summary>
	private const float kLowEndMemoryThreshold = 500f;
	/// <summary>
	/// Distance between neighbouring blob grid points in ScreenBlackout, in local units.
	/// </summary>
	private const float kSpacing = 550;
	/// <summary>
	/// Largest random offset added to each blob's x and y, so the grid does not look regular.
	/// </summary>
	private const float kMaxDeviation = 100;

	/// <summary>
	/// Static so the mini coin's spin angle outlives this instance; Awake applies it to the next
	/// loader.
	/// </summary>
	private static Vector3 miniCoinLastAngles = Vector3.zero;
	/// <summary>
	/// Searches the scene on every access and returns null when no LoaderController is active.
	/// </summary>
	public static LoaderController Loader {
		get {
			return FindObjectOfType<LoaderController>();
		}
	}
		
	public static bool IsDeviceLowEnd {
		get {
			return SystemInfo.systemMemorySize <= kLowEndMemoryThreshold;
		}
	}
	
	public GameObject LoaderCoin;
	public GameObject LoaderMiniCoin;
	public GameObject LoaderBlobPrefab;
	
	public GameObject ClosurePanel;
	public GameObject ClosureLightBurst;
	public GameObject ClosureGoodTryEN;
	public TextMesh ClosureText;
	public TextMesh ClosureTextShadow;
	
	private List<AudioSource> closureSuccessAudio = new List<AudioSource>();
	private List<AudioSource> closureFailureAudio = new List<AudioSource>();
	
	/// <summary>
	/// Taken from the parent in Awake, so this component must sit under an object that has a
	/// CameraController.
	/// </summary>
	private CameraController cameraController;
	
	/// <summary>
	/// Greater than zero while blobs cover the screen. ScreenBlackout returns early when it is set,
	/// and ScreenClear returns early when it is not.
	/// </summary>
	private int blobTransformCount;
	private Transform[] blobTransforms;
	
	/// <summary>
	/// Set just before loading, and reset at the start of destroySelf, so the teardown in
	/// OnLevelWasLoaded runs once per load.
	/// </summary>
	private bool isLoadingLevel;
	
	/// <summary>
	/// Set by Award and cleared by AwardNothing; destroySelf checks it to choose between the award
	/// exit animation and a plain panel hide.
	/// </summary>
	private Transform awardedTransform;
	private ActivityEnum awardedActivity;
	
	/// <summary>
	/// The camera is initialized before anything else because Center and BottomRight are read right
	/// after. The mini coin sits 110 units above the bottom edge, at the same depth as the loader.
	/// </summary>
	private void Awake() {
		cameraController = transform.parent.GetComponent<CameraController>();
		cameraController.InitializeCamera();
		transform.localPosition = new Vector3(0, 0, 400);
		
		LoaderMiniCoin.transform.position = new Vector3(cameraController.Center.x, cameraController.BottomRight.y + 110, cameraController.transform.position.z + 400);
		LoaderMiniCoin.transform.eulerAngles = miniCoinLastAngles;
		
		// Child audio sources are sorted only by their exact names; sources with any other name
		// are ignored.
		foreach(AudioSource audioSource in GetComponentsInChildren<AudioSource>()) {
			if(audioSource.name == "Success") {
				closureSuccessAudio.Add(audioSource);
			} else if(audioSource.name == "Failure") {
				closureFailureAudio.Add(audioSource);
			}
		}
	}

	/// <summary>
	/// Runs only if this object survived the load and loadLevel marked a load in progress.
	/// Disabling the parent's listener stops it from running alongside the new scene's own
	/// AudioListener.
	/// </summary>
	private void OnLevelWasLoaded(int level) {
		if(isLoadingLevel) {
			AudioListener audioListener = transform.parent.GetComponent<AudioListener>();
			if(audioListener != null) {
				audioListener.enabled = false;
			}
			StartCoroutine(destroySelf());
			
			MusicManager musicManager = MusicManager.Manager;
			if(musicManager != null) {
				musicManager.FadeInAndResume();
			}
		}
	}

	/// <summary>
	/// Copies Camera.main's x and y every frame and keeps its own z. It runs until the object is
	/// destroyed.
	/// </summary>
	private IEnumerator keepCentered() {
		Vector3 position = transform.position;
		
		while(true) {
			if(Camera.main != null) {
				Vector3 cameraPosition = Camera.main.transform.position;
				position.x = cameraPosition.x;
				position.y = cameraPosition.y;
				transform.position = position;
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Teardown after the load: hide the blobs, restore time, play the exit animation, then destroy
	/// the whole parent rig.
	/// </summary>
	private IEnumerator destroySelf() {		
		isLoadingLevel = false;
		
		MainGameController mainGameController = FindObjectOfType<MainGameController>();
		// The game is disabled only while an awarded object is animating; the later check turns it
		// back on.
		if(mainGameController != null && awardedTransform != null) {
			mainGameController.IsEnabled = false;
		}
		
		StartCoroutine(keepCentered());
		
		// The loader coin shrinks at the same time as the blobs clear, because this call is not
		// awaited.
		StartCoroutine(Vector3Easing.ScaleToWithRealtime(LoaderCoin.transform, Vector3.zero, 0.25f));
		yield return StartCoroutine(ScreenClear());
		
		// loadLevel may have set timeScale to 0. The WaitForSeconds calls below use scaled time
		// and would never finish at that value.
		Time.timeScale = 1f;
		
		bool isCoin = false, isAwardingHero = false;
		if(awardedTransform != null) {
			CoinController coinController = awardedTransform.GetComponent<CoinController>();
			isCoin = coinController != null;
			
			yield return new WaitForSeconds(1f);
			
			// Reparented so the object moves with the loader instead of with the panel that is
			// about to slide away.
			awardedTransform.parent = transform;
			StartCoroutine(Vector3Easing.ScaleTo(ClosureLightBurst.transform, Vector3.zero, 0.25f));
			
			StartCoroutine(panelHide(new Vector3(0,1,0), 1f));
			
			if(isCoin) {
				StartCoroutine(Vector3Easing.RotateByLocal(awardedTransform, new Vector3(720, 0, 0), 2f, Vector3Easing.EaseTypeEnum.EaseInQuad));
			}
			
			// Grows 1.5 times over 0.25 s, then shrinks to a tenth while dropping 2048 units over
			// 1.25 s.
			yield return StartCoroutine(Vector3Easing.ScaleBy(awardedTransform, new Vector3(1.5f,1.5f,1.5f), 0.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
			
			// A hero award is started only for an Adventure coin. isAwardingHero then stops the
			// re-enable below, so that path controls IsEnabled.
			if(awardedActivity == ActivityEnum.Adventure && isCoin && mainGameController != null) {
				isAwardingHero = true;
				mainGameController.StartCoroutine(mainGameController.AwardHero());
			}
			
			StartCoroutine(Vector3Easing.ScaleBy(awardedTransform, new Vector3(0.1f,0.1f,0.1f), 1.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
			yield return StartCoroutine(Vector3Easing.MoveBy(awardedTransform, new Vector3(0, -2048f, 0), 1.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
		} else {
			yield return new WaitForSeconds(1.00f);
			yield return StartCoroutine(panelHide(new Vector3(0,1,0), 1f));
		}
		
		if(mainGameController != null && awardedTransform != null && !isAwardingHero) {
			mainGameController.IsEnabled = true;
		}
		
		// Destroying the parent removes this loader and ends keepCentered.
		Destroy(transform.parent.gameObject);
	}
	
	public void ShowMini() {
		IsMiniVisible = true;
	}
	
	public void HideMini() {
		IsMiniVisible = false;
	}
	
	/// <summary>
	/// Setting the current value does nothing. Hiding zeroes the rotation, and showing starts
	/// miniSpin.
	/// </summary>
	public bool IsMiniVisible {
		get {
			return LoaderMiniCoin.activeInHierarchy;
		}
		
		set {
			if(value == LoaderMiniCoin.activeInHierarchy) {
				return;
			}
			
			if(!value) {
				LoaderMiniCoin.transform.eulerAngles = Vector3.zero;
			}
			
			LoaderMiniCoin.SetActive(value);
			
			if(value) {
				StartCoroutine(miniSpin());
			}
		}
	}
	
	/// <summary>
	/// Turns the coin -60 degrees per second about z and stores the angle each frame. It stops and
	/// resets once the coin is inactive.
	/// </summary>
	private IEnumerator miniSpin() {
		Transform miniCoinTransform = LoaderMiniCoin.transform;
		
		while(LoaderMiniCoin.activeInHierarchy) {
			miniCoinTransform.Rotate(0f, 0f, -Time.deltaTime * 60f);
			miniCoinLastAngles = miniCoinTransform.eulerAngles;
			yield return null;
		}
		
		LoaderMiniCoin.transform.eulerAngles = Vector3.zero;
		miniCoinLastAngles = Vector3.zero;
	}
	
	/// <summary>
	/// Loads without async, without blackout and without an object to unload.
	/// </summary>
	public void LoadLevel(string levelName) {
		StartCoroutine(loadLevel(levelName, false, false, null, true));
	}
	
	public void LoadLevel(string levelName, bool asyncLoad, bool blackoutScreen, GameObject unloadObject) {
		StartCoroutine(loadLevel(levelName, asyncLoad, blackoutScreen, unloadObject, true));
	}
	
	public void LoadLevel(string levelName, bool asyncLoad, bool blackoutScreen, GameObject unloadObject, bool selfDestructAfterLoad) {
		StartCoroutine(loadLevel(levelName, asyncLoad, blackoutScreen, unloadObject, selfDestructAfterLoad));
	}
	
	/// <summary>
	/// Order matters: freeze time, cover the screen, remove interface objects, show the coin, then
	/// load.
	/// </summary>
	private IEnumerator loadLevel(string levelName, bool asyncLoad, bool blackoutScreen, GameObject unloadObject, bool selfDestructAfterLoad) {
		if(asyncLoad) {
			// Freezes gameplay while loading, which is why the blob and coin animations use
			// realtime waits.
			Time.timeScale = 0f;
		}
			
		if(blackoutScreen) {
			yield return StartCoroutine(ScreenBlackout());
		}
		
		if(unloadObject != null) {
			Destroy(unloadObject);
		}
		
		// These interface objects are destroyed whenever they are found.
		AdventureExploreController exploreButton = FindObjectOfType<AdventureExploreController>();
		if(exploreButton != null) {
			Destroy(exploreButton.gameObject);
		}
		
		PauseController pauseButton = FindObjectOfType<PauseController>();
		if(pauseButton != null) {
			Destroy(pauseButton.gameObject);
		}
		
		HistoryBarController historyBar = FindObjectOfType<HistoryBarController>();
		if(historyBar != null) {
			Destroy(historyBar.gameObject);
		}
		
		AdventureHelpController helpButton = FindObjectOfType<AdventureHelpController>();
		if(helpButton != null) {
			Destroy(helpButton.gameObject);
		}
		
		if(blackoutScreen) {
			// The coin pops from zero to full scale in 0.25 s. It then spins -1080 degrees over 30
			// s of real time without being awaited.
			LoaderCoin.SetActive(true);
			LoaderCoin.transform.localScale = Vector3.zero;
			yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(LoaderCoin.transform, new Vector3(1.0f,1.0f,1.0f), 0.25f));
			StartCoroutine(Vector3Easing.RotateByWithRealtime(LoaderCoin.transform, new Vector3(0f,0f,-1080f), 30.0f));
		}
		
		isLoadingLevel = true;
		
		// Only this branch keeps the parent alive through the load, which OnLevelWasLoaded needs
		// to tear it down.
		if(asyncLoad && !IsDeviceLowEnd) {
			DontDestroyOnLoad(transform.parent.gameObject);
			
			transform.parent.gameObject.tag = null;
			transform.parent.gameObject.name = "LOADER CAMERA";
			yield return Application.LoadLevelAsync(levelName);
		} else {
			// Time is restored before a load that keeps no rig alive to restore it later.
			Time.timeScale = 1f;
			yield return Application.LoadLevelAsync(levelName);
		}
	}
	
	/// <summary>
	/// Counts real time, so it still finishes when timeScale is 0. A time of 0 or less ends without
	/// yielding a frame.
	/// </summary>
	public static IEnumerator WaitForRealSeconds(float time) {
		float start = Time.realtimeSinceStartup;
		while(Time.realtimeSinceStartup < start + time)
		{
			yield return null;
		}
	}
	
	/// <summary>
	/// Each blob gets a 0–0.5 s delay and a 0.25–0.5 s shrink. The wait lasts for the slowest blob
	/// plus 0.05 s, which is at most 1.05 s, so the arrays are cleared only after every blob is
	/// destroyed.
	/// </summary>
	public IEnumerator ScreenClear() {
		if(blobTransformCount < 1) {
			yield break;
		}
		
		float maxDuration = 0f;
		for(int i=0;i<blobTransforms.Length;i++) {
			Transform blobTransform = blobTransforms[i];
			float delayDuration = UnityEngine.Random.Range(0.0f, 0.5f);
			float scaleDuration = UnityEngine.Random.Range(0.25f, 0.5f);
			
			if(delayDuration + scaleDuration > maxDuration) {
				maxDuration = delayDuration + scaleDuration;
			}
			
			StartCoroutine(blobHide(blobTransform, delayDuration, scaleDuration));
		}
		
		yield return StartCoroutine(WaitForRealSeconds(maxDuration + 0.05f));
		
		// Resetting the blob array and count lets ScreenBlackout run again.
		blobTransforms = null;
		blobTransformCount = 0;
	}
	
	/// <summary>
	/// Grid example for a 1920×1080 view: gridX = (int)(960/550 + 1)*2 = 4, and gridY =
	/// (int)(540/550 + 1)*2 = 2. That gives x from -2 to 2 and y from -1 to 1, so 15 blobs spanning
	/// ±1100 by ±550, which reaches past the view edges.
	/// </summary>
	public IEnumerator ScreenBlackout() {
		if(blobTransformCount > 0) {
			yield break;
		}
		
		Vector3 bottomLeft = cameraController.BottomLeft;
		Vector3 topRight = cameraController.TopRight;
		
		Vector3 size = (topRight - bottomLeft);
		int gridX = ((int)((size.x * 0.5f) / kSpacing + 1)) * 2;
		int gridY = ((int)((size.y * 0.5f) / kSpacing + 1)) * 2;
		
		int fromX = -gridX / 2;
		int toX = -fromX;
		int fromY = -gridY / 2;
		int toY = -fromY;
		
		int count = (gridX + 1) * (gridY + 1);
		
		Vector3[] positions = new Vector3[count];
		int positionCount = 0;
		for(int x=fromX;x<=toX;x++) {
			for(int y=fromY;y<=toY;y++) {
				Vector3 localPosition = new Vector3(x * kSpacing, y * kSpacing, 0);
				localPosition.x += UnityEngine.Random.Range(-kMaxDeviation, kMaxDeviation);
				localPosition.y += UnityEngine.Random.Range(-kMaxDeviation, kMaxDeviation);
				positions[positionCount++] = localPosition;
			}
		}
		
		// The blob count comes from the length of the returned array, not from count.
		positions = PathController.RandomizePositions(positions);
		
		float maxDuration = 0f;
		
		blobTransformCount = positions.Length;
		blobTransforms = new Transform[positions.Length];
		
		for(int i=0;i<positions.Length;i++) {
			Vector3 localPosition = positions[i];
			
			// Blobs are children of the loader. They start at zero scale with a random z rotation
			// and grow to scale 3.
			GameObject blobObject = Instantiate(LoaderBlobPrefab) as GameObject;
			blobObject.SetActive(true);
			
			Transform blobTransform = blobObject.transform;
			blobTransform.parent = transform;
			blobTransform.localPosition = localPosition;
			blobTransform.Rotate(0f, 0f, UnityEngine.Random.value * 360f);
			blobTransform.localScale = Vector3.zero;
			
			blobTransforms[i] = blobTransform;
			
			float delayDuration = UnityEngine.Random.Range(0.0f, 0.5f);
			float scaleDuration = UnityEngine.Random.Range(0.25f, 0.5f);
			
			if(delayDuration + scaleDuration > maxDuration) {
				maxDuration = delayDuration + scaleDuration;
			}
			
			StartCoroutine(blobShow(blobTransform, delayDuration, scaleDuration));
		}
		
		// Uses the same timing as ScreenClear: the slowest blob's delay plus growth, plus 0.05 s.
		yield return StartCoroutine(WaitForRealSeconds(maxDuration + 0.05f));
	}
	
	private IEnumerator blobShow(Transform blobTransform, float delayDuration, float scaleDuration) {
		yield return StartCoroutine(WaitForRealSeconds(delayDuration));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(blobTransform, new Vector3(3, 3, 3), scaleDuration, Vector3Easing.EaseTypeEnum.EaseInQuad));
	}
	
	/// <summary>
	/// The blob is destroyed only after it has shrunk to zero.
	/// </summary>
	private IEnumerator blobHide(Transform blobTransform, float delayDuration, float scaleDuration) {
		yield return StartCoroutine(WaitForRealSeconds(delayDuration));
		yield return StartCoroutine(Vector3Easing.ScaleToWithRealtime(blobTransform, Vector3.zero, scaleDuration, Vector3Easing.EaseTypeEnum.EaseInQuad));
		Destroy(blobTransform.gameObject);
	}
	
	/// <summary>
	/// The integer Random.Range excludes the upper bound, so every index is valid. An empty list
	/// plays nothing.
	/// </summary>
	private void playSuccessMusic() {
		if(closureSuccessAudio.Count > 0) {
			closureSuccessAudio[UnityEngine.Random.Range(0, closureSuccessAudio.Count)].Play();
		}
	}
	
	private void playFailureMusic() {
		if(closureFailureAudio.Count > 0) {
			closureFailureAudio[UnityEngine.Random.Range(0, closureFailureAudio.Count)].Play();
		}
	}
	
	/// <summary>
	/// The z of direction is zeroed, so the panel slides in the x/y plane. It starts 2048 × 1.25 =
	/// 2560 units along direction from its rest point at (0,0,-25).
	/// </summary>
	private IEnumerator panelShow(Vector3 direction, float duration, bool wasSuccess) {
		direction.z = 0;
		
		const float offset = -25f;
		Vector3 endPosition = new Vector3(0,0,offset);
		Vector3 startPosition = endPosition + (direction.normalized * 2048f * 1.25f);
		
		ClosurePanel.SetActive(true);
		ClosurePanel.transform.localPosition = startPosition;
		
		bool isEnglish = Localization.IsEnglish;
		
		// On failure, English shows the prebuilt object. Other languages show the localized text
		// and its shadow instead.
		if(!wasSuccess) {
			ClosureText.gameObject.SetActive(!isEnglish);
			
			if(isEnglish) {
				ClosureGoodTryEN.SetActive(true);
			} else {
				ClosureText.gameObject.SetActive(true);
				Localization.LocalizeTextMesh(ClosureText, "Good Try", Color.clear, new Vector2(12f,12f), 400f);
				ClosureTextShadow.gameObject.SetActive(true);
				Localization.LocalizeTextMesh(ClosureTextShadow, "Good Try", Color.clear, new Vector2(12f,12f), 400f);
			}
		}
		
		yield return StartCoroutine(Vector3Easing.MoveToLocal(ClosurePanel.transform, endPosition, duration, Vector3Easing.EaseTypeEnum.EaseOutQuad));
	}
	
	/// <summary>
	/// Slides the panel 2560 units further along direction from wherever it currently is.
	/// </summary>
	private IEnumerator panelHide(Vector3 direction, float duration) {
		direction.z = 0;
		
		Vector3 startPosition = ClosurePanel.transform.localPosition;
		Vector3 endPosition = startPosition + (direction.normalized * 2048f * 1.25f);
		
		yield return StartCoroutine(Vector3Easing.MoveToLocal(ClosurePanel.transform, endPosition, duration, Vector3Easing.EaseTypeEnum.EaseInQuad));
	}
	
	/// <summary>
	/// Applies the layer to the whole hierarchy, so every child renders with the same camera.
	/// </summary>
	private void setLayer(GameObject obj, int layer) {
		obj.layer = layer;
		foreach(Transform child in obj.transform) {
			setLayer(child.gameObject, layer);
		}
	}
	
	/// <summary>
	/// The Hide coroutines run on this component rather than on the buttons themselves.
	/// </summary>
	private void hideInterface() {
		AdventureExploreController exploreButton = FindObjectOfType<AdventureExploreController>();
		if(exploreButton != null) {
			StartCoroutine(exploreButton.Hide());
		}
		
		AdventureHelpController helpButton = FindObjectOfType<AdventureHelpController>();
		if(helpButton != null) {
			StartCoroutine(helpButton.Hide());
		}
		
		AdventurePauseController pauseButton = FindObjectOfType<AdventurePauseController>();
		if(pauseButton != null) {
			StartCoroutine(pauseButton.Hide());
		}
	}
		
	/// <summary>
	/// Records the award, moves the object from the game camera's view into this loader's view,
	/// shows it on the panel, waits, and then loads "Main".
	/// </summary>
	public IEnumerator Award(ActivityEnum activity, CameraController gameCameraController, CameraController uiCameraController, Transform coinOrJewel) {
		MusicManager music = MusicManager.Manager;
		if(music != null) {
			music.FadeOutAndPause();
		}
		
		hideInterface();
		
		awardedTransform = coinOrJewel;
		awardedActivity = activity;
		
		// The shadow is hidden before its component is removed.
		ShadowController shadowController = awardedTransform.GetComponentInChildren<ShadowController>();
		if(shadowController != null) {
			shadowController.Hide();
			Destroy(shadowController);
		}
		
		CoinController coinController = coinOrJewel.GetComponent<CoinController>();
		bool isCoin = coinController != null;
		if(isCoin) {
			BugMazing.RecordAwardedCoin(activity == ActivityEnum.Adventure, coinController.Level);
			BugMazing.RecordActivityLevel(activity, coinController.Level);
		}
		
		JewelController jewelController = coinOrJewel.GetComponent<JewelController>();
		bool isJewel = jewelController != null;
		if(isJewel) {
			char hashCode = jewelController.Hash;
			BugMazing.RecordAwardedJewel(hashCode);
		}
		
		playSuccessMusic();
		
		// The object's position is transformed into a direction, and the panel slides in from the
		// opposite side.
		Vector3 direction = transform.TransformPoint(coinOrJewel.position);
		StartCoroutine(panelShow(-direction, 1f, true));
			
		if(isCoin) {
			// Multiplying by the game camera's Zoom keeps the apparent size the same. The position
			// goes through screen space into the UI camera, 200 units in front of the loader.
			Vector3 objectScale = coinOrJewel.localScale;
			objectScale *= gameCameraController.Zoom;
			
			coinOrJewel.parent = transform;
			
			Vector3 screenPosition = gameCameraController.camera.WorldToScreenPoint(coinOrJewel.position);
			Vector3 uiPosition = uiCameraController.camera.ScreenToWorldPoint(screenPosition);
			setLayer(coinOrJewel.gameObject, gameObject.layer);
			uiPosition.z = transform.position.z - 200;
			
			coinOrJewel.position = uiPosition;
			coinOrJewel.localScale = objectScale;
			
			StartCoroutine(Vector3Easing.RotateByLocal(coinOrJewel, new Vector3(0, 1080.0f, 0), 7f, Vector3Easing.EaseTypeEnum.Linear));
			StartCoroutine(Vector3Easing.MoveToLocal(coinOrJewel, new Vector3(0,80,-200), 1.00f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			Vector3 displayScale = new Vector3(0.5f,0.5f,0.5f);
			
			// Overshoots, then settles: a coin goes 0.5 → 0.75 → 0.5, and a jewel goes 2 → 3 → 2.
			yield return StartCoroutine(Vector3Easing.ScaleTo(coinOrJewel, displayScale * 1.5f, 0.75f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
			yield return StartCoroutine(Vector3Easing.ScaleTo(coinOrJewel, displayScale, 0.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
			
			// The object rides on the panel until destroySelf reparents it to the loader.
			coinOrJewel.parent = ClosurePanel.transform;
		}
		
		if(isJewel) {
			Vector3 objectScale = coinOrJewel.localScale;
			objectScale *= gameCameraController.Zoom;
			
			coinOrJewel.parent = transform;
			
			Vector3 screenPosition = gameCameraController.camera.WorldToScreenPoint(coinOrJewel.position);
			Vector3 uiPosition = uiCameraController.camera.ScreenToWorldPoint(screenPosition);
			uiPosition.z = transform.position.z - 200;
			setLayer(coinOrJewel.gameObject, gameObject.layer);
			
			coinOrJewel.position = uiPosition;
			coinOrJewel.localScale = objectScale;
			
			// A jewel spins about z, while a coin spins about y.
			StartCoroutine(Vector3Easing.RotateByLocal(coinOrJewel, new Vector3(0, 0, -1080.0f), 7f, Vector3Easing.EaseTypeEnum.Linear));
			StartCoroutine(Vector3Easing.MoveToLocal(coinOrJewel, new Vector3(0,80,-200), 1.00f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			Vector3 displayScale = new Vector3(2.0f,2.0f,2.0f);
			
			yield return StartCoroutine(Vector3Easing.ScaleTo(coinOrJewel, displayScale * 1.5f, 0.75f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
			yield return StartCoroutine(Vector3Easing.ScaleTo(coinOrJewel, displayScale, 0.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
			
			coinOrJewel.parent = ClosurePanel.transform;
		}
					
		ClosureLightBurst.SetActive(true);
		ClosureLightBurst.transform.localScale = Vector3.zero;
		StartCoroutine(Vector3Easing.ScaleTo(ClosureLightBurst.transform, new Vector3(1.0f,1.0f,1.0f), 0.25f, Vector3Easing.EaseTypeEnum.Linear));
		StartCoroutine(Vector3Easing.RotateBy(ClosureLightBurst.transform, new Vector3(0f,0f,360f), 6.0f, Vector3Easing.EaseTypeEnum.Linear));
		
		// Keeps the award on screen for 6 s before the blackout load starts.
		yield return new WaitForSeconds(6.00f);
		
		if(music != null) {
			music.FadeInAndResume();
		}
		
		DontDestroyOnLoad(gameObject);
		LoadLevel("Main", true, true, null);
	}
	
	/// <summary>
	/// Clearing the awarded fields makes destroySelf take its plain panel-hide branch.
	/// </summary>
	public IEnumerator AwardNothing() {
		MusicManager music = MusicManager.Manager;
		if(music != null) {
			music.FadeOutAndPause();
		}
		
		hideInterface();
		
		awardedTransform = null;
		awardedActivity = ActivityEnum.NONE;
		
		Vector3 direction = Vector3.zero;
		// A zero vector normalizes to zero, so the panel would not move. The loop repeats until x
		// or y is non-zero.
		while(direction.Equals(Vector3.zero)) {
			direction.x = UnityEngine.Random.Range(-1f, 1f);
			direction.y = UnityEngine.Random.Range(-1f, 1f);
		}
		
		StartCoroutine(panelShow(-direction, 1f, false));
		
		yield return new WaitForSeconds(4.00f);
		
		if(music != null) {
			music.FadeInAndResume();
		}
		
		DontDestroyOnLoad(gameObject);
		LoadLevel("Main", true, true, null);
	}
}
