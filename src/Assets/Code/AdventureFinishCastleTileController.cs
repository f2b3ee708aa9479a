/*
 * Builds the last tile of an adventure. Before building it instantiates one castle prefab chosen
 * by level, parents it under the Content child and takes the castle's environment objects. On
 * build it rotates the content to face the entry side and adds maze walls around the way in to the
 * castle. Introduction and help hand off to the castle, or to a path shown to the castle's entry
 * cell.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class AdventureFinishCastleTileController : AdventureTileEmptyController {
  public GameObject[] CastlePrefabs;

  private FinishCastleCastleController castleController;
  private TilePositionStruct castleEntryCellPosition;

  public static TileMetaDataStruct MetaData {
    get { return new TileMetaDataStruct(TileIdEnum.FinishCastleTileId, 
                                        TileIdEnum.FinishCastleTileId,
                                        1,
                                        LevelEnum.NONE,
                                        true,
                                        true,
                                        false,
                                        null); }
  }

  public FinishCastleCastleController Castle { get { return castleController; } }

  public bool IsCoinAward {
    // True when the level mapped from the adventure's activity is below the adventure's level,
    // compared as enum integers.
    get { return (int)BugMazing.ActivityLevel(gameController.Adventure.Activity) < (int)gameController.Adventure.Level; }
  }

  protected override void OnTilePreBuild() {
    base.OnTilePreBuild();

    Transform contentTransform = transform.FindChild("Content");

    // The castle is created once; later pre-builds reuse it and only re-parent and reset it.
    if (castleController == null) {
      // select the prefab based on current level
      int index = Mathf.Clamp((int)gameController.Adventure.Level - 1, 0, CastlePrefabs.Length - 1);
      GameObject castlePrefab = CastlePrefabs[index];

      GameObject castleGameObject = Instantiate(castlePrefab) as GameObject;
      castleController = castleGameObject.GetComponent<FinishCastleCastleController>();
    }

    castleController.transform.parent = contentTransform;
    castleController.transform.localPosition = Vector3.zero;
    castleController.transform.localEulerAngles = Vector3.zero;
    castleController.TileController = this;
    castleController.ParallaxManager = gameController.CameraController.GetComponent<ParallaxManager>();

    // The tile's environment references are replaced by the castle's own.
    EnvironmentDesert = castleController.EnvironmentDesert;
    EnvironmentForest = castleController.EnvironmentForest;
    EnvironmentGarden = castleController.EnvironmentGarden;
    EnvironmentPraire = castleController.EnvironmentPraire;

    castleController.PrepareFinish();
  }

  protected override void OnTileBuild() {
    base.OnTileBuild();

    castleController.GameController = gameController;

    Transform contentTransform = transform.FindChild("Content");

    // Rotates the content toward the entry side and records the cell the help path leads to; an
    // unknown side is handled like the west side.
    switch (EntrySide) {
    case TileSideEnum.EastSide:
      contentTransform.localEulerAngles = new Vector3(0, 0, 0);
      castleEntryCellPosition = new TilePositionStruct(4, 2);
      break;
      
    case TileSideEnum.WestSide:
      contentTransform.localEulerAngles = new Vector3(0, 0, 180);
      castleEntryCellPosition = new TilePositionStruct(1, 2);
      break;
      
    case TileSideEnum.NorthSide:
      contentTransform.localEulerAngles = new Vector3(0, 0, 90);
      castleEntryCellPosition = new TilePositionStruct(2, 3);
      break;
      
    case TileSideEnum.SouthSide:
      contentTransform.localEulerAngles = new Vector3(0, 0, -90);
      castleEntryCellPosition = new TilePositionStruct(2, 1);
      break;
      
    case TileSideEnum.UnknownSide:
      contentTransform.localEulerAngles = new Vector3(0, 0, 180);
      castleEntryCellPosition = new TilePositionStruct(1, 2);
      break;
    }

    MazeGenerator.Maze mazeModel = mazeController.Maze;

    // North and south entries wall along indices 1 and 3 in one direction, east and west entries
    // along the other axis. Each second loop skips the first and last index, and cell (2, 2) gets
    // two opposite walls.
    switch (EntrySide) {
    case TileSideEnum.NorthSide:
    case TileSideEnum.SouthSide:
      for (int i = 0; i < mazeModel.Height; i++) {
        mazeModel.AddWall(1, i, MazeGenerator.kNorthWall);
        mazeModel.AddWall(3, i, MazeGenerator.kNorthWall);
      }

      for (int i = 1; i < mazeModel.Height - 1; i++) {
        mazeModel.AddWall(1, i, MazeGenerator.kEastWall);
        mazeModel.AddWall(3, i, MazeGenerator.kWestWall);
      }

      mazeModel.AddWall(2, 2, MazeGenerator.kNorthWall);
      mazeModel.AddWall(2, 2, MazeGenerator.kSouthWall);
      break;

    case TileSideEnum.EastSide:
    case TileSideEnum.WestSide:
      for (int i = 0; i < mazeModel.Width; i++) {
        mazeModel.AddWall(i, 1, MazeGenerator.kEastWall);
        mazeModel.AddWall(i, 3, MazeGenerator.kEastWall);
      }

      for (int i = 1; i < mazeModel.Width - 1; i++) {
        mazeModel.AddWall(i, 1, MazeGenerator.kNorthWall);
        mazeModel.AddWall(i, 3, MazeGenerator.kSouthWall);
      }

      mazeModel.AddWall(2, 2, MazeGenerator.kEastWall);
      mazeModel.AddWall(2, 2, MazeGenerator.kWestWall);
      break;
    }

    ShadowLayerRemove();
  }

  protected override IEnumerator OnTileStart() {
    base.OnTileStart();

    // Arrival narration plays only when the game is enabled and a coin is awarded.
    if (GameController.IsEnabled && IsCoinAward) {
      StartCoroutine(NarrationController.Manager.AdventureArrived(0.1f));
    }

    yield break;
  }

  public override IEnumerator PrepareIntroduction() {
    // Waits until the castle has prepared its own introduction.
    yield return StartCoroutine(castleController.PrepareIntroduction());
  }

  public override IEnumerator PlayIntroduction() {
    // destroy the EnvironmentSounds because they are ambient
    // and fade in very far apart
    Transform environmentSoundsTransform = transform.FindChild("EnvironmentSounds");

    if (environmentSoundsTransform != null) {
      Destroy(environmentSoundsTransform.gameObject);
    }

    yield return StartCoroutine(castleController.PlayIntroduction());
  }

  public override IEnumerator ShowHelp() {
    // Relies on castleEntryCellPosition, which OnTileBuild sets, so the tile must be built before
    // help is shown.
    yield return StartCoroutine(HelperPathShowTo(castleEntryCellPosition));
  }
}
