/*
 * Sets up a maze tile where the mother stands at the exit and her baby is placed in a cell off the
 * solution path, with a gate placed in the exit transition. OnTileBuild positions and turns both
 * actors and creates the gate, and OnTileStart then disables the transition. BabyReturned plays
 * the reunion and opens the gate, whose OnOpened event re-enables the transition through
 * GateOpened. ShowHelp points the player to the baby or to the exit, depending on the baby's
 * state.
 */
using UnityEngine;
using System.Collections;

public class AdventureMazeBabyTileController : AdventureMazeTileController {

	public GameObject[] GatePrefabs;
	public AdventureMazeBabyMotherController Mother;
	public AdventureMazeBabyBabyController Baby;

	AdventureGateController gateController;

	public static TileMetaDataStruct MetaData {
		get {
			return new TileMetaDataStruct(TileIdEnum.MazeBabyTileId, TileIdEnum.MazeTileId, 1, LevelEnum.CopperLevel, false, true, true, null);
		}		
	}
	
	protected override void OnTileBuild() {

		base.OnTileBuild();

		// mother
		Vector3 motherPosition = CellPosition(exitPosition.X, exitPosition.Y);
		motherPosition.z = -50.0f;
		Mother.transform.position = motherPosition;
		// face the mother toward the solution path, thus toward the baby
		MazeGenerator.CellPosition cell1 = mazeController.Maze.Solution.CellPositionArray[mazeController.Maze.Solution.CellPositionCount - 1];
		MazeGenerator.CellPosition cell2 = mazeController.Maze.Solution.CellPositionArray[mazeController.Maze.Solution.CellPositionCount - 2];
		float angle = PathController.AngleBetween(CellPosition(cell1.x, cell1.y), CellPosition(cell2.x, cell2.y));
		// The same 90-degree offset is used again when the mother turns toward the baby after the
		// reunion.
		Mother.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle - 90.0f);

		// baby
		MazeGenerator.CellPosition babyCellPosition = mazeController.Maze.RandomNonsolutionCellPosition();
		// A random non-solution cell is always drawn first. Above the copper level it is replaced
		// by a distant non-solution cell, so harder levels place the baby farther away.
		if (gameController.Adventure.Level > LevelEnum.CopperLevel) {
			babyCellPosition = MazeFactory.FindDistantNonsolutionCell(mazeController.Maze);
		}
		Vector3 babyPosition = CellPosition(babyCellPosition.x, babyCellPosition.y);
		babyPosition.z = -50.0f;
		Baby.transform.position = babyPosition;

		// gate

		GameObject prefab = GatePrefabs[Random.Range(0, GatePrefabs.Length)];
		GameObject gateObject = Instantiate(prefab) as GameObject;
		addGateToTransition(gateObject.transform);
		gateController = gateObject.GetComponent<AdventureGateController>();
		gateController.OnOpened += new System.Action(GateOpened);

		// The gate sign is removed because the gate here is opened from BabyReturned rather than
		// through a sign.
		gateController.SignRemove();
	}

	protected override IEnumerator OnTileStart() {

		yield return StartCoroutine(base.OnTileStart());

		// This runs after the base start finishes, so the transition stays disabled until
		// GateOpened enables it again.
		transitionController.IsEnabled = false;
	}

	public IEnumerator BabyReturned() {

		// Input stays off while the mother stops crying, the baby's finish coroutine completes,
		// and the mother turns toward the baby over half a second.
		gameController.IsEnabled = false;

		Mother.AudioHorray.Play();

		// stop the mother's crying
		Mother.Finished();
		yield return StartCoroutine(Baby.Finished());
		float angle = PathController.AngleBetween(Mother.transform.position, Baby.transform.position) - 90.0f;
		yield return StartCoroutine(FloatEasing.RotateTo(Mother.transform, angle, 0.5f, null));

		// thank the baby
		Mother.GetComponent<ActorController>().EmitExclamation(2.0f, Baby.transform.position, 100.0f);
		yield return new WaitForSeconds(0.5f);

		// open a gate
		StartCoroutine(gateController.Open(false));
		StartCoroutine(NarrationController.Manager.GoodJob(0.25f));

		gameController.IsEnabled = true;
	}

	IEnumerator openGate() {

		gameController.IsEnabled = false;
		gameController.IsTracking = false;

		Vector3 startPosition = cameraController.transform.position;
		Vector3 endPosition = cameraController.ConstrainPosition(gateController.transform.position);
		float distance = (startPosition - endPosition).magnitude;
		float duration = distance / kCameraPanSpeed; 
		yield return StartCoroutine(cameraController.MoveTo(endPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

		yield return new WaitForSeconds(0.5f);

		transitionController.IsEnabled = true;
		yield return StartCoroutine(gateController.Open(false));

		yield return new WaitForSeconds(1.0f);
		yield return StartCoroutine(cameraController.MoveTo(startPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

		gameController.IsEnabled = true;
		gameController.IsTracking = true;
	}

	public override IEnumerator ShowHelp() {

		// direct player to the baby
		if (!Baby.IsFollowing && !isFinished) {
			Vector3 babyPosition = Baby.transform.position;
			Vector2 babyCell = CellForWorldPosition(babyPosition);
			yield return StartCoroutine(HelperPathShowTo(babyCell));
		}
		// direct player to the exit
		else {
			yield return StartCoroutine(HelperPathShowTo(exitPosition));
		}
	}

	public void GateOpened() {
		transitionController.IsEnabled = true;
	}
}
