/*
 * Builds a pond tile whose interior is a generated maze guarded by mosquito rocks, and draws a
 * guide route through it on request. OnTileBuild turns the adventure level into difficulty values
 * and generates a 6 by 5 maze with openings toward the tile's entry and exit sides. It hands that
 * maze to PondMaze to build, then places mosquitoes on walls of solution-path cells. After that it
 * rotates Content to suit the entry side, moves the maze background material onto the tile
 * backgrounds and deletes patches that overlap the water. ShowHelp reads PondMaze's maze and cell
 * positions to build a route from the bug to the exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdventureMosquitoWaterTileController : AdventureTileEmptyController {

	private const int kPondMazeWidth = 6;
	private const int kPondMazeHeight = 5;

	public MosquitoWaterMazeController PondMaze;
	public GameObject MosquitoRockPrefab;

	//
	// Static
	//

	public static TileMetaDataStruct MetaData {
		get { return new TileMetaDataStruct(TileIdEnum.MosquitoWaterTileId, TileIdEnum.MosquitoWaterTileId, 1, LevelEnum.NONE, false, true, true, "SneakyStyle"); }
	}

	//
	// Event Handlers
	//

	protected override void OnTileBuild() {

		// Difficulty rises linearly over levels 0 to 5 and stays at the top value beyond that.
		// Level 0 gives t = 0: solution length 5, 2 mosquitoes, both durations 0.4, attack speed
		// 250. Level 2 gives t = 0.4: 5 + (int)8.8 = 13, 2 + 6 = 8 mosquitoes, durations 0.28,
		// speed 570. Level 5 or higher gives 27, 17, 0.1 and 1050.
		float t = Mathf.Clamp01((int)(gameController.Adventure.Level) / 5f);
		int maxSolutionLength = 5 + (int)(22 * t);
		int mosquitoCount = 2 + (int)(t * 15);
		float prefireDuration = 0.4f - (t * 0.3f);
		float prepareDuration = 0.4f - (t * 0.3f);
		float attackSpeed = 250 + t * 800;

		//
		// Create the Maze
		//

		MazeGenerator.CellPosition maze_entry_position = new MazeGenerator.CellPosition(Random.Range(1, kPondMazeWidth + -1), 0);
		MazeGenerator.CellPosition maze_exit_position = new MazeGenerator.CellPosition(Random.Range(1, kPondMazeWidth + -1), kPondMazeHeight + -1);
		MazeGenerator.Maze maze = MazeFactory.CreateLongest(kPondMazeWidth, kPondMazeHeight, maze_entry_position, maze_exit_position, maxSolutionLength, MazeFactory.kStandardBestOfCount);
		maze.RemovePossibleMistakes();

		// Opens the start cell's outer wall on the tile's entry side and the end cell's wall on
		// the exit side, so the solution connects to the tile edges.
		switch (EntrySide) {
			case TileSideEnum.NorthSide: maze.KnockDownWall(maze.Solution.StartCellPosition.x, maze.Solution.StartCellPosition.y, MazeGenerator.kNorthWall); break;
			case TileSideEnum.SouthSide: maze.KnockDownWall(maze.Solution.StartCellPosition.x, maze.Solution.StartCellPosition.y, MazeGenerator.kSouthWall); break;
			case TileSideEnum.EastSide: maze.KnockDownWall(maze.Solution.StartCellPosition.x, maze.Solution.StartCellPosition.y, MazeGenerator.kEastWall); break;
			case TileSideEnum.WestSide: maze.KnockDownWall(maze.Solution.StartCellPosition.x, maze.Solution.StartCellPosition.y, MazeGenerator.kWestWall); break;
		}
		switch (ExitSide) {
			case TileSideEnum.NorthSide: maze.KnockDownWall(maze.Solution.EndCellPosition.x, maze.Solution.EndCellPosition.y, MazeGenerator.kNorthWall); break;
			case TileSideEnum.SouthSide: maze.KnockDownWall(maze.Solution.EndCellPosition.x, maze.Solution.EndCellPosition.y, MazeGenerator.kSouthWall); break;
			case TileSideEnum.EastSide: maze.KnockDownWall(maze.Solution.EndCellPosition.x, maze.Solution.EndCellPosition.y, MazeGenerator.kEastWall); break;
			case TileSideEnum.WestSide: maze.KnockDownWall(maze.Solution.EndCellPosition.x, maze.Solution.EndCellPosition.y, MazeGenerator.kWestWall); break;
		}

		//
		// Build
		//

		PondMaze.EntrySide = EntrySide;
		PondMaze.ExitSide = ExitSide;
		// Build receives the maze with its start and end walls already opened.
		PondMaze.Build(new Vector2(5000, 3500), maze);

		var contentTransform = transform.FindChild("Content");

		// Every collider under the pond maze is made solid, so barriers and rocks block movement
		// instead of only reporting overlaps.
		var mazeColliders = PondMaze.GetComponentsInChildren<Collider>();
		foreach (var collider in mazeColliders) {
			collider.isTrigger = false;
		}

		// FurthestExitPosition picks the exit from ExitSide, EntrySide and EntryPosition, and it
		// is assigned before base.OnTileBuild runs.
		exitPosition = FurthestExitPosition(ExitSide, EntrySide, EntryPosition);

		base.OnTileBuild();

		// Placement reads PondMaze.Maze and PondMaze cell positions, so it has to come after
		// PondMaze.Build.
		addMosquitos(mosquitoCount, prefireDuration, prepareDuration, attackSpeed);

		//
		// Handle various maze entry/exit combinations
		//
		switch (EntrySide) {
			// South entry leaves Content unrotated; the other entry sides turn it about z by 180,
			// 90 or -90 degrees.
			case TileSideEnum.NorthSide: contentTransform.Rotate(0f, 0f, 180f); break;
			case TileSideEnum.SouthSide: contentTransform.Rotate(0f, 0f, 0f); break;
			case TileSideEnum.EastSide: contentTransform.Rotate(0f, 0f, 90f); break;
			case TileSideEnum.WestSide: contentTransform.Rotate(0f, 0f, -90f); break;
		}

		// When the maze has a Background child, its material is put on both tile background quads.
		// Each quad keeps its own texture scale so its tiling does not change, and the source
		// object is then destroyed.
		var sourceBackgroundTransform = mazeController.transform.FindChild("Background");
		if (sourceBackgroundTransform != null) {
			var backgroundBottomTransform = transform.FindChild("Content/BackgroundBottom");
			var textureScale = backgroundBottomTransform.renderer.material.mainTextureScale;
			backgroundBottomTransform.renderer.material = sourceBackgroundTransform.renderer.material;
			backgroundBottomTransform.renderer.material.mainTextureScale = textureScale;

			var backgroundTopTransform = transform.FindChild("Content/BackgroundTop");
			textureScale = backgroundTopTransform.renderer.material.mainTextureScale;
			backgroundTopTransform.renderer.material = sourceBackgroundTransform.renderer.material;
			backgroundTopTransform.renderer.material.mainTextureScale = textureScale;

			Destroy(sourceBackgroundTransform.gameObject);
		}

		//
		// Remove patches that intersect the water, because they are more important.
		//

		var waterBounds = contentTransform.FindChild("Water/Surfacewater").renderer.bounds;
		var waterZ = waterBounds.center;
		var patches = mazeController.GetComponentsInChildren<tk2dSprite>();
		for (int patchIndex = 0; patchIndex < patches.Length; patchIndex++) {
			if (patches[patchIndex].name == "Patch") {
				var patchBounds = patches[patchIndex].renderer.bounds;
				// Renderer bounds are a struct copy, so moving the patch bounds to the water's z
				// changes only this test and not the sprite. The overlap check therefore depends
				// on x and y alone.
				Vector3 patchCenter = patchBounds.center;
				patchCenter.z = waterZ.z;
				patchBounds.center = patchCenter;
				if (patchBounds.Intersects(waterBounds)) {
					Destroy(patches[patchIndex].gameObject);
				}
			}
		}



		ShadowLayerRemove();
	}

	//
	// Methods
	//

	private void addMosquito(int x, int y, int wall, float prefireDuration, float prepareDuration, float attackSpeed) {
		Vector3 mazePosition = PondMaze.PositionOfCell(x, y);
		Vector3 mosquitoPosition = mazePosition;

		if (wall == 0) {
			mosquitoPosition.y += PondMaze.CellHeight * 0.5f;
		} else if (wall == 1) {
			mosquitoPosition.y -= PondMaze.CellHeight * 0.5f;
		} else if (wall == 3) {
			mosquitoPosition.x -= PondMaze.CellWidth * 0.5f;
		} else if (wall == 2) {
			mosquitoPosition.x += PondMaze.CellWidth * 0.5f;
		}

		var mosquitoGameObject = Instantiate(MosquitoRockPrefab) as GameObject;
		mosquitoGameObject.transform.parent = PondMaze.transform;
		mosquitoGameObject.transform.position = mosquitoPosition;
		var rockController = mosquitoGameObject.GetComponent<MosquitoRockController>();
		rockController.SetAttackPosition(mazePosition);
		rockController.TileController = this;
		rockController.PreFireDuration = prefireDuration;
		rockController.PrepareDuration = prepareDuration;
		rockController.AttackSpeed = attackSpeed;
	}

	/// <summary>
	/// Puts up to count mosquitoes on walls of solution cells, visited in shuffled order, with at
	/// most one per cell and one per wall. It stops when count runs out, when every solution cell
	/// has been tried, or after 100 iterations. It can therefore place fewer than asked, for
	/// example when the path has fewer usable cells than count.
	/// </summary>
	private void addMosquitos(int count, float prefireDuration, float prepareDuration, float attackSpeed) {
		MazeGenerator.Maze maze = PondMaze.Maze;

		// Solution cells are copied so the shuffle below does not reorder the maze's own solution
		// array.
		MazeGenerator.CellPosition[] cellPositionArray = new MazeGenerator.CellPosition[maze.Solution.CellPositionCount];
		for (int solutionCellIndex = 0; solutionCellIndex < cellPositionArray.Length; solutionCellIndex++) {
			cellPositionArray[solutionCellIndex] = maze.Solution.CellPositionArray[solutionCellIndex];
		}

		// Swaps each slot with a randomly chosen slot to randomize the visiting order.
		for (int cellIndex = 0; cellIndex < cellPositionArray.Length; cellIndex++) {
			int otherIndex = Random.Range(0, cellPositionArray.Length);
			if (otherIndex != cellIndex) {
				MazeGenerator.CellPosition temp = cellPositionArray[cellIndex];
				cellPositionArray[cellIndex] = cellPositionArray[otherIndex];
				cellPositionArray[otherIndex] = temp;
			}
		}

		int cellCheckIndex = 0;
		// Keys of walls that already hold a mosquito, so two neighbouring cells never both put one
		// on their shared wall.
		List<string> wallList = new List<string>();

		int attempts = 0;
		while (count > 0 && cellCheckIndex < cellPositionArray.Length && attempts++ < 100) {
			MazeGenerator.Cell cell = maze.CellAt(cellPositionArray[cellCheckIndex].x, cellPositionArray[cellCheckIndex].y);
			if (cell.WallCount > 0) {
				// GetRandomWall can return a negative value, and then this cell is skipped.
				int wall = cell.GetRandomWall(maze);
				if (wall >= 0) {
					int cellX = cell.ColumnIndex;
					int cellY = cell.RowIndex;
					int wallIndex = wall;
					// Keys each wall by one canonical side: wall 0 of a cell becomes wall 1 of the
					// next row, and wall 2 becomes wall 3 of the next column. For example, cell
					// (2,3) wall 0 gives "2-4-1", the same key as cell (2,4) wall 1.
					if (wallIndex == 0) {
						wallIndex = 1;
						cellY++;
					}
					if (wallIndex == 2) {
						wallIndex = 3;
						cellX++;
					}
					string wallString = string.Format("{0}-{1}-{2}", cellX, cellY, wallIndex);
					bool addWall = true;
					foreach (string w in wallList) {
						if (w.Equals(wallString)) {
							addWall = false;
							break;
						}
					}
					if (addWall) {
						// The mosquito itself uses the original cell and wall; only the duplicate
						// check uses the canonical key.
						addMosquito(cellPositionArray[cellCheckIndex].x, cellPositionArray[cellCheckIndex].y, wall, prefireDuration, prepareDuration, attackSpeed);
						wallList.Add(wallString);
						count--;
					}
				}
			}

			// Each solution cell is tried once, whether or not it got a mosquito.
			cellCheckIndex++;
		}
	}

	/// <summary>
	/// Outside the maze and above Content's local origin, the route goes straight to ExitPosition.
	/// Below the origin, it runs from the bug through a midpoint to the cell under the maze start,
	/// then through the maze to the exit. Inside the maze, it starts at the bug's current cell.
	/// </summary>
	public override IEnumerator ShowHelp() {
		Transform contentTransform = transform.FindChild("Content");
		Vector3 bugPosition = gameController.Bug.transform.position;
		Vector3 bugContentPosition = contentTransform.InverseTransformPoint(bugPosition);

		Vector3[] path = new Vector3[1] {bugPosition};
		bool isInPondMaze = PondMaze.IsInCell(bugPosition);
		bool isStarting = bugContentPosition.y < 0f && !isInPondMaze;

		if (!isInPondMaze && !isStarting) {
			yield return StartCoroutine(HelperPathShowTo(ExitPosition));
			yield break;
		}

		if (isStarting) {
			MazeGenerator.CellPosition entranceCell = PondMaze.Maze.Solution.StartCellPosition;
			// The start cell is in row 0, so row -1 lies just outside the maze where the bug
			// enters it.
			entranceCell.y -= 1;
			Vector3 mazeEntrancePosition = PondMaze.PositionOfCellLocal(entranceCell.x, entranceCell.y);
			mazeEntrancePosition = PondMaze.transform.TransformPoint(mazeEntrancePosition);

			path = new Vector3[3] {bugPosition, Vector3.zero, mazeEntrancePosition};
			path[1] = (path[2] + path[0]) * 0.5f;
		}

		MazeGenerator.CellPosition exitCell = PondMaze.Maze.Solution.EndCellPosition;
		// Likewise, one row past the end cell lies outside the maze, in row 5 for this tile's 5
		// rows.
		exitCell.y += 1;
		Vector3 mazeExitPosition = PondMaze.PositionOfCellLocal(exitCell.x, exitCell.y);
		mazeExitPosition = PondMaze.transform.TransformPoint(mazeExitPosition);

		if (isInPondMaze || isStarting) {
			Vector2 startCell = PondMaze.CellForWorldPosition(bugPosition);
			if (!isInPondMaze) {
				startCell = new Vector2(PondMaze.Maze.Solution.StartCellPosition.x, PondMaze.Maze.Solution.StartCellPosition.y);
			}
			Vector2 endCell = new Vector2(PondMaze.Maze.Solution.EndCellPosition.x, PondMaze.Maze.Solution.EndCellPosition.y);

			Vector2[] pathCells = PondMaze.Maze.FindPath(startCell, endCell);

			// Holds the prefix, one point per path cell, then three tail points. For example, a
			// 3-point starting prefix and 8 path cells give 14 entries: 0-2 prefix, 3-10 cells, 11
			// maze exit, 12 midpoint, 13 tile exit.
			Vector3[] newPath = new Vector3[path.Length + pathCells.Length + 3];
			for (int i = 0; i < path.Length; i++) {
				newPath[i] = path[i];
			}
			for (int i = 0; i < pathCells.Length; i++) {
				newPath[i + path.Length] = PondMaze.PositionOfCell(pathCells[i]);
			}
			newPath[newPath.Length - 3] = mazeExitPosition;
			// The last slot is filled before the middle one because the midpoint averages the maze
			// exit and this tile exit.
			newPath[newPath.Length - 1] = CellPosition(ExitPosition);
			newPath[newPath.Length - 2] = (newPath[newPath.Length - 3] + newPath[newPath.Length - 1]) * 0.5f;

			path = newPath;
		}

		yield return StartCoroutine(HelperPathShow(path, -5, true));
	}
}
