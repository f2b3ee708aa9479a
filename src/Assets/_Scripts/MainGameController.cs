/*
 * Runs the main menu scene: on load it localizes title sprites, removes a leftover object named
 * Bug and extra adventure tiles, shows bug actors by adventure progress and parks the last-used
 * bug. While isEnabled is true, touches from TouchManager.OnTouchStarted open scenes, slide the
 * camera to the bug-changing view and back, swap the current bug, or open AdventureDialog. The
 * dialog's Continue event leads to activityStart, which walks the bug off screen, keeps it and the
 * entry tile across the load and opens the activity scene. The camera, swap and award coroutines
 * clear IsEnabled while they play.
 */
using UnityEngine;
using System.Collections;
using com.galbevex.toolkit.profiles;

public class MainGameController : GameController
{
    public AdventureDialogStartController AdventureDialog = null;
    public AdventureTileController AdventureEntryTile = null;

    public GameObject[] Titles = null;
    public Collider[] MenuColliders = null;
    public BugTouchController[] BugActors = null;
    public Collider SettingsButton = null;
    public Collider ProfilesButton = null;
    public Collider ChangeButton = null;
    public Collider LootButton = null;
    public Collider BackButton = null;
    public MainLootController Loot = null;

    public MainAdventureIntroductionController AdventureIntroduction = null;
    public CatalogImpressionController CatalogImpression = null;
    public MainHeroIntroductionController HeroIntroduction = null;

    /// <summary>
    /// Static, so it survives reloads of this scene; it is true only until the first Start, which
    /// limits the introduction and the welcome narration to the first time the menu loads in a run.
    /// </summary>
    private static bool appIsLoading = true;
    /// <summary>
    /// True while the camera sits on the bug-changing view; it switches OnTouchStarted to bug
    /// picking and makes Change close the view instead of opening it.
    /// </summary>
    private bool isChangingBug = false;
    /// <summary>
    /// Touch gate read by OnTouchStarted; set it through IsEnabled so that CatalogImpression
    /// follows it.
    /// </summary>
    private bool isEnabled = true;
    /// <summary>
    /// Set by introductionPlay in its first synchronous step, so Awake and Start, which run after
    /// it starts, can skip enabling the menu, the catalog and the welcome narration.
    /// </summary>
    private bool isPlayingIntroduction = false;

    /// <summary>
    /// The bug parked at CurrentBugParkPoint; it is the one walked into activities and the one
    /// swapped out in changeBugSwap.
    /// </summary>
    private BugTouchController currentBug = null;

    // Methods

