/*
 * Builds mazes with fixed start and end cells and picks among random candidates. Each selector
 * generates a batch of candidates and keeps one by comparing the solution length and
 * possible-mistake count of each candidate's Solution. FindDistantNonsolutionCell then scores an
 * existing maze's off-path cells by their path distance to the start and end.
 */
using System;
using static MazeGenerator;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class MazeFactory
{
    public const int kStandardBestOfCount = 20;

    /// <summary>
    /// Converts the tile coordinates one-to-one into cell coordinates and builds a single 5 by 5
    /// maze with no candidate selection.
    /// </summary>
    public static Maze CreateRandom(TilePositionStruct startTilePosition,
                                    TilePositionStruct endTilePosition)
    {
        var startCellPosition = new CellPosition(
                startTilePosition.X,
                startTilePosition.Y
        );
        var endCellPosition = new CellPosition(
                endTilePosition.X,
                endTilePosition.Y
        );
        Maze maze = new Maze(5, 5,
                             startCellPosition.x, startCellPosition.y,
                             endCellPosition.x, endCellPosition.y);
        return maze;
    }

    /// <summary>
    /// Builds bestOfCount mazes in all: one up front plus bestOfCount - 1 in the loop, so 0 or 1
    /// returns the first maze unchecked.
    /// </summary>
    public static Maze CreateLongest(int width, int height,
                                     CellPosition startCellPosition,
                                     CellPosition endCellPosition,
                                     int maxSolutionLength, int bestOfCount)
    {
        Maze bestMaze = new Maze(width, height,
                                 startCellPosition.x, startCellPosition.y,
                                 endCellPosition.x, endCellPosition.y);

        for (int i = 0; i < bestOfCount - 1; i++)
        {
            Maze newMaze = new Maze(width, height,
                                    startCellPosition.x, startCellPosition.y,
                                    endCellPosition.x, endCellPosition.y);

            // A candidate that fits within maxSolutionLength replaces the best if its solution is
            // longer.
            if (newMaze.Solution.CellPositionCount <= maxSolutionLength &&
                newMaze.Solution.CellPositionCount > bestMaze.Solution.CellPositionCount)
            {
                bestMaze = newMaze;
            }

            // While the best still exceeds the cap, any shorter candidate wins, which pulls the
            // choice back under the limit. For example, with a cap of 10, a best of 12 and a
            // candidate of 9, the candidate is taken.
            if (bestMaze.Solution.CellPositionCount > maxSolutionLength &&
                newMaze.Solution.CellPositionCount < bestMaze.Solution.CellPositionCount)
            {
                bestMaze = newMaze;
            }

            // On equal solution length, the candidate with more possible mistakes wins. When an
            // earlier rule has just replaced the best, this compares the candidate with itself and
            // changes nothing.
            if (bestMaze.Solution.CellPositionCount == newMaze.Solution.CellPositionCount &&
                newMaze.Solution.PossibleMistakeCount > bestMaze.Solution.PossibleMistakeCount)
            {
                bestMaze = newMaze;
            }
        }

        return bestMaze;
    }

    /// <summary>
    /// Uses the same 5 by 5 size as CreateRandom.
    /// </summary>
    public static Maze CreateLongest(CellPosition startCellPosition,
                                     CellPosition endCellPosition,
                                     int maxSolutionLength, int bestOfCount)
    {
        return CreateLongest(5, 5, startCellPosition, endCellPosition,
                             maxSolutionLength, bestOfCount);
    }

    public static Maze CreateMostPossibleMistakes(CellPosition startCellPosition,
                                                  CellPosition endCellPosition,
                                                  int bestOfCount)
    {
        Maze bestMaze = new Maze(5, 5,
                                 startCellPosition.x, startCellPosition.y,
                                 endCellPosition.x, endCellPosition.y);

        for (int i = 0; i < bestOfCount - 1; i++)
        {
            Maze newMaze = new Maze(5, 5,
                                    startCellPosition.x, startCellPosition.y,
                                    endCellPosition.x, endCellPosition.y);

            // Possible mistakes are the primary key. A longer solution only breaks ties, and a
            // full tie keeps the earlier maze.
            if (newMaze.Solution.PossibleMistakeCount > bestMaze.Solution.PossibleMistakeCount)
                bestMaze = newMaze;
            else if (newMaze.Solution.PossibleMistakeCount ==
                     bestMaze.Solution.PossibleMistakeCount &&
                     newMaze.Solution.CellPositionCount > bestMaze.Solution.CellPositionCount)
                bestMaze = newMaze;
        }

        return bestMaze;
    }

    /// <summary>
    /// Falls back to the start cell when every cell lies on the solution.
    /// </summary>
    public static CellPosition FindDistantNonsolutionCell(Maze maze)
    {
        int furthestDistanceSquared = 0;
        CellPosition furthestCellPosition = maze.Solution.StartCellPosition;
        
        for (int x = 0; x < maze.Width; x++)
        {
            for (int y = 0; y < maze.Height; y++)
            {
                if (maze.IsAnswerCell(x, y))
                    continue;

                CellPosition cellPosition = new CellPosition(x, y);
                int distStartFromHere =
                        maze.FindPath(cellPosition, maze.Solution.StartCellPosition).Length;
                int distFinishFromHere =
                        maze.FindPath(cellPosition, maze.Solution.EndCellPosition).Length;

                // Squaring favours cells far from either end over cells midway between them. Path
                // lengths 3 and 4 score 9 + 16 = 25.
                int distanceSquared = distStartFromHere * distStartFromHere +
                                      distFinishFromHere * distFinishFromHere;
                
                // The strict comparison keeps the first cell found among equal scores, scanning x
                // outer and y inner.
                if (distanceSquared > furthestDistanceSquared)
                {
                    furthestDistanceSquared = distanceSquared;
                    furthestCellPosition = cellPosition;
                }
            }
        }
        
        return furthestCellPosition;
    }
}
