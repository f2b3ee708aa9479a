// The base of the adventure tiles that are not maze tiles: each builds its own content in OnTileBuild, on an open
// board walled only round its edge, with gaps at the entry and the exit (its subclasses pick the exit first).
public class AdventureTileEmptyController : AdventureTileController
{
	protected override void OnTileBuild()
	{
		if (exitPosition.X < 0)
		{
			exitPosition = RandomExitPosition(ExitSide, EntrySide, EntryPosition);
		}

		MazeGenerator.Maze maze = new MazeGenerator.Maze(dimensionInCellsX, dimensionInCellsY);
		maze.KnockDownInnerWalls();
		openSide(maze, EntrySide, EntryPosition);
		openSide(maze, ExitSide, exitPosition);
		mazeController.Build(Size, maze);

		base.OnTileBuild();
	}

	private void openSide(MazeGenerator.Maze maze, TileSideEnum side, TilePositionStruct position)
	{
		switch (side)
		{
		case TileSideEnum.NorthSide:
			maze.CellAt(position.X, position.Y).KnockDownWall(MazeGenerator.kNorthWall);
			break;
		case TileSideEnum.SouthSide:
			maze.CellAt(position.X, position.Y).KnockDownWall(MazeGenerator.kSouthWall);
			break;
		case TileSideEnum.EastSide:
			maze.CellAt(position.X, position.Y).KnockDownWall(MazeGenerator.kEastWall);
			break;
		case TileSideEnum.WestSide:
			maze.CellAt(position.X, position.Y).KnockDownWall(MazeGenerator.kWestWall);
			break;
		}
	}
}
