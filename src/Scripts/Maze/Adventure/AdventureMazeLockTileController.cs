/*
 * Builds a maze tile whose exit gate is paired with a key placed off the solution path.
 * OnTileBuild creates the gate and the key, subscribes to their events, and puts copies of the key
 * on the gate sign and the entry sign. OnTileStart disables the transition until the gate reports
 * that it has opened. Acquiring the key sets hasKey, which stops the camera hint at the gate sign
 * and moves help from the key to the end of the maze.
 */
using UnityEngine;
using System.Collections;

public class AdventureMazeLockTileController : AdventureMazeTileController {
	
	public GameObject[] GatePrefabs;
	public GameObject KeyPrefab;
	public AdventureSignController Sign;
	
	bool hasKey;
	
	AdventureGateController gate;
	AdventureGateKeyController key;
	
	public static TileMetaDataStruct MetaData {
		get {
			return new TileMetaDataStruct(TileIdEnum.MazeLockTileId, TileIdEnum.MazeTileId, 1, LevelEnum.CopperLevel, false, true, true, null);
		}		
	}

	protected override void OnTileBuild() {
		
		base.OnTileBuild();
		
		// create gate inside transition // facing toward entrance
		GameObject prefab = GatePrefabs[Random.Range(0, GatePrefabs.Length)];
		GameObject gateObject = Instantiate(prefab) as GameObject;
		addGateToTransition(gateObject.transform);
		
		gate = gateObject.GetComponent<AdventureGateController>();
		gate.OnSignApproached += new System.Action<AdventureSignController>(GateSignApproached);
		gate.OnOpened += new System.Action(GateOpened);
		
		// key
		GameObject keyObject = Instantiate(KeyPrefab) as GameObject;
		key = keyObject.GetComponent<AdventureGateKeyController>();
		key.OnAcquire += new System.Action(KeyAcquired);
		
		// random cell, not entrance
		MazeGenerator.CellPosition keyCell = mazeController.Maze.RandomNonsolutionCellPosition();
		// Above the copper level, the random cell is replaced by a distant non-solution cell.
		if (gameController.Adventure.Level > LevelEnum.CopperLevel) {
			keyCell = MazeFactory.FindDistantNonsolutionCell(mazeController.Maze);
		}
		// Local coordinates are used because the key is parented to the tile just below.
		Vector3 keyPosition = CellPositionLocal(keyCell.x, keyCell.y);
		keyPosition.z = -60.0f;
		keyObject.transform.parent = base.transform;
		keyObject.transform.localPosition = keyPosition;
		
		// display items for sign
		GameObject signKeyObject = Instantiate(keyObject) as GameObject;
		signKeyObject.GetComponent<AdventureGateKeyController>().Shape = key.Shape;
		gate.SignDisplayItem = signKeyObject;
		
		GameObject entryKeyObject = Instantiate(keyObject) as GameObject;
		entryKeyObject.GetComponent<AdventureGateKeyController>().Shape = key.Shape;
		Sign.DisplayItem = entryKeyObject;
		PlaceEntrySign(Sign, CellPosition(EntryPosition), CellAt(EntryPosition), EntrySide);
	}
	
	protected override IEnumerator OnTileStart() {
		
		yield return StartCoroutine(base.OnTileStart());
		
		transitionController.IsEnabled = false;
	}

	void KeyAcquired() {
		
		hasKey = true;
		StartCoroutine(NarrationController.Manager.GoodJob(1.75f));
		// Once the key is held, the gate sign is disabled and any help path that was leading to
		// the key is hidden.
		gate.Sign.IsEnabled = false;
		HelperPathHide();
	}
	
	public void GateSignApproached(AdventureSignController signController) {
		// The camera hint runs only while the key is still missing and the level is below
		// platinum.
		if (!hasKey && gameController.Adventure.Level < LevelEnum.PlatinumLevel) {
			StartCoroutine(locateKey());
		}
	}
	
	IEnumerator locateKey() {
		
		gameController.IsEnabled = false;
		gameController.IsTracking = false;
		
		// Input and camera tracking stay off through the two-second pause and the pan to the key
		// and back.
		yield return new WaitForSeconds(2.0f);
		
		Vector3 endPosition = cameraController.ConstrainPosition(key.transform.position);
		yield return StartCoroutine(HelperPanAndReturn(endPosition));
		
		gameController.IsEnabled = true;
		gameController.IsTracking = true;
	}
	
	public void GateOpened() {
		transitionController.IsEnabled = true;
	}

	public override IEnumerator ShowHelp() {
		
		Vector2 endCell = CellForWorldPosition(key.transform.position);
		// Help leads to the key's cell by default, and to the solution's end cell once the key is
		// held.
		if (hasKey) {
			endCell = new Vector2((float)mazeController.Maze.Solution.EndCellPosition.x, (float)mazeController.Maze.Solution.EndCellPosition.y);
		}
		yield return StartCoroutine(HelperPathShowTo(endCell));
	}
}