    public new void Awake()
    {
        base.Awake();

        bool isEnglish = Localization.IsEnglish;

        // Find and update titles
        for (int i = 0; i < Titles.Length; ++i)
        {
            tk2dSprite title = Titles[i].GetComponentInChildren<tk2dSprite>();
            // English keeps every title hidden; other languages show it and try a localized
            // sprite.
            title.renderer.enabled = !isEnglish;
            title.gameObject.SetActive(!isEnglish);
            if (!isEnglish)
            {
                // A title sprite named Logo with language code de switches to the sprite Logo-de;
                // an id of 0 is taken as no such sprite, and the title is hidden.
                string localizedName = title.name + "-" + Localization.LanguageCode;
                int localizedSpriteId = title.GetSpriteIdByName(localizedName);
                if (localizedSpriteId != 0)
                {
                    title.SetSprite(localizedName);
                }
                else
                {
                    title.gameObject.SetActive(false);
                }
            }
        }

        // Kill the wayward bug that's been left over from login
        GameObject loginBug = GameObject.Find("Bug");
        // activityStart renames the persisted bug to Bug before a scene load, so a returning
        // object with that name is also removed here.
        if (loginBug != null)
        {
            Destroy(loginBug);
        }

        // Kill extra adventure tiles (if we've been here before)
        AdventureTileController[] tiles = FindObjectsOfType<AdventureTileController>();
        // activityStart keeps AdventureEntryTile alive across loads, so coming back can leave a
        // second tile; every tile other than this scene's own is destroyed.
        for (int i = 0; i < tiles.Length; ++i)
        {
            if (!tiles[i].Equals(AdventureEntryTile))
            {
                Destroy(tiles[i].gameObject);
            }
        }

        // Set up bug positions based on achievement level
        int heroIndex = (int)BugMazing.ActivityLevel(ActivityEnum.Adventure);
        // Actors with an index below heroIndex + 2 are shown: a level that casts to 0 shows actors
        // 0 and 1, and one that casts to 1 shows actors 0 to 2.
        for (int i = 0; i < BugActors.Length; ++i)
        {
            BugActors[i].gameObject.SetActive(heroIndex + 2 > i);
        }

        // Put current bug in changing spot
        Transform currentBugParkTransform = GameObject.Find("Bugs/CurrentBugParkPoint").transform;
        string currentBugName = ProfileManagerExtensions.ProfileLastBugUsed();
        if (currentBugName == null)
        {
            currentBugName = "IndyBug";
        }
        // Index 0 is the fallback when the saved name matches no actor or only a hidden one; with
        // duplicate names, the last active match wins.
        int currentBugIndex = 0;
        for (int i = 0; i < BugActors.Length; ++i)
        {
            if (currentBugName == BugActors[i].name && BugActors[i].gameObject.activeInHierarchy)
            {
                currentBugIndex = i;
            }
        }

        currentBug = BugActors[currentBugIndex];
        currentBug.transform.position = currentBugParkTransform.position;
        // The bug takes the park point's position and the park point's rotation turned a further
        // -90 degrees about z.
        currentBug.transform.eulerAngles = currentBugParkTransform.eulerAngles
                + new Vector3(0f, 0f, -90f);

        // Introductions (all settings managers settings here)
        if (!SettingsManager.IntroductionPlayedRecently && appIsLoading)
        {
            // StartCoroutine runs introductionPlay up to its first yield right away, so
            // isPlayingIntroduction is already true at the check below.
            StartCoroutine(introductionPlay());
        }

        GameObject profileObject = GameObject.Find("AdventureEntryTile/MenuOptions/Profiles").gameObject;
        // The Profiles option is hidden unless profiles are enabled; when it is shown, its label
        // becomes the current profile name.
        profileObject.SetActive(SettingsManager.ProfilesEnabled);
        if (SettingsManager.ProfilesEnabled)
        {
            Localization.LocalizeTextMeshAsIs(profileObject.GetComponentInChildren<TextMesh>(),
                    ProfileManager.ProfileName(),
                    Color.clear,
                    new Vector2(8f, 8f), 520f);
        }
        if (!isPlayingIntroduction)
        {
            // While the introduction plays, the menu is left as it is; otherwise IsEnabled is set
            // so that CatalogImpression is enabled too.
            IsEnabled = true;
        }
    }

    void Start()
    {
        AssetGPULoader gpu = AssetGPULoader.Loader;
        gpu.PreLoadObject("AdventureEntryTile/BackgroundBottom");
        gpu.PreLoadObject("AdventureEntryTile/BackgroundBottomPath");
        gpu.PreLoadObject("AdventureEntryTile/BackgroundMap");
        gpu.PreLoadObject("AdventureEntryTile/BackgroundTransition");
        // Loot is switched on only around the preload calls that name its children, and it is
        // switched off again before the bug actors are preloaded.
        Loot.gameObject.SetActive(true);
        gpu.PreLoadObject("Loot/ProtectCard");
        gpu.PreLoadObject("AdventureEntryTile/MenuOptions/BackButton");
        gpu.PreLoadObject("Loot/AllowableArea");
        Loot.gameObject.SetActive(false);
        for (int i = 0; i < BugActors.Length; ++i)
        {
            gpu.PreLoadObject(BugActors[i].gameObject);
        }
        gpu.Cleanup();

        if (!isPlayingIntroduction)
        {
            // While the introduction plays, introductionPlay shows CatalogImpression when it
            // finishes instead.
            CatalogImpression.gameObject.SetActive(true);
        }

        // Welcome narration plays only on the first load, and not when the introduction has taken
        // over.
        if (appIsLoading && !isPlayingIntroduction)
        {
            StartCoroutine(NarrationController.Manager.Welcome(0.5f, false));
        }

        // Cleared here so that later visits to this scene skip the introduction and the welcome.
        appIsLoading = false;
    }

