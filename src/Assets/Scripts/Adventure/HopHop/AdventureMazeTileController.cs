/*
 * Builds a maze tile. The parameterless OnTileBuild picks a random exit cell on the exit side,
 * gets a maze between the entry and that cell from MazeFactory, and passes it to the overload. The
 * overload takes the exit from the maze's solution, opens the entry and exit cells toward their
 * sides, builds the visuals through mazeController and then runs the base build. ShowHelp reads
 * the same solution end cell back from mazeController.Maze.
 */
using UnityEngine;
using System.Collections;

public class AdventureMazeTileController : AdventureTileController
{
	public static TileMetaDataStruct MetaData
	{
		get { return new TileMetaDataStruct(TileIdEnum.MazeTileId, TileIdEnum.MazeTileId, 1, LevelEnum.NONE, false, true, true, null); }
	}
	
	protected virtual void OnTileBuild(MazeGenerator.Maze maze)
	{
		// The exit is read back from the maze's own solution, so it matches the cell the generated
		// path ends on.
		exitPosition = new TilePositionStruct(maze.Solution.EndCellPosition.x, maze.Solution.EndCellPosition.y);

		// Knocks down the wall of the entry cell on the entry side, opening the maze toward that
		// edge; any other side value leaves the walls as generated.
		switch (EntrySide)
		{
		case TileSideEnum.NorthSide:
			maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kNorthWall);
			break;
			
		case TileSideEnum.SouthSide:
			maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kSouthWall);
			break;
			
		case TileSideEnum.EastSide:
			maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kEastWall);
			break;
			
		case TileSideEnum.WestSide:
			maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kWestWall);
			break;
		}
		
		switch (ExitSide)
		{
		case TileSideEnum.NorthSide: 
			maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kNorthWall);
			break;
			
		case TileSideEnum.SouthSide: 
			maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kSouthWall);
			break;
			
		case TileSideEnum.EastSide: 
			maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kEastWall);
			break;
			
		case TileSideEnum.WestSide: 
			maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kWestWall);
			break;
		}

		// Walls are opened before Build, so the openings are part of the maze it builds from.
		mazeController.Build(new Vector2(kTileWidth, kTileHeight), maze);

		base.OnTileBuild();
	}
	
	protected override void OnTileBuild()
	{
		TilePositionStruct viableExitPosition = RandomExitPosition(ExitSide, EntrySide, EntryPosition);
	
		MazeGenerator.CellPosition entryPosition = new MazeGenerator.CellPosition(EntryPosition.X, EntryPosition.Y);
		MazeGenerator.CellPosition exitPosition = new MazeGenerator.CellPosition(viableExitPosition.X, viableExitPosition.Y);
		MazeGenerator.Maze maze = MazeFactory.CreateMostPossibleMistakes(entryPosition, exitPosition, 20);

		OnTileBuild(maze);
	}

	public override IEnumerator ShowHelp()
	{
		Vector2 endCell = new Vector2(mazeController.Maze.Solution.EndCellPosition.x, mazeController.Maze.Solution.EndCellPosition.y);
		yield return StartCoroutine(HelperPathShowTo(endCell));
	}
}
