using System;
using UnityEngine;
using System.Collections;

// Letter mazes re-use much of the Adventure infrastructure (tiles, camera sizing, moving the Bug, etc.), but
// since the tiles are generated procedurally instead of using an Adventure definition file, we're simpler - 
// only report the "current" tile back to the user on GUI screens, and we only allow the user to view one tile
// at a time
public class LetterMazeGameController : AdventureGameController
{
    public IntroductionDialogController IntroductionDialog;

    /// <summary>
    /// Grid coordinates of the next tile to be built. tileBuild moves them one step along each
    /// tile's exit side after placing that tile.
    /// </summary>
    private int tilePositionX = 0;
    private int tilePositionY = 0;


    #region Unity Messages

    protected override void initialize ()
    {
        GameObject cameraObject = GameObject.Find("UI Camera");
        if (cameraObject != null)
        {
           uiCamera = cameraObject.camera;
        }

        // Initialize the scene according to some found content
        GameObject foundBug = GameObject.Find("Bug");
        AdventureTileController foundTile = FindObjectOfType<AdventureTileController>();
        bool hasSceneContent = false;
        // Scene content is used only in the LetterMaze level, and only when both a Bug and a tile
        // are already present.
        if (Application.loadedLevelName == "LetterMaze" && foundBug != null && foundTile != null)
        {
           hasSceneContent = true;
        }

        if (hasSceneContent)
        {
           // Any Bug assigned earlier is destroyed so that only the scene's Bug stays active.
           if (Bug != null)
           {
              Destroy(Bug.gameObject);
           }
           Bug = foundBug.GetComponent<BugTouchController>();
           Bug.UpdateCamera();
           tileCurrent = foundTile;
           tileCurrent.GameController = this;
           tileCurrent.UpdateCamera();
           StartCoroutine(tileCurrent.ConstrainCamera(true));
           cameraController.SetPosition(Bug.transform.position);
        }

        if (Bug != null)
        {
           Bug.gameObject.SetActive(true);
        }
        
        // Get our controls, if any
        Explore = FindObjectOfType<AdventureExploreController>();
        Help = FindObjectOfType<AdventureHelpController>();
        Pause = FindObjectOfType<PauseController>();
        
        GameObject p = GameObject.Find("UI Camera/Pause");
        if(p != null)
        {
           pauseCollider = p.collider;
        }
        
        GameObject e = GameObject.Find("UI Camera/Explore");
        
        if(e != null)
        {
           exploreCollider = e.collider;
        }

        GameObject h = GameObject.Find("UI Camera/Help");
        
        if(h != null)
        {
           helpCollider = h.collider;
        }
        
        // Find the global audio manager
        AudioManager=Camera.main.GetComponentInChildren<AudioManager>();
        
        if (Bug != null)
            Bug.GameController = this;
        
        // Initial adventure positions, etc.
        if (BugMazing.Adventure != null) 
        {
            this.adventure = BugMazing.Adventure;
        }
        else
        {
            this.adventure = AdventureFactory.CreateAdventure(ActivityEnum.LetterMaze,LevelEnum.GoldLevel);
        }
     
        // Parse out the localization for the letters taken out of the
        // language tables
        String letterFormat = Localization.LocalizedString("VoiceOverLetterFormat");
        // Without a voice-over format, no letter sounds are loaded.
        if (letterFormat != null)
        {
            String alphabet = Localization.LocalizedString("ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            for (Int32 i=0; i < alphabet.Length; i++) 
            {
                Char c = alphabet[i];
                String assetPath = Localization.LocalizedResource(String.Format(letterFormat,c));
                // Sounds are keyed by the upper-case letter, whatever case the localized alphabet
                // uses.
                AudioManager.LoadResource(c.ToString().ToUpper(), assetPath);       
            }
        }
    }
    
 
    protected override void Awake()
    {   
        base.Awake();
    }
    #endregion
    
    
    #region Base Overrides
    
    public override IEnumerator Advance()
    {
        // The index is advanced before building, so tileBuild receives the index of the tile being
        // entered.
        tileCurrentIndex++;
        IsEnabled = false;
        IsTracking = true;
        Bug.IsEnabled = true;
        LoaderController.Loader.ShowMini();
        // Yielding one frame lets the mini loader appear before the tile is built.
        yield return null;
        
        // Build the next tile...
        AdventureTileController nextTile = this.tileBuild(tileCurrentIndex);
        
        ((LetterMazeTileController)nextTile).IntroductionDialog = IntroductionDialog;
       
        if (tileCurrent != null)
        {
            // Tracking is suspended while the camera constraint spans both tiles, so the camera is
            // not pulled back to the Bug mid-change.
            IsTracking = false;            
            yield return StartCoroutine(this.ExpandCameraConstraint(tileCurrent, nextTile));
            IsTracking = true;
            
            // Allow the next tile to move into position.  Will not really move anything -
            // we're using initial opacity and preserving transition approach to fade tiles into
            // alignment
            yield return StartCoroutine(nextTile.TilePreStart());
            
            // Start the animation on the current tile that removes it.
            yield return StartCoroutine(tileCurrent.Transition());
            
            // Join the next tile's transition controllers - they're going to be doing the same
            // thing, so no sense in having them both run
            nextTile.PreserveEntryTransition(tileCurrent.TransitionController);
            
            // We have to ram the camera right here to the size of the new tile to 
            // lose the "hole" frame around the entry border as soon as we make
            // the exit border opaque.   Once the constrain changes, then we can
            // put it back to the normal size
            IsTracking = false;
            // Constraining without the initial flag snaps the camera to the new tile's size, which
            // removes the frame around the entry border.
            yield return StartCoroutine(nextTile.ConstrainCamera(false));
            IsTracking = true;
            
            //  Get rid of the current tile.
            Destroy(tileCurrent.gameObject);
        }
        else
        {
           // This is the initial tile and there isn't a current tile, so we
           // will just put the camera into starting position and have the nextTile 
           // perform its start animations
            yield return StartCoroutine(nextTile.ConstrainCamera(true));
            yield return StartCoroutine(nextTile.TilePreStart());
        }
          
        // We're on our way, update pointers
        tileCurrent = nextTile;

        // Show all the gameboard controls
        if (this.Pause != null && ! this.Pause.IsVisible) 
        {
            if (this.Pause != null)
                StartCoroutine(this.Pause.Show ());
                
            if (this.Explore != null)
                StartCoroutine(this.Explore.Show ());
                
            if (this.Help != null)
                StartCoroutine(this.Help.Show ()); 
        }
        
        LoaderController.Loader.HideMini();
 
        // Start the next tile
        yield return StartCoroutine(nextTile.TileStart());
       
        // Garbage collect
        Resources.UnloadUnusedAssets();
        
        // Input is re-enabled only after the new tile's start sequence has finished.
        IsEnabled = true;
    }
    
    #endregion
    
    #region "Private Methods"
    
  protected override AdventureTileController tileBuild(int index)
   {
      // Load tile prefab from resources and instantiate it
      GameObject g = Instantiate(Resources.Load ("LetterMazeTile")) as GameObject;
      g.SetActive(true);
      Transform t = g.transform;
      
      LetterMazeTileController tc = g.GetComponent<LetterMazeTileController>();
      
      tc.GameController = this;
      tc.TileIndex = index;
      t.parent = this.transform;
      tc.MazeType = adventure.Tiles[index].MetaData.Tag;
      tc.ConfigureAnswers();
      
      // Configure the tile generator to generate the type of maze in question.  The base class expects
      // us to store configuration data in the adventure itself, so we'll take the data out of the 
      // adventure definition since we're not using the adventure's built-in recognition system for defined
      // tiles (we're using the random maze generator from the MazeFactor).
      
       // To ensure the tile is placed in the right position, we
      // have to ask the Controller to generate all halls, walls, etc. first because
      // the position depends on the size of the generated maze.
      TileSideEnum e = adventure.Tiles[index].EntrySide;
      TilePositionStruct p = adventure.StartPosition;
      
      if (index > 0) 
      {
         // Later tiles enter where the previous tile exits, so this needs tileCurrent set. Only
         // the first tile uses the adventure's start position.
         p = AdventureTileController.CalculateEntryPosition(tc, e, tileCurrent.ExitPosition);
      } 
      
      TileSideEnum o = adventure.Tiles[index].ExitSide;
      tc.EntrySide = e;
      tc.EntryPosition = p;
      tc.ExitSide = o;
      
      // Build must run before positioning, because SizeWidth, SizeHeight and the cell sizes below
      // depend on the generated maze.
      tc.Build();
      
      // Use the first tiles to initially position the offset
      // of the edge of the game board at the x,y coordinate.
      if (index == 0 && tileCurrent != null) 
      {
         // This anchors the board edge to the previous tile's transition. For example, with x
         // 1000, CellWidth 64 and entry X 3, x becomes 1000 + 256 - 192 = 1064.
         offsetPosition = tileCurrent.TransitionController.transform.position;
         offsetPosition.x += 256f;
         offsetPosition.x -= (tc.CellWidth*tc.EntryPosition.X);
         // The extra 0.5 lines the offset up with the middle of the entry cell's row.
         offsetPosition.y -= (tc.CellHeight*(tc.EntryPosition.Y + 0.5f));
         offsetPosition.z = 0;
      }

      Vector3 vector = offsetPosition;
      // Each grid step moves by the tile size plus a 512-unit gap. For example, with SizeWidth
      // 1024 and tilePositionX 2, the tile sits 3072 units right of offsetPosition.
      vector.x += ((tc.SizeWidth + 512f)* tilePositionX);
      vector.y += ((tc.SizeHeight + 512f)* tilePositionY);
      t.position = vector;
      
      // Reposition the camera and gamepiece on start
      if (index == 0 && tileCurrent == null) 
      {
         Vector3 vector2 = tc.CellPosition(tc.EntryPosition.X, tc.EntryPosition.Y);
         // The Bug keeps the cell's x and y but always gets z -50, not the tile's depth.
         vector2.z = -50;
         Bug.transform.position = vector2;
      }

      // The exit position is recorded here so the following tile can work out its entry from it.
      tileCurrentExitPosition = tc.ExitPosition;
      AssetGPULoader l = AssetGPULoader.Loader;
       if (l != null)
      {
          l.PreLoadObject(tc.gameObject);
      }

      // This runs after the tile has been positioned, so the step only affects the next tile. Any
      // other exit side keeps the next tile in the same grid cell.
      switch (o)
      {
         case TileSideEnum.EastSide:
            tilePositionX++;
            break;
         case TileSideEnum.WestSide:
            tilePositionX--;
            break;
         case TileSideEnum.NorthSide:
            tilePositionY++;
            break;
         case TileSideEnum.SouthSide:
            tilePositionY--;
            break;
         default:
            break;
      }
        
         
      return tc;
   }
 
 
    #endregion
}
