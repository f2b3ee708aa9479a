/*
 * Runs an introduction scene apart from normal play; Awake parks the controller far out along x at
 * -10000, and the empty Start leaves every tile unbuilt until a caller acts. PrepareIntroduction
 * must run before IntroduceAdventure: it creates the finish tile and a copy of the bug under this
 * transform, builds and pre-starts that tile, and leaves it in tileCurrent, which
 * IntroduceAdventure then plays. Advance instead builds whatever tile FindObjectOfType returns and
 * starts it.
 */
using UnityEngine;
using System.Collections;

public class AdventureIntroductionGameController : AdventureGameController 
{
    public Camera ViewCamera;
    public GameObject FinishTilePrefab;

    // Unity's event method
    //
    public void Awake()
    {
        base.Awake();
        this.transform.position = new Vector3(-10000.0f, 0f, 0f);
    }

    // base class overrides
    //
    protected override void initialize()
    {
        base.initialize();
        // The camera controller comes from the assigned ViewCamera and is initialized only after
        // the base initialization has run.
        cameraController = ViewCamera.GetComponent<CameraController>();
        cameraController.InitializeCamera();
    }

    private AdventureTileController testTile
    {
        get
        {
            // Every read of this property searches the scene again and rebuilds the tile it finds,
            // with a fixed south entry, a west exit and entry cell (2, 0).
            AdventureTileController tileController = FindObjectOfType<AdventureTileController>();
            tileController.GameController = this;
            tileController.EntrySide = TileSideEnum.SouthSide;
            tileController.ExitSide = TileSideEnum.WestSide;
            tileController.EntryPosition = new TilePositionStruct(2, 0);
            tileController.Build();
            return tileController;
        }
    }
    private AdventureTransitionController entryTransition
    {
        get
        {
            AdventureTransitionController transition = FindObjectOfType<AdventureTransitionController>();
            if (transition != null)
            {
                transition.GameController = this;
            }
            return transition;
        }
    }
    protected override IEnumerator Start()
    {
        // This yields nothing, so no tile is prepared automatically.
        yield break;
    }
    public override IEnumerator Advance()
    {
        // Input is off through the camera move and tile start, and comes back only after TileStart
        // finishes.
        IsEnabled = false;
        AdventureTileController nextTile = testTile;
        yield return StartCoroutine(nextTile.ConstrainCamera(true));
        yield return StartCoroutine(nextTile.TilePreStart());
        tileCurrent = nextTile;
        yield return StartCoroutine(nextTile.TileStart());
        IsEnabled = true;
    }

    // state methods
    //
    public IEnumerator PrepareIntroduction(Adventure adventure, GameObject currentBug)
    {
        IsEnabled = false;

        GameObject tileObject = Instantiate(FinishTilePrefab) as GameObject;
        tileObject.transform.parent = this.transform;
        tileObject.transform.localPosition = Vector3.zero;

        //
        // Configure the camera and add the encoded tile
        //
        ViewCamera.gameObject.SetActive(true);
        ViewCamera.enabled = true;

        // The tile controller is looked up under this transform, where the prefab instance was
        // just parented.
        tileCurrent = this.transform.GetComponentInChildren<AdventureTileController>();
        tileCurrent.GameController = this;

        //
        // Configure the new level, and initialize the bug
        //
        GameObject bugCopy = Instantiate(currentBug) as GameObject;
        bugCopy.SetActive(true);
        bugCopy.transform.parent = this.transform;
        // The bug copy sits at local (1024, 768) with z -50.
        bugCopy.transform.localPosition = new Vector3(1024f, 768f, -50);
        Bug = bugCopy.GetComponent<BugTouchController>();
        tileCurrent.Build();
        yield return StartCoroutine(tileCurrent.TilePreStart());
        yield return StartCoroutine(tileCurrent.PrepareIntroduction());
        
        // This updates the parallax layers for the new camera setup before the coroutine yields a
        // frame.
        ViewCamera.GetComponent<ParallaxManager>().ForceUpdate();
        yield return null;

    }

    public IEnumerator IntroduceAdventure(Adventure adventure, GameObject currentBug)
    {
        yield return StartCoroutine(tileCurrent.PlayIntroduction());
    }

}
