/*
 * Builds a rectangular maze of wall-bounded cells, finds the shortest route through it and offers
 * ways to edit, mirror and query it. A Maze carves a tree of passages from the top-left cell with
 * a stack-driven depth-first walk over Cells. It then runs a pruned recursive search that fills
 * Solution with the shortest start-to-end path and records every cell's distance from the start.
 * Solution, Cells and the shared solutionWeightArray are mutable state. Wall edits, flips and
 * FindPath all read or rewrite them, so call Resolve after changing walls before trusting Solution
 * again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class MazeGenerator
{
    /// <summary>
    /// Equals kMaxWidth × kMaxHeight, so a path through every cell of the largest allowed grid
    /// still fits in a solution array.
    /// </summary>
    public const int kMaxSolutionPointCount = 400;
	
	/// <summary>
	/// Sizes the distance grid, so a Maze wider or taller than these would index outside
	/// solutionWeightArray.
	/// </summary>
	private const int kMaxWidth = 20;
	private const int kMaxHeight = 20;
	/// <summary>
	/// Wall indices into Cell.walls. North faces increasing y (row + 1) and East faces increasing x
	/// (column + 1), as Maze.KnockDownWall shows.
	/// </summary>
	public const int kNorthWall = 0;
	public const int kSouthWall = 1;
	public const int kEastWall  = 2;
	public const int kWestWall  = 3;
	public const int NORTH = kNorthWall;
	public const int SOUTH = kSouthWall;
	public const int EAST = kEastWall;
	public const int WEST = kWestWall;
	
	public static class CellDirection
	{
		public const int North = kNorthWall;
		public const int South = kSouthWall;
		public const int East = kEastWall;
		public const int West = kWestWall;
	}
	
	/// <summary>
	/// Grid coordinate with x as column and y as row, compared by value.
	/// </summary>
	public struct CellPosition
	{
		public int x, y;
		public CellPosition(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
		
		public override bool Equals (object ob)
        {
            if (ob is CellPosition)
            {
                CellPosition cellPosition = (CellPosition)ob;
                return x == cellPosition.x && y == cellPosition.y;    
            }
            else
                return false;
        }
        
        /// <summary>
        /// XOR of the two parts, so (1,2) and (2,1) both hash to 3, while Equals still tells them
        /// apart.
        /// </summary>
        public override int GetHashCode()
        {
            return x.GetHashCode() ^ y.GetHashCode();
        }
	}
	
	/// <summary>
	/// A path from StartCellPosition to EndCellPosition, holding its first CellPositionCount
	/// entries of CellPositionArray plus the solver's extra results.
	/// </summary>
	public struct SolutionStruct
	{
		public CellPosition StartCellPosition;
		public CellPosition EndCellPosition;
		
		public int CellPositionCount;
		public CellPosition[] CellPositionArray;
		
		/// <summary>
		/// Number of path cells with fewer than two walls, meaning three or more openings where a
		/// walker could branch off.
		/// </summary>
		public int PossibleMistakeCount;
		
		/// <summary>
		/// Shortest path length in cells from the start, indexed [x, y]. The start is 1 and 9999
		/// means unreached.
		/// </summary>
		public int[,]	CellDistancesFromStart;
		
		/// <summary>
		/// Deep-copies the path array so each solveWalk branch can extend its own copy without
		/// overwriting its siblings' entries.
		/// </summary>
		public SolutionStruct(SolutionStruct solution)
		{
			StartCellPosition = solution.StartCellPosition;
			EndCellPosition = solution.EndCellPosition;
			CellPositionCount= solution.CellPositionCount;
			PossibleMistakeCount = solution.PossibleMistakeCount;

			CellPositionArray = new CellPosition[solution.CellPositionArray.Length];
            // Distances are not carried over; callers that need them, such as FindPath, reassign
            // them after copying.
            CellDistancesFromStart = null;

            for (int i = 0; i < CellPositionArray.Length; ++i)
				CellPositionArray[i] = solution.CellPositionArray[i];
		}
	}
	
	public class Cell
	{
		public const int NorthWall = kNorthWall;
		public const int SouthWall = kSouthWall;
		public const int EastWall = kEastWall;
		public const int WestWall = kWestWall;
		
		public enum WallsEnum
		{
			wallTop = kNorthWall,
			wallBottom = kSouthWall,
			wallRight = kEastWall,
			wallLeft = kWestWall
		}
		
		/// <summary>
		/// 1 means the wall stands and 0 means it is open. Every cell starts fully enclosed.
		/// </summary>
		private int[] walls = {1, 1, 1, 1};
		private int rowIndex;
		private int columnIndex;
		
		public Cell(int rowIndex, int columnIndex)
		{
			this.rowIndex = rowIndex;
			this.columnIndex = columnIndex;
		}
		
		/// <summary>
		/// Swaps only this cell's east and west flags. Maze.FlipX moves the cell object to its
		/// mirrored column.
		/// </summary>
		public void FlipX()
		{
			int wallWest = walls[MazeGenerator.kWestWall];
			int wallEast = walls[MazeGenerator.kEastWall];
			walls[MazeGenerator.kEastWall] = wallWest;
			walls[MazeGenerator.kWestWall] = wallEast;
		}
		
		public void FlipY()
		{
			int wallNorth = walls[MazeGenerator.kNorthWall];
			int wallSouth = walls[MazeGenerator.kSouthWall];
			walls[MazeGenerator.kNorthWall] = wallSouth;
			walls[MazeGenerator.kSouthWall] = wallNorth;
		}
		
		public int RowIndex
		{
			get { return rowIndex; }
		}
		
		public int ColumnIndex
		{
			get { return columnIndex; }
		}
		/// <summary>
		/// During generation, a cell with all four walls has not yet been joined to the maze.
		/// </summary>
		public bool HasAllWalls()
		{
			for (int i = 0; i < 4; ++i)
			{
				if (walls[i] == 0)
					return false;
			}
			return true;
		}
		
		public bool HasWall(int wall)
		{
			return walls[wall] != 0;
		}
		
		public void KnockDownWall(int theWall)
		{
			walls[theWall] = 0;
		}

		public void AddWall(int theWall)
		{
			walls[theWall] = 1;
		}
			
		/// <summary>
		/// Opens the shared wall on both cells, so the passage exists from either side. The
		/// argument must be an orthogonal neighbour, because FindAdjacentWall only compares rows
		/// first and columns second.
		/// </summary>
		public void KnockDownWall(Cell cell)
		{
			int wall = FindAdjacentWall(cell);
			walls[wall] = 0;
			
			int oppositeWall = 0;
			switch (wall)
			{
			case MazeGenerator.kNorthWall:
				oppositeWall = MazeGenerator.kSouthWall;
				break;
			case MazeGenerator.kSouthWall:
				oppositeWall = MazeGenerator.kNorthWall;
				break;
			case MazeGenerator.kEastWall:
				oppositeWall = MazeGenerator.kWestWall;
				break;
			case MazeGenerator.kWestWall:
				oppositeWall = MazeGenerator.kEastWall;
				break;
			}
			cell.walls[oppositeWall] = 0;
		}
		
		/// <summary>
		/// Same row picks West or East by column. Otherwise a lower row is South and a higher row
		/// is North, matching North = row + 1.
		/// </summary>
		public int FindAdjacentWall(Cell cell)
		{
			if (cell.RowIndex == RowIndex)  // same row
			{
				if (cell.ColumnIndex < ColumnIndex)  
					return MazeGenerator.kWestWall;				
				return MazeGenerator.kEastWall;
			}
			else
			{
				if (cell.RowIndex < RowIndex)
				{
					return MazeGenerator.kSouthWall;
				}
				else
				{
					return MazeGenerator.kNorthWall;
				}
			}
		}
			
		/// <summary>
		/// Picks a random standing wall that is not on the grid border, so opening it always joins
		/// two cells. Returns -1 if the cell has no walls.
		/// </summary>
		public int GetRandomWall(Maze maze)
		{
			if (WallCount == 0)
			{
				Debug.Log ("no walls");
				return -1;
			}

			int wall = Random.Range (0, 4);

			int tries = 0;
			while (walls[wall] == 0 || (RowIndex==0 && wall==MazeGenerator.kSouthWall) 
                || (RowIndex==maze.Height-1 && wall==MazeGenerator.kNorthWall) 
                || (ColumnIndex==0 && wall==MazeGenerator.kWestWall) 
                || (ColumnIndex==maze.Width-1 && wall==MazeGenerator.kEastWall))
			{
				// Gives up with -1 after about a hundred draws, since a cell whose only standing
				// walls face the border would otherwise loop forever.
				if (tries++ > 100)
					return -1;
				wall = Random.Range(0, 4);
			}
			
			return wall;
		}
		
		public int WallCount
		{
			get
			{
				int count = 0;
				if (HasWall(MazeGenerator.kNorthWall))
					count++;
				if (HasWall(MazeGenerator.kSouthWall))
					count++;	
				if (HasWall(MazeGenerator.kEastWall))
					count++;
				if (HasWall(MazeGenerator.kWestWall))
					count++;
				return count;
			}
		}
		
		/// <summary>
		/// Lists the standing walls in N, S, E, W order, then shuffles them. An open cell gives an
		/// empty array.
		/// </summary>
		public int[] RandomizedWalls
		{
			get
			{
				int wallCount = WallCount;
				int[] randomizedWalls = new int[wallCount];
				int index = 0;
				if (HasWall(MazeGenerator.kNorthWall))
					randomizedWalls[index++] = MazeGenerator.kNorthWall;
				if (HasWall(MazeGenerator.kSouthWall))
					randomizedWalls[index++] = MazeGenerator.kSouthWall;	
				if (HasWall(MazeGenerator.kEastWall))
					randomizedWalls[index++] = MazeGenerator.kEastWall;
				if (HasWall(MazeGenerator.kWestWall))
					randomizedWalls[index++] = MazeGenerator.kWestWall;
		
				// Swaps each slot with a randomly chosen slot. Random.Range with ints excludes the
				// upper bound, so indices stay within 0..wallCount-1.
				for (int i = 0; i < wallCount; ++i)
				{ 
					int randomIndex = Random.Range(0, wallCount);
					if (randomIndex != i)
					{
						int temp = randomizedWalls[i];
						randomizedWalls[i] = randomizedWalls[randomIndex];
						randomizedWalls[randomIndex] = temp;
					}
				}
				return randomizedWalls;
			}
		}
	}
	
	/// <summary>
	/// Owns the cell grid and its solution. Width and Height must not exceed kMaxWidth and
	/// kMaxHeight.
	/// </summary>
	public class Maze
	{	
		/// <summary>
		/// Trail of cells used by generate to back up when the current cell has no unvisited
		/// neighbours.
		/// </summary>
		private Stack<Cell> CellStack = new Stack<Cell>();
		
		public int Width;
		public int Height;
		
		public  SolutionStruct Solution;
		
		private Cell[,]	Cells;
		/// <summary>
		/// Counts cells joined so far. Generation stops when it reaches TotalCells.
		/// </summary>
		private int VisitedCells = 1;
		private int TotalCells;
		private Cell CurrentCell;
		
		/// <summary>
		/// Scratch distance grid indexed [x, y], unlike Cells which is [row, column]. solve and
		/// FindPath both reset and overwrite it.
		/// </summary>
		private int[,] solutionWeightArray = new int[kMaxWidth, kMaxHeight];
		
		/// <summary>
		/// Generates a new random maze at once and solves it between the given start and end cells.
		/// </summary>
		public Maze(int w, int h, int startX, int startY, int endX, int endY)
		{
			Solution = new SolutionStruct();
			Solution.CellPositionCount = 0;
			Solution.CellPositionArray = new CellPosition[kMaxSolutionPointCount];
			Solution.PossibleMistakeCount = 0;
			Solution.StartCellPosition = new CellPosition(startX, startY);
			Solution.EndCellPosition = new CellPosition(endX, endY);

			Width = w;
			Height = h;

			TotalCells = Width * Height;
			
			initialize();
			generate();
			solve();
		}
		
		/// <summary>
		/// Same as above, with the start at (0,0) and the end at the opposite corner (w-1, h-1).
		/// </summary>
		public Maze(int w, int h)
		{	
			Solution = new SolutionStruct();
			Solution.CellPositionCount = 0;
			Solution.CellPositionArray = new CellPosition[kMaxSolutionPointCount];
			Solution.PossibleMistakeCount = 0;
			Solution.StartCellPosition = new CellPosition(0, 0);
			Solution.EndCellPosition = new CellPosition(w-1, h-1);
			
			Width = w;
			Height = h;
			
			TotalCells = Width * Height;
				
			initialize();
	
			generate();
			solve();
		}
		
		/// <summary>
		/// Takes (x, y) but indexes the row-major array as [y, x].
		/// </summary>
		public Cell CellAt(int x, int y)
		{
			return Cells[y, x];
		}
		
		public Cell CellAt(CellPosition cellPosition)
		{
			return Cells[cellPosition.y, cellPosition.x];
		}
		
		/// <summary>
		/// Returns a list of all adjacent cells that also have all 4 walls intact excpet for diags
		/// </summary>
		/// <param name="aCell">current cell</param>
		/// <returns></returns>
		private List<object> getNeighborsWithWalls(Cell aCell)
		{
			List<object> neighbors = new List<object>();
			for (int i  = -1; i <= 1; ++i)
			{
				for (int j = -1; j <=1; ++j)
				{
					bool row = aCell.RowIndex + i < Height;
					bool col = aCell.ColumnIndex + j < Width;
					bool row2 = aCell.RowIndex + i>=0;
					bool col2 = aCell.ColumnIndex + j >= 0;
					if (row && col && row2 && col2)
					{
						// Keeps only the four orthogonal offsets. i == 0 or j == 0 removes
						// diagonals, and i != j then removes the (0,0) centre.
						if (j == 0 || i == 0)
						{
							if (i != j)
								if (Cells[aCell.RowIndex + i, aCell.ColumnIndex + j].HasAllWalls())
									neighbors.Add (Cells[aCell.RowIndex + i, aCell.ColumnIndex + j]);
						}
					}
				}
			}
			return neighbors;
		}
		
		/// <summary>
		/// Allocates fully walled cells and resets the generation cursor to (0,0) with one visited
		/// cell and an empty stack.
		/// </summary>
		private void initialize()
		{
			Cells = new Cell[Height, Width];
			TotalCells = (Height) * (Width);
			
			for (int i = 0; i < Height; ++i)
			{
				for (int j = 0; j < Width; ++j)
				{
					Cells[i, j] = new Cell(i, j);
				}
			}
			CurrentCell = Cells[0, 0];
			VisitedCells = 1;
			CellStack.Clear();
		}
		
		/// <summary>
		/// Opens the wall on this cell and the facing wall on the neighbour. On the border there is
		/// no neighbour, so only this cell's side changes.
		/// </summary>
		public void KnockDownWall(int cellX, int cellY, int wall)
		{
			switch (wall)
			{
			case kEastWall:
				CellAt(cellX, cellY).KnockDownWall(kEastWall);
				if (cellX < (Width-1))
					CellAt(cellX+1, cellY).KnockDownWall(kWestWall);
					break;
			case kWestWall:
				CellAt(cellX, cellY).KnockDownWall(kWestWall);
				if (cellX > 0)
					CellAt(cellX-1, cellY).KnockDownWall(kEastWall);
					break;
			case kNorthWall:
				CellAt(cellX, cellY).KnockDownWall(kNorthWall);
				if (cellY < (Height-1))
					CellAt(cellX, cellY+1).KnockDownWall(kSouthWall);
					break;
			case kSouthWall:
				CellAt(cellX, cellY).KnockDownWall(kSouthWall);
				if (cellY > 0)
					CellAt(cellX, cellY-1).KnockDownWall(kNorthWall);
				break;
			}
		}
		
		/// <summary>
		/// Opens one random standing wall of the cell, border walls included. Returns false only
		/// when the cell is already open on all sides.
		/// </summary>
		public bool KnockDownRandomWall(int x, int y)
		{
			Cell cell = CellAt (x, y);
			int[] wallList = cell.RandomizedWalls;
			if (wallList.Length > 0)
			{
				int wall = Random.Range(0, wallList.Length);
				KnockDownWall(x, y, wallList[wall]);
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Mirror of KnockDownWall that restores the wall on both sides where a neighbour exists.
		/// </summary>
		public void AddWall(int cellX, int cellY, int wall)
		{
			switch (wall)
			{
			case kEastWall:
				CellAt(cellX, cellY).AddWall(kEastWall);
				if (cellX < (Width-1))
					CellAt(cellX+1, cellY).AddWall(kWestWall);
				break;
			case kWestWall:
				CellAt(cellX, cellY).AddWall(kWestWall);
				if (cellX > 0)
					CellAt(cellX-1, cellY).AddWall(kEastWall);
				break;
			case kNorthWall:
				CellAt(cellX, cellY).AddWall(kNorthWall);
				if (cellY < (Height-1))
					CellAt(cellX, cellY+1).AddWall(kSouthWall);
				break;
			case kSouthWall:
				CellAt(cellX, cellY).AddWall(kSouthWall);
				if (cellY > 0)
					CellAt(cellX, cellY-1).AddWall(kNorthWall);
					break;
			}
		}
		
		/// <summary>
		/// Random.Range excludes its upper bound. For example, with 5 path cells and both flags
		/// false, the range is 1..3, skipping the first and last cells.
		/// </summary>
		public CellPosition RandomSolutionCellPosition(bool includeStart, bool includeEnd)
		{
			int start = includeStart ? 0 : 1;
			int end = includeEnd ? Solution.CellPositionCount : Solution.CellPositionCount-1;
			
			return Solution.CellPositionArray[Random.Range(start, end)];
		}
		
		/// <summary>
		/// Visits all cells in shuffled order and returns the first one not on the solution path.
		/// </summary>
		public CellPosition RandomNonsolutionCellPosition()
		{
			int count = Width * Height;

			int[] cellPositionArray = new int[count];
			for (int i = 0; i < count; ++i)
			{ 
				cellPositionArray[i] = i;
			}
			
			for (int i = 0; i < count; ++i)
			{ 
				int randomIndex = Random.Range(0, count);
				if (randomIndex != i)
				{
					int temp = cellPositionArray[i];
					cellPositionArray[i] = cellPositionArray[randomIndex];
					cellPositionArray[randomIndex] = temp;
				}
			}
			
			for (int i = 0; i < count; ++i)
			{
				int cellPosition = cellPositionArray[i];
				// Flat index to coordinate. With Width 5, index 13 gives x = 3 and y = 2.
				int xIndex = cellPosition % Width;
				int yIndex = cellPosition / Width;
				
				for (int j = 0; j < Solution.CellPositionCount; ++j)
				{
					if (Solution.CellPositionArray[j].x == xIndex && Solution.CellPositionArray[j].y == yIndex)
					{
						xIndex = -1;
						yIndex = -1;
						break;
					}
				}
				
				if (xIndex != -1)
					return new CellPosition(xIndex, yIndex);
			}
			// Reached only when every cell lies on the solution path.
			return new CellPosition(0, 0);
		}
		
		/// <summary>
		/// Depth-first carving. Each step joins one untouched neighbour through a single opened
		/// wall, so the passages form a tree and every cell has exactly one route to every other.
		/// </summary>
		private void generate()
		{
			while (VisitedCells < TotalCells)
			{
				List<object> neighbors = getNeighborsWithWalls(CurrentCell);
				if (neighbors.Count > 0)
				{
					int index = Random.Range (0, neighbors.Count);
					Cell randomCell = (Cell)neighbors[index];
					
					CurrentCell.KnockDownWall(randomCell);
					CellStack.Push (CurrentCell);
					CurrentCell = randomCell;
					VisitedCells++;
				}
				else /* no adjacent uvisited cells to go to*/
				{
				   // Backtracks. The stack cannot run dry before all cells are visited, because
				   // the walk is connected from (0,0).
				   CurrentCell = CellStack.Pop();  // pop the last cell from the stack and make it the CurrentCell
				}
			}
		}
						
		/// <summary>
		/// Runs the same search as solve between two arbitrary cells, then puts the maze's own
		/// Solution back. It also overwrites solutionWeightArray, but CellDistancesFromStart keeps
		/// its earlier clone.
		/// </summary>
		public Vector2[] FindPath(CellPosition fromCell, CellPosition toCell)
		{
			SolutionStruct saveSolution = new SolutionStruct(Solution);
			// The copy constructor drops the distance grid, so it is restored here by reference.
			saveSolution.CellDistancesFromStart = Solution.CellDistancesFromStart;
			
			SolutionStruct pathSolution = new SolutionStruct();
			pathSolution.CellPositionCount = 0;
			pathSolution.CellPositionArray = new CellPosition[kMaxSolutionPointCount];
			pathSolution.PossibleMistakeCount = 0;
			pathSolution.StartCellPosition = fromCell;
			pathSolution.EndCellPosition = toCell;
			// solveWalk writes its best path into Solution. Starting it with a count of 0 lets the
			// first path that reaches the end replace it.
			Solution = pathSolution;
			
			for (int i = 0; i < pathSolution.CellPositionArray.Length; ++i)
				pathSolution.CellPositionArray[i] = new CellPosition(-1, -1);
			
			for (int x = 0; x < kMaxWidth; ++x)
			{
				for (int y = 0; y < kMaxHeight;++y)
					solutionWeightArray[x, y] = 9999;
			}
			pathSolution.CellPositionArray[pathSolution.CellPositionCount++] = pathSolution.StartCellPosition;
			solveWalk(pathSolution);
			
			// If toCell cannot be reached, Solution keeps a count of 0 and the result is empty.
			Vector2[] positionArray = new Vector2[Solution.CellPositionCount];
			for (int i = 0; i < positionArray.Length; ++i)
			{
				positionArray[i] = new Vector2(Solution.CellPositionArray[i].x, Solution.CellPositionArray[i].y);
			}
			
			Solution = saveSolution;
			
			return positionArray;
		}
		
		/// <summary>
		/// Casting truncates toward zero, so (2.7, 1.2) becomes cell (2, 1).
		/// </summary>
		public Vector2[] FindPath(Vector2 fromCell, Vector2 toCell)
		{
			CellPosition fromCellPosition = new CellPosition((int)fromCell.x, (int)fromCell.y);
			CellPosition toCellPosition = new CellPosition((int)toCell.x, (int)toCell.y);
			
			return FindPath(fromCellPosition, toCellPosition);
		}
		
		/// <summary>
		/// Linear scan over the current path.
		/// </summary>
		public bool IsAnswerCell(int x, int y)
		{
			for (int i = 0; i < Solution.CellPositionCount; ++i)
				if (Solution.CellPositionArray[i].x == x && Solution.CellPositionArray[i].y == y)
					return true;
			return false;
		}
		
		/// <summary>
		/// Opens every border side. KnockDownWall's bounds checks keep these from touching any
		/// other cell.
		/// </summary>
		public void KnockDownOuterWalls()
		{
			for (int i = 0; i < Width; ++i)
			{
				KnockDownWall(i, 0, kSouthWall);
				KnockDownWall(i, Height-1, kNorthWall);
			}
			for (int i = 0; i < Height; ++i)
			{
				KnockDownWall(0, i, kWestWall);
				KnockDownWall(Width-1, i, kEastWall);
			}
		}
		
		/// <summary>
		/// Each interior wall is opened once, from the cell above it (its South side) or from the
		/// cell to its right (its West side). Border walls stay.
		/// </summary>
		public void KnockDownInnerWalls()
		{
			for (int i = 0; i < Width; ++i)
			{
				for (int j = 0; j < Height; ++j)
				{
					if (j > 0)
						KnockDownWall(i, j, kSouthWall);
					if (i > 0)
						KnockDownWall(i, j, kWestWall);
				}
			}	
		}
		
		/// <summary>
		/// Opens all four sides of every cell, border included.
		/// </summary>
		public void KnockDownAllWalls()
		{
			for (int i = 0; i < Width; ++i)
			{
				for (int j = 0; j < Height; ++j)
				{
                    KnockDownWall(i, j, kWestWall);
                    KnockDownWall(i, j, kEastWall);
                    KnockDownWall(i, j, kNorthWall);
                    KnockDownWall(i, j, kSouthWall);
				}
			}	
		}
		
		/// <summary>
		/// Closes every opening from a path cell to a neighbour that is not on the path, leaving
		/// interior passages only between path cells. Solution's mistake count and distances keep
		/// their old values until Resolve runs.
		/// </summary>
		public void RemovePossibleMistakes()
		{
			for (int i = 0; i < Solution.CellPositionCount; ++i)
			{
				CellPosition cellPosition = Solution.CellPositionArray[i];
				if (cellPosition.y < Height-1 && !CellAt(cellPosition.x, cellPosition.y).HasWall(kNorthWall) && !IsAnswerCell(cellPosition.x, cellPosition.y+1))
				{
					AddWall(cellPosition.x, cellPosition.y, kNorthWall);
				}
				if (cellPosition.y > 0 && !CellAt(cellPosition.x, cellPosition.y).HasWall(kSouthWall) && !IsAnswerCell(cellPosition.x, cellPosition.y-1))
				{
					AddWall(cellPosition.x, cellPosition.y, kSouthWall);
				}
				if (cellPosition.x > 0 && !CellAt(cellPosition.x, cellPosition.y).HasWall(kWestWall) && !IsAnswerCell(cellPosition.x-1, cellPosition.y))
				{
					AddWall(cellPosition.x, cellPosition.y, kWestWall);	
				}
				if (cellPosition.x < Width-1 && !CellAt(cellPosition.x, cellPosition.y).HasWall(kEastWall) && !IsAnswerCell(cellPosition.x+1, cellPosition.y))
				{
					AddWall(cellPosition.x, cellPosition.y, kEastWall);
				}
			}
		}
		
		/// <summary>
		/// Recomputes Solution from the current walls, for use after edits.
		/// </summary>
		public void Resolve()
		{
			solve();
		}

		/// <summary>
		/// Clears the path to (-1,-1) markers, resets every distance to 9999 and seeds the path
		/// with the start cell before searching.
		/// </summary>
		private void solve()
		{
			for (int i = 0; i < Solution.CellPositionArray.Length; ++i)
				Solution.CellPositionArray[i] = new CellPosition(-1, -1);
			
			Solution.CellPositionCount = 0;
			Solution.PossibleMistakeCount = 0;
			
			for (int x = 0; x < kMaxWidth; ++x)
			{
				for (int y = 0; y < kMaxHeight;++y)
					solutionWeightArray[x, y] = 9999;
			}
			
			Solution.CellPositionArray[Solution.CellPositionCount++] = Solution.StartCellPosition;
			solveWalk(Solution);

            // Cloned so that later FindPath calls, which reuse solutionWeightArray, leave the
            // stored distances unchanged.
            Solution.CellDistancesFromStart = (int[,])solutionWeightArray.Clone();
		}
		
		/// <summary>
		/// Logs the path as a chain such as (0,0)-&gt;(1,0)-&gt;.
		/// </summary>
		private void printSolution(SolutionStruct solution)
		{
			StringBuilder sb = new StringBuilder();
			
			for (int i = 0; i < solution.CellPositionCount; ++i)
			{
				sb.AppendFormat("({0},{1})->",  solution.CellPositionArray[i].x,  solution.CellPositionArray[i].y);
			}
			
			Debug.Log (sb.ToString());
		}
		
	    /// <summary>
	    /// Recursive search. The solution argument is a struct copy holding the path so far, with
	    /// the current cell as its last entry. It records a better route to the end in Solution and
	    /// prunes any branch that reaches a cell no sooner than before.
	    /// </summary>
	    private void solveWalk(SolutionStruct solution)
		{		
            CellPosition currentCell = solution.CellPositionArray[solution.CellPositionCount-1];
            
            if (currentCell.Equals (solution.EndCellPosition))
			{
                // Scores the finished path by counting its cells with three or four openings.
                solution.PossibleMistakeCount = 0;
                for (int i = 0; i < solution.CellPositionCount; ++i)
				{
					Cell tempCell = CellAt (solution.CellPositionArray[i].x, solution.CellPositionArray[i].y);
					int wallCount = 0;
					for (int j = 0; j < 4; ++j)
					{
						if (tempCell.HasWall (j))
							wallCount++;
					}
					if (wallCount < 2)
						solution.PossibleMistakeCount++;
				}
				
				// Keeps the first shortest path found, since ties do not replace it. A Solution
				// holding fewer than two entries, only the seeded start or nothing, counts as
				// empty.
				bool solutionNeedsReplacing = solution.CellPositionCount < Solution.CellPositionCount || 
					Solution.CellPositionCount < 2;
				if (solutionNeedsReplacing)
				{
					Solution = solution;
				}
			}
			
			// The path length including this cell. For example, the start is 1 and its neighbours
			// are 2. Exploration continues only if this beats the stored value, so shorter later
			// arrivals re-explore and the grid settles on shortest distances.
			int currentCellWeight = solution.CellPositionCount;
			if (currentCellWeight < solutionWeightArray[currentCell.x, currentCell.y])
			{
				solutionWeightArray[currentCell.x, currentCell.y] = currentCellWeight;
			}
			else
				return;

			Cell cell = CellAt (currentCell.x, currentCell.y);
			
			// Tries West, East, North (y+1), then South (y-1). The bounds checks stop open border
			// walls from leading off the grid.
			if (currentCell.x > 0 && !cell.HasWall (kWestWall))
			{
				SolutionStruct tempSolution = new SolutionStruct(solution);
				tempSolution.CellPositionArray[tempSolution.CellPositionCount++] = new CellPosition(currentCell.x-1, currentCell.y);
				solveWalk(tempSolution);
			}
			if (currentCell.x < Width-1 && !cell.HasWall (kEastWall))
			{
				SolutionStruct tempSolution = new SolutionStruct(solution);
				tempSolution.CellPositionArray[tempSolution.CellPositionCount++] = new CellPosition(currentCell.x+1, currentCell.y);
				solveWalk(tempSolution);
			}
			if (currentCell.y < Height-1 && !cell.HasWall (kNorthWall))
			{
				SolutionStruct tempSolution = new SolutionStruct(solution);
				tempSolution.CellPositionArray[tempSolution.CellPositionCount++] = new CellPosition(currentCell.x, currentCell.y+1);
				solveWalk(tempSolution);
			}
			if (currentCell.y > 0 && !cell.HasWall (kSouthWall))
			{
				SolutionStruct tempSolution = new SolutionStruct(solution);
				tempSolution.CellPositionArray[tempSolution.CellPositionCount++] = new CellPosition(currentCell.x, currentCell.y-1);
				solveWalk(tempSolution);
			}
		}
			
		
		/// <summary>
		/// Mirrors the maze left to right. Each x becomes Width - 1 - x, so with Width 5 column 1
		/// maps to 3. Endpoints, path, distances and cells are all remapped, and every cell swaps
		/// its east and west walls.
		/// </summary>
		public void FlipX()
		{
			Solution.StartCellPosition = new CellPosition(Width - Solution.StartCellPosition.x-1, Solution.StartCellPosition.y);
			Solution.EndCellPosition = new CellPosition(Width - Solution.EndCellPosition.x-1, Solution.EndCellPosition.y);
			
			// Cloning the full 20×20 grid keeps entries outside Width×Height unchanged. It
			// requires solve to have run, so that the distance grid exists.
			int[,] newDistances = (int[,])Solution.CellDistancesFromStart.Clone();
			for (int i = 0; i < Width; ++i)
				for (int j = 0; j < Height; ++j)
					newDistances[i, j] = Solution.CellDistancesFromStart[Width - i - 1, j];
			Solution.CellDistancesFromStart = newDistances;
				
			for (int i = 0; i < Solution.CellPositionCount; ++i)
			{
				Solution.CellPositionArray[i] = new CellPosition(Width - Solution.CellPositionArray[i].x - 1, Solution.CellPositionArray[i].y);
			}		
			
			// Reuses the same Cell objects in their mirrored columns rather than creating new
			// ones.
			Cell[,] newCells = new Cell[Height, Width];
			
			for (int i = 0; i < Width; ++i)
			{
				for (int j = 0; j < Height; ++j)
				{
					Cell cell = Cells[j, Width - i - 1];
					cell.FlipX();
					newCells[j, i] = cell;
				}
			}
			Cells = newCells;
		}
		/// <summary>
		/// Mirrors the maze top to bottom with y becoming Height - 1 - y. Cells swap their north
		/// and south walls, and the solution and distances are remapped as in FlipX.
		/// </summary>
		public void FlipY() 
		{
			Solution.StartCellPosition = new CellPosition(Solution.StartCellPosition.x, Height - Solution.StartCellPosition.y - 1);
			Solution.EndCellPosition = new CellPosition(Solution.EndCellPosition.x, Height - Solution.EndCellPosition.y - 1);
			
			int[,] newDistances = (int[,])Solution.CellDistancesFromStart.Clone();
			for (int i = 0; i < Width; ++i)
				for (int j = 0; j < Height; ++j)
					newDistances[i, j] = Solution.CellDistancesFromStart[i, Height - j - 1];
			Solution.CellDistancesFromStart = newDistances;
				
			for (int i = 0; i < Solution.CellPositionCount; ++i)
			{
				Solution.CellPositionArray[i] = new CellPosition(Solution.CellPositionArray[i].x, Height - Solution.CellPositionArray[i].y - 1);
			}		
			
			Cell[,] newCells = new Cell[Height, Width];
			
			for (int i = 0; i < Width; ++i)
			{
				for (int j = 0; j < Height; ++j)
				{
					Cell cell = Cells[Height - j - 1, i];
					cell.FlipY();
					newCells[j, i] = cell;
				}
			}
			Cells = newCells;

		}
		
		/// <summary>
		/// Logs section headers and the current solution's length, mistake count and path.
		/// </summary>
		public void Dump()
		{
			Debug.Log ("MAZE CELLS");
			for (int i = 0; i < Height; ++i)
			{
				for (int j = 0; j < Width; ++j)
				{
					Cell cell = CellAt(j, i);
					string str = "cell (" + j + "," + i + "): ";
					
					if (cell.HasWall(MazeGenerator.kNorthWall))
						str = str + "N";														
					if (cell.HasWall(MazeGenerator.kSouthWall))
						str = str + "S";
					if (cell.HasWall(MazeGenerator.kEastWall))
						str = str + "E";
					if (cell.HasWall(MazeGenerator.kWestWall))
						str = str + "W";
				}
			}
			
			Debug.Log ("MAZE SOLUTION");
			Debug.Log ("Length: " + Solution.CellPositionCount);
			Debug.Log ("Possible Mistakes: " + Solution.PossibleMistakeCount);
			printSolution(Solution);
		}
	}
}
