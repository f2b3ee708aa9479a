/*
 * Builds a maze tile whose exit gate opens when the player steps on a floor switch placed off the
 * solution path. OnTileBuild places the switch, creates the gate, subscribes to their events, and
 * puts copies of the switch on the gate sign and the entry sign. OnTileStart disables the
 * transition. Triggering the switch runs openGate, which pans the camera to the gate, opens it,
 * and pans back. Until the switch is triggered, approaching the gate sign below platinum pans the
 * camera to the switch, and help leads to it.
 */
using UnityEngine;
using System.Collections;

public class AdventureMazeSwitchTileController : AdventureMazeTileController {
	
	public GameObject[] GatePrefabs;
	public GameObject FloorSwitchPrefab;
	public AdventureSignController Sign;
	
	AdventureSwitchController switchController;
	AdventureGateController gateController;
	
	MazeGenerator.CellPosition switchCellPosition;
	
	public static TileMetaDataStruct MetaData {
		get {
			return new TileMetaDataStruct(TileIdEnum.MazeSwitchTileId, TileIdEnum.MazeTileId, 1, LevelEnum.CopperLevel, false, true, true, null);
		}		
	}

	protected override void OnTileBuild() {
		
		base.OnTileBuild();
		
		switchCellPosition = mazeController.Maze.RandomNonsolutionCellPosition();
		// Above the copper level, the random cell is replaced by a distant non-solution cell.
		if (gameController.Adventure.Level > LevelEnum.CopperLevel) {
			switchCellPosition = MazeFactory.FindDistantNonsolutionCell(mazeController.Maze);
		}
		
		GameObject switchObject = Instantiate(FloorSwitchPrefab) as GameObject;
		switchObject.transform.parent = base.transform;
		// The switch is parented to the tile and placed in local coordinates, 25 units toward
		// negative z from the cell position.
		switchObject.transform.localPosition = mazeController.PositionOfCellLocal(switchCellPosition.x, switchCellPosition.y) + new Vector3(0.0f, 0.0f, -25.0f);
		
		switchController = switchObject.GetComponent<AdventureSwitchController>();
		switchController.OnSwitched += new System.Action<AdventureSwitchController>(OnSwitched);
		
		// create gate inside transition // facing toward entrance
		GameObject prefab = GatePrefabs[Random.Range(0, GatePrefabs.Length)];
		GameObject gateObject = Instantiate(prefab) as GameObject;
		addGateToTransition(gateObject.transform);
		
		gateController = gateObject.GetComponent<AdventureGateController>();
		gateController.OnSignApproached += new System.Action<AdventureSignController>(GateSignApproached);
		gateController.OnOpened += new System.Action(GateOpened);
		
		// display items for sign
		GameObject signSwitchObject = Instantiate(switchObject) as GameObject;
		gateController.SignDisplayItem = signSwitchObject;
		
		GameObject entrySwitchObject = Instantiate(switchObject) as GameObject;
		Sign.DisplayItem = entrySwitchObject;
		PlaceEntrySign(Sign, CellPosition(EntryPosition), CellAt(EntryPosition), EntrySide);
	}
	
	protected override IEnumerator OnTileStart() {
		
		yield return StartCoroutine(base.OnTileStart());
		
		// This runs after the base start finishes, so the transition stays disabled until openGate
		// or GateOpened enables it again.
		transitionController.IsEnabled = false;
	}
	
	void OnSwitched(AdventureSwitchController switchController) {
		
		gameController.AudioManager.Play("Right");
		StartCoroutine(NarrationController.Manager.GoodJob(1.25f));
		
		// The narration and openGate are started together, so the voice line overlaps the camera
		// pan.
		StartCoroutine(openGate());
	}
	
	IEnumerator openGate() {
		
		gameController.IsEnabled = false;
		gameController.IsTracking = false;
		
		Vector3 startPosition = cameraController.transform.position;
		Vector3 endPosition = cameraController.ConstrainPosition(gateController.transform.position);
		float distance = (startPosition - endPosition).magnitude;
		// The pan time grows with distance. For example, a 600-unit pan at a speed of 300 takes 2
		// seconds, and the return trip uses the same duration.
		float duration = distance / kCameraPanSpeed; 
		yield return StartCoroutine(cameraController.MoveTo(endPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		
		yield return new WaitForSeconds(0.5f);
		
		// The transition is enabled before the gate finishes opening, so it does not wait for the
		// OnOpened event.
		transitionController.IsEnabled = true;
		yield return StartCoroutine(gateController.Open(false));
		
		yield return new WaitForSeconds(0.5f);
		// The camera returns to where it started, and only then are input and tracking restored.
		yield return StartCoroutine(cameraController.MoveTo(startPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
		
		gameController.IsEnabled = true;
		gameController.IsTracking = true;
	}
	
	public override IEnumerator ShowHelp() {
		
		// direct player to the button
		if (!switchController.IsSwitched) {
			Vector2 endCell = CellForWorldPosition(switchController.transform.position);
			yield return StartCoroutine(HelperPathShowTo(endCell));
		}
		// direct player to the exit
		else {
			yield return StartCoroutine(HelperPathShowTo(exitPosition));
		}
	}
	
	public void GateSignApproached(AdventureSignController signController) {
		// The camera hint runs only while the switch is still untriggered and the level is below
		// platinum.
		if (!switchController.IsSwitched && gameController.Adventure.Level < LevelEnum.PlatinumLevel) {
			StartCoroutine(locateSwitch());
		}
	}
	
	public void GateOpened() {
		transitionController.IsEnabled = true;
	}
	
	IEnumerator locateSwitch() {
		
		gameController.IsEnabled = false;
		gameController.IsTracking = false;
		
		// Input and camera tracking stay off through the two-second pause and the pan to the
		// switch and back.
		yield return new WaitForSeconds(2.0f);
		
		Vector3 endPosition = cameraController.ConstrainPosition(switchController.transform.position);
		yield return StartCoroutine(HelperPanAndReturn(endPosition));
		
		gameController.IsEnabled = true;
		gameController.IsTracking = true;
	}
}
