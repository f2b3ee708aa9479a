/*
 * Checks the maze generator against what the maze games rely on. Every maze from 1 by 1 up to 20
 * by 20 must be a tree over all its cells, and its solution and found paths must cross only open
 * walls. The distant cell must be off the solution and score highest on squared path lengths to
 * both ends. A random wall must never lie on the outer edge. The helpers open and assertWalk turn
 * wall flags into neighbour checks, and open asserts on each call that the wall reads the same
 * from both of its cells.
 */
using System.Collections.Generic;
using static MazeGenerator;

// MazeGenerator and MazeFactory.
public class MazeGenerationTests
{
	// whether the wall between cell (x, y) and its neighbour (x + dx, y + dy) is open, the same seen from both sides
	private static bool open(Maze maze, int x, int y, int dx, int dy)
	{
		// Picks this cell's wall that faces the neighbour: east for dx 1, west for dx -1, north
		// for dy 1, otherwise south. So only unit steps give a meaningful answer.
		int wall = dx == 1 ? kEastWall : dx == -1 ? kWestWall : dy == 1 ? kNorthWall : kSouthWall;
		// The matching wall seen from the neighbour; for example, step (1, 0) reads east here and
		// west on cell (x + 1, y).
		int back = dx == 1 ? kWestWall : dx == -1 ? kEastWall : dy == 1 ? kSouthWall : kNorthWall;
		bool isOpen = !maze.CellAt(x, y).HasWall(wall);
		// A wall open on one side and shut on the other fails the test here, even when the caller
		// only wants to know whether it is open.
		Assert.Equal(isOpen, !maze.CellAt(x + dx, y + dy).HasWall(back));
		return isOpen;
	}

	// a walk from one cell to the other through neighbours with open walls between them
	private static void assertWalk(Maze maze, IList<Vector2> walk, Vector2 from, Vector2 to)
	{
		Assert.Equal(from, walk[0]);
		Assert.Equal(to, walk[walk.Count - 1]);
		for (int i = 1; i < walk.Count; i++)
		{
			// A step that changes both coordinates, repeats a cell or jumps more than one cell
			// gives a sum other than 1 and fails.
			int dx = (int)(walk[i].x - walk[i - 1].x), dy = (int)(walk[i].y - walk[i - 1].y);
			Assert.Equal(1, System.Math.Abs(dx) + System.Math.Abs(dy));
			Assert.True(open(maze, (int)walk[i - 1].x, (int)walk[i - 1].y, dx, dy));
		}
	}

	private static Vector2 cell(CellPosition position) { return new Vector2(position.x, position.y); }

	[Fact]
	public void AMazeOfEveryAllowedSizeLinksEveryCellAndItsSolutionAndPathsFollowOpenWalls()
	{
		Host.Reset();
		for (int width = 1; width <= 20; width++)
		{
			for (int height = 1; height <= 20; height++)
			{
				var start = new CellPosition(Random.Range(0, width), Random.Range(0, height));
				var end = new CellPosition(Random.Range(0, width), Random.Range(0, height));
				// Start and end are drawn separately and may be the same cell; the 1 by 1 maze
				// always has them equal, and its solution is a walk of one cell.
				Maze maze = new Maze(width, height, start.x, start.y, end.x, end.y);

				var solution = new List<Vector2>();
				// Copies the solution's positions into vectors, so assertWalk can check it as a
				// walk from start to end.
				for (int i = 0; i < maze.Solution.CellPositionCount; i++) solution.Add(cell(maze.Solution.CellPositionArray[i]));
				assertWalk(maze, solution, cell(start), cell(end));

				// a perfect maze: one passage fewer than cells, and every cell reached from the start
				int passages = 0;
				for (int x = 0; x < width; x++)
					for (int y = 0; y < height; y++)
					{
						if (x < width - 1 && open(maze, x, y, 1, 0)) passages++;
						if (y < height - 1 && open(maze, x, y, 0, 1)) passages++;
					}
				// A connected grid with exactly one passage fewer than cells has no loops. For
				// example, a 3 by 2 maze has 7 inner walls and must open exactly 5.
				Assert.Equal(width * height - 1, passages);
				var reached = new HashSet<Vector2> { cell(start) };
				var frontier = new Queue<Vector2>(reached);
				// A breadth-first flood from the start through open walls; reached.Add is false
				// for a cell already seen, so each cell is queued once.
				while (frontier.Count > 0)
				{
					Vector2 c = frontier.Dequeue();
					foreach (Vector2 step in new[] { new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, 1), new Vector2(0, -1) })
					{
						Vector2 next = c + step;
						if (next.x < 0 || next.y < 0 || next.x >= width || next.y >= height) continue;
						if (open(maze, (int)c.x, (int)c.y, (int)step.x, (int)step.y) && reached.Add(next)) frontier.Enqueue(next);
					}
				}
				Assert.Equal(width * height, reached.Count);

				var to = new Vector2(Random.Range(0, width), Random.Range(0, height));
				// A path from the end to a random cell must also be a valid walk, and finding it
				// must not change the solution's length.
				assertWalk(maze, maze.FindPath(cell(end), to), cell(end), to);
				Assert.Equal(solution.Count, maze.Solution.CellPositionCount);
			}
		}
	}

	// where the maze tiles hide their key, switch or baby above the first levels
	[Fact]
	public void TheDistantCellIsOffTheSolutionAndFarthestFromBothEnds()
	{
		Host.Reset();
		for (int round = 0; round < 10; round++)
		{
			Maze maze = MazeFactory.CreateLongest(new CellPosition(0, 0), new CellPosition(4, 4), 13, MazeFactory.kStandardBestOfCount);
			CellPosition distant = MazeFactory.FindDistantNonsolutionCell(maze);
			Assert.False(maze.IsAnswerCell(distant.x, distant.y));

			System.Func<int, int, int> farness = (x, y) =>
			{
				int toStart = maze.FindPath(new Vector2(x, y), cell(maze.Solution.StartCellPosition)).Length;
				int toEnd = maze.FindPath(new Vector2(x, y), cell(maze.Solution.EndCellPosition)).Length;
				// Sums the squares of the path lengths in cells; for example, paths of 3 and 4
				// cells score 9 + 16 = 25.
				return toStart * toStart + toEnd * toEnd;
			};
			for (int x = 0; x < 5; x++)
				for (int y = 0; y < 5; y++)
					if (!maze.IsAnswerCell(x, y)) Assert.True(farness(x, y) <= farness(distant.x, distant.y));
		}
	}

	// the wall that AdventureMosquitoWaterTileController knocks down is never on the maze's outer edge
	[Fact]
	public void ARandomWallIsNeverOnTheMazesOuterEdge()
	{
		Host.Reset();
		Maze maze = new Maze(5, 4);
		for (int x = 0; x < 5; x++)
			for (int y = 0; y < 4; y++)
			{
				// The cell is built with y before x.
				var cell = new Cell(y, x);
				// GetRandomWall is random, so each cell is drawn 40 times to give an edge wall
				// many chances to turn up.
				for (int draw = 0; draw < 40; draw++)
				{
					int wall = cell.GetRandomWall(maze);
					// The outer edges of this 5 by 4 maze: south on row 0, north on row 3, west on
					// column 0 and east on column 4.
					Assert.False(y == 0 && wall == kSouthWall || y == 3 && wall == kNorthWall || x == 0 && wall == kWestWall || x == 4 && wall == kEastWall);
				}
			}
	}
}