    // Properties
    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        // Setting it also pushes the value to CatalogImpression, so use the property, not the
        // field, when the catalog must follow.
        set
        {
            isEnabled = value;
            CatalogImpression.IsEnabled = isEnabled;
        }
    }

    /// <summary>
    /// Treats the highest-index active actor as the newly awarded hero: if actors 0 to 3 are
    /// active, heroIndex is 3 and that bug is animated. Touches stay off until
    /// HeroIntroduction.AwardHero finishes.
    /// </summary>
    public IEnumerator AwardHero()
    {
        IsEnabled = false;

        // Find which hero to track
        BugTouchController lastHero = null;
        int heroIndex = 0;
        for (int i = 0; i < BugActors.Length; ++i)
        {
            if (BugActors[i].gameObject.activeInHierarchy)
            {
                heroIndex = i;
                lastHero = BugActors[i];
            }
        }

        StartCoroutine(NarrationController.Manager.HeroUnlocked(1.5f, heroIndex));

        // The hand tutorial is requested only when the awarded actor has index 2.
        bool showHand = heroIndex == 2; // INDY SPECIAL
        yield return StartCoroutine(HeroIntroduction.AwardHero(lastHero.gameObject, showHand));

        IsEnabled = true;
    }

    /// <summary>
    /// Flags the introduction before anything else so that Awake and Start see it, silences the
    /// music, spawns the MainIntroduction prefab from Resources and waits for it to play with the
    /// current bug's actor. Afterwards it starts the start track, marks the introduction as
    /// recently played and shows CatalogImpression.
    /// </summary>
    private IEnumerator introductionPlay()
    {
        isPlayingIntroduction = true;
        MusicManager.Manager.Initialize();
        MusicManager.Manager.Stop();
        GameObject introductionObject = Instantiate(Resources.Load("MainIntroduction")) as GameObject;
        MainIntroductionController introductionController
                = introductionObject.GetComponent<MainIntroductionController>();

        yield return StartCoroutine(introductionController.Play(currentBug.Actor));

        MusicManager.Manager.ChangeTrack(MusicManager.StyleEnum.StartTrack);
        isPlayingIntroduction = false;
        SettingsManager.IntroductionPlayedRecently = true;
        CatalogImpression.gameObject.SetActive(true);
    }

    

    /// <summary>
    /// Hides the coin when the activity has no level. Otherwise it sets the coin's level, tilts it
    /// by a whole number of degrees from -20 to 19 (the int Random.Range excludes its maximum) and
    /// rebuilds its shadow after the tilt.
    /// </summary>
    private void configureCoin(CoinController coin, ActivityEnum activity)
    {
        LevelEnum level = BugMazing.ActivityLevel(activity);
        if (level == LevelEnum.None)
        {
            coin.gameObject.SetActive(false);
        }
        else
        {
            coin.Level = level;
            coin.transform.eulerAngles = new Vector3(0f, 0f, Random.Range(-20, 20));
            coin.GetComponentInChildren<ShadowController>().ReinitializeShadow();
        }
    }

    void OnEnable()
    {
        // Every subscription here is removed in OnDisable; TouchManager's event is static, so a
        // handler left attached would keep this controller alive and still be called after the
        // scene unloads.
        TouchManager.OnTouchStarted += OnTouchStarted;
        AdventureDialog.OnHome += activityCancelled;
        AdventureDialog.OnContinue += activityStart;
    }

    void OnDisable()
    {
        TouchManager.OnTouchStarted -= OnTouchStarted;
        AdventureDialog.OnHome -= activityCancelled;
        AdventureDialog.OnContinue -= activityStart;
    }

    // Menu activities
    private void activitySelected(ActivityEnum activity)
    {
        // A second selection while the dialog is still busy is ignored.
        if (AdventureDialog.IsBusy)
        {
            return;
        }

        // Menu touches stay off while the dialog is open; Home turns them back on through
        // _activityCancelled, while Continue leaves the scene.
        IsEnabled = false;
        AdventureDialog.Show(activity);
    }

    private void activityStart()
    {
        // Reads the activity from the dialog's current adventure when Continue fires.
        StartCoroutine(activityStart(AdventureDialog.Adventure.Activity));
    }

    private void activityCancelled()
    {
        // The hide animation and the re-enable run side by side, so touches return a frame later
        // rather than after the hide finishes.
        StartCoroutine(AdventureDialog.Hide());
        StartCoroutine(_activityCancelled());
    }

    private IEnumerator _activityCancelled()
    {
        // Waiting one frame keeps menu touches off for the rest of the frame in which Home fired.
        yield return null;
        IsEnabled = true;
    }

    private void OnTouchStarted(TouchManagerTouch touch)
    {
        // Buttons are tested first in a fixed order, so a touch over both a button and a menu
        // option goes to the button.
        if (!isEnabled)
        {
            return;
        }

        if (TouchManager.HitsCollider(touch, SettingsButton))
        {
            LoaderController.Loader.LoadLevel("Settings");
        }

        else if (TouchManager.HitsCollider(touch, ProfilesButton))
        {
            LoaderController.Loader.LoadLevel("Profiles");
        }

        else if (TouchManager.HitsCollider(touch, LootButton))
        {
            // Loot opens the same view as Change; changeBugOpen closes the view instead if it is
            // already open.
            StartCoroutine(changeBugOpen());
        }

        else if (TouchManager.HitsCollider(touch, ChangeButton))
        {
            if (isChangingBug)
            {
                StartCoroutine(changeBugClose());
            }
            else
            {
                StartCoroutine(changeBugOpen());
            }
        }

        else if (TouchManager.HitsCollider(touch, BackButton))
        {
            StartCoroutine(changeBugClose());
        }

        // Find closest menu option (rather than accept each intersection)
        else
        {
            // Of all the menu colliders hit, the one whose centre is nearest the touch in x and y
            // wins; for example, squared distances 400 and 900 choose the first. The -1 start
            // value never decides, because a null closestTouchbox takes the first hit outright.
            Collider closestTouchbox = null;
            float shortestDistance = -1f;
            foreach (Collider touchbox in MenuColliders)
            {
                if (TouchManager.HitsCollider(touch, touchbox))
                {
                    Vector3 offset = touchbox.transform.position - touch.lastPosition;
                    offset.z = 0;
                    float distance = offset.sqrMagnitude;
                    if (distance < shortestDistance || closestTouchbox == null)
                    {
                        closestTouchbox = touchbox;
                        shortestDistance = distance;
                    }
                }
            }

            // Changing Bug
            if (isChangingBug)
            {
                // While changing, a hit collider whose name starts with an active actor's name
                // swaps in that actor; hits on anything else do nothing.
                if (closestTouchbox != null)
                {
                    foreach (BugTouchController actor in BugActors)
                    {
                        if (closestTouchbox.name.StartsWith(actor.name) && actor.gameObject.activeInHierarchy)
                        {
                            StartCoroutine(changeBugSwap(actor));
                            return;
                        }
                    }
                }
            }
            else
            {
                // Handle gap hits
                if (closestTouchbox == null && TouchManager.HitsCollider(touch, ChangeButton))
                {
                    closestTouchbox = ChangeButton;
                }

                if (closestTouchbox != null)
                {
                    switch (closestTouchbox.name)
                    {
                        // Clears the played flag and reloads the Main scene directly.
                        case "PlayIntro":
                            {
                                SettingsManager.IntroductionPlayedRecently = false;
                                Application.LoadLevel("Main");}
                            break;
                        case "Adventure":      activitySelected(ActivityEnum.Adventure);
                            break;
                        case "ColorMaze":      activitySelected(ActivityEnum.ColorMaze);
                            break;
                        case "LetterMaze":     activitySelected(ActivityEnum.LetterMaze);
                            break;
                        case "NumberMaze":     activitySelected(ActivityEnum.NumberMaze);
                            break;
                        case "TraceMaze":      activitySelected(ActivityEnum.TraceMaze);
                            break;
                        case "Test":
                            StartCoroutine(cameraController.MoveTo(
                                cameraController.transform.position + new Vector3(0f, 1536f, 0f),
                                1f,
                                Vector3Easing.EaseTypeEnum.EaseInOutQuad));
                            break;
                        // Any other menu collider name is loaded as a scene name, so such
                        // colliders must be named after their scene.
                        default:
                            LoaderController.Loader.LoadLevel(closestTouchbox.name);
                            break;
                    }
                }
            }
        }
    }

    // Complex interactions
    IEnumerator activityStart(ActivityEnum activity)
    {
        // CatalogImpression hides in parallel while the dialog's hide is awaited with the dialog's
        // input turned off.
        StartCoroutine(CatalogImpression.Hide());
        AdventureDialog.IsEnabled = false;
        yield return StartCoroutine(AdventureDialog.Hide());
        AdventureDialog.IsEnabled = true;

        if (activity == ActivityEnum.Adventure)
        {
            // Only Adventure plays the introduction with the current bug before leaving.
            AdventureIntroduction.CurrentBug = currentBug.gameObject;
            yield return StartCoroutine(AdventureIntroduction.Play(AdventureDialog.Adventure));
        }

        // Lock camera to AdventureEntryTile
        GameObject tileObject = GameObject.Find("AdventureEntryTile");
        AdventureTileController tileController = tileObject.GetComponent<AdventureTileController>();
        // The entry tile constrains the camera, and the soft track follows the bug as it walks
        // away.
        StartCoroutine(tileController.ConstrainCamera(true));
        StartCoroutine(activitySoftTrack(currentBug.transform));

        LevelEnum levelAchieved = BugMazing.ActivityLevel(AdventureDialog.Adventure.Activity);
        // True for an Adventure whose level is above the level already achieved for that activity.
        bool isAdventureForCoin = activity == ActivityEnum.Adventure
                && levelAchieved < AdventureDialog.Adventure.Level;

        StartCoroutine(NarrationController.Manager.AdventureStart(1.5f, isAdventureForCoin));

        // Move bug off screen
        currentBug.name = "Bug"; // Play level needs bug to be named Bug, hates me
        // Detached from its parent because DontDestroyOnLoad below works only on root objects.
        currentBug.transform.parent = null;
        currentBug.Actor.StartMoving();
        PathController path = GameObject.Find("Bugs/StartPath").GetComponent<PathController>();
        yield return StartCoroutine(currentBug.transform.MovePath(path.Path(-50f), 1.5f));

        // Change to actvity
        DontDestroyOnLoad(GameObject.Find("/AdventureEntryTile"));
        DontDestroyOnLoad(currentBug.gameObject);

        BugMazing.Adventure = AdventureDialog.Adventure;

        LoaderController.Loader.ShowMini();
        // Each case loads the scene named after its activity.
        switch(activity)
        {
            case ActivityEnum.Adventure:         LoaderController.Loader.LoadLevel("Adventure"); break;
            case ActivityEnum.ColorMaze:         LoaderController.Loader.LoadLevel("ColorMaze"); break;
            case ActivityEnum.LetterMaze:        LoaderController.Loader.LoadLevel("LetterMaze"); break;
            case ActivityEnum.NumberMaze:        LoaderController.Loader.LoadLevel("NumberMaze"); break;
            case ActivityEnum.TraceMaze:         LoaderController.Loader.LoadLevel("TraceMaze"); break;
        }
    }

    /// <summary>
    /// Moves the camera toward the bug at most 1024 units a second without overshooting: at 60
    /// frames a second a step is about 17 units, and a bug 10 units away is reached in one step. It
    /// keeps its own position copy, starting from the camera's, and has no exit, so it runs every
    /// frame until this controller's coroutines stop.
    /// </summary>
    IEnumerator activitySoftTrack(Transform bug)
    {
        // Soft track bug to minimize stuttering on other side
        Vector3 cameraPosition = cameraController.transform.position;
        while (true)
        {
            Vector3 bugPosition = bug.position;
            Vector3 offset = bugPosition - cameraPosition;
            Vector3 direction = offset.normalized;
            float distance = offset.magnitude;
            float distanceToMove = 1024f * Time.deltaTime;
            if (distanceToMove > distance)
            {
                distanceToMove = distance;
            }
            Vector3 move = direction * distanceToMove;

            cameraPosition += move;
            cameraController.SetPosition(cameraPosition);
            yield return null;
        }
    }

    /// <summary>
    /// Calling it while the view is already open closes the view instead. Otherwise it shows Loot,
    /// enters changing mode and slides the camera, keeping x, to half a camera height above
    /// BackgroundBottom; with a Height of 1536 that is 768 above. Touches are off during the
    /// one-second move.
    /// </summary>
    IEnumerator changeBugOpen()
    {
        if (isChangingBug)
        {
            StartCoroutine(changeBugClose());
            yield break;
        }

        Loot.gameObject.SetActive(true);
        Transform bottomTransform = GameObject.Find("AdventureEntryTile/BackgroundBottom").transform;
        IsEnabled = false;
        isChangingBug = true;
        Vector3 startPosition = cameraController.transform.position;
        Vector3 endPosition = bottomTransform.position;
        endPosition.x = startPosition.x;
        endPosition.y += cameraController.Height * 0.5f;
        yield return StartCoroutine(cameraController.MoveTo(endPosition, 1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        IsEnabled = true;
    }

    /// <summary>
    /// Reverses changeBugOpen: it leaves changing mode at once, slides the camera to 768 above
    /// BackgroundMap while keeping x, and hides Loot only after the move ends.
    /// </summary>
    IEnumerator changeBugClose()
    {
        Transform mapTransform = GameObject.Find("AdventureEntryTile/BackgroundMap").transform;
        IsEnabled = false;
        isChangingBug = false;
        Vector3 startPosition = cameraController.transform.position;
        Vector3 endPosition = mapTransform.position;
        endPosition.x = startPosition.x;
        endPosition.y += 768;
        yield return StartCoroutine(cameraController.MoveTo(endPosition, 1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        Loot.gameObject.SetActive(false);
        IsEnabled = true;
    }

    /// <summary>
    /// Ignored outside changing mode, and picking the current bug just closes the view.
    /// </summary>
    IEnumerator changeBugSwap(BugTouchController swapController)
    {
        if (!isChangingBug)
        {
            yield break;
        }
        if (swapController == currentBug)
        {
            StartCoroutine(changeBugClose());
            yield break;
        }
        IsEnabled = false;

        Transform currentParkTransform = GameObject.Find("Bugs/CurrentBugParkPoint").transform;
        Vector3 startPosition = swapController.transform.position;
        Vector3 currentParkPosition = currentParkTransform.position;
        
        // Seven control points: the start, a point 150 units out along the new bug's heading plus
        // 90 degrees, the midpoint, a point 250 units back from the park point's heading, and the
        // park point, with the two ends each repeated.
        Vector3[] loadPath = new Vector3[7];
        loadPath[0] = startPosition;
        loadPath[1] = loadPath[0];
        loadPath[2] = startPosition
                + PathController.ProjectedOffset(swapController.transform.eulerAngles.z + 90f, 150f);
        loadPath[3] = (startPosition + currentParkPosition) * 0.5f;
        loadPath[4] = currentParkPosition
                - PathController.ProjectedOffset(currentParkTransform.eulerAngles.z, 250f);
        loadPath[5] = currentParkPosition;
        loadPath[6] = loadPath[5];
        loadPath = PathController.EqualizeBezierPath(loadPath, 25f);

        // The outgoing bug's later spot is the menu collider named after it; without one, it goes
        // to the origin.
        Vector3 returningParkPoint = Vector3.zero;
        Vector3 returningParkRotation = Vector3.zero;
        foreach (Collider menuCollider in MenuColliders)
        {
            if (menuCollider.name.StartsWith(currentBug.name))
            {
                returningParkPoint = menuCollider.transform.position;
                returningParkRotation = menuCollider.transform.eulerAngles;
                break;
            }
        }

        // Update to new bug
        ProfileManagerExtensions.ProfileLastBugUsedSet(swapController.gameObject.name);
        StartCoroutine(NarrationController.Manager.HeroSelected(0f));
        currentBug.Actor.StartMoving();
        PathController exitPath = GameObject.Find("Bugs/ChangePathReturn").GetComponent<PathController>();
        StartCoroutine(currentBug.transform.MovePath(exitPath.Path(-50f), 1.5f)); // Move bug off screen
        swapController.Actor.StartMoving();
        // The new bug moves at 650 units a second, so a 1300-unit path takes 2 seconds, while the
        // old bug's exit runs alongside for 1.5 seconds.
        float loadDuration = PathController.PathLength(loadPath) / 650f;
        yield return StartCoroutine(swapController.transform.MovePath(loadPath, loadDuration));
        currentBug.Actor.StopMoving();
        swapController.Actor.StopMoving();

        // The old bug is moved back to its menu spot only after the camera has left the changing
        // view, and currentBug changes after that.
        yield return StartCoroutine(changeBugClose());

        currentBug.transform.position = returningParkPoint;
        currentBug.transform.eulerAngles = returningParkRotation;

        currentBug = swapController;

        IsEnabled = true;
        swapController.Actor.RespondIntroduction();
        yield break;
    }
}
