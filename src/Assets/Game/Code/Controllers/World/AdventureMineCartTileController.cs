/*
 * Builds and runs a mine-cart track puzzle on one maze tile. OnTileBuild generates a 7x7 maze and
 * turns its solution path into track pieces, one per path cell. It then adds rotary switches on
 * cells beside straight track, scatters random activity props on the free cells, and places the
 * starting shack, the track end, a gate and the signs. Loading the cart at the shack starts
 * launch. launch drives the cart along the longest run of completed track from the start; the
 * rider is thrown out and the cart rolls back unless the whole track is complete, in which case
 * the gate opens. The tracks array, the switches list, isTrackCompleted and gate are filled during
 * OnTileBuild and read by every later handler, so the build must run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureMineCartTileController : AdventureTileEmptyController
{	
	/// <summary>
	/// Each maze cell spans 16*32 = 512 local units, so the 7x7 maze covers 3584 by 3584 units,
	/// centred on the Content transform (see trackCellLocalPosition).
	/// </summary>
	const float kTrackCellWidth = 16f * 32f;
	const float kTrackCellHeight = 16f * 32f;		
	const int kTrackMazeDimensionX = 7;
	const int kTrackMazeDimensionY = 7;		
	const float kTrackMazeWidth = kTrackMazeDimensionX * kTrackCellWidth;
	const float kTrackMazeHeight = kTrackMazeDimensionY * kTrackCellHeight;
	/// <summary>
	/// Track objects are named from their cell, e.g. cell (3,5) becomes Track-3x5. Later FindChild
	/// calls rebuild the same string to look a track up by cell, so every use must share this
	/// format.
	/// </summary>
	const string kTrackNameFormat = "Track-{0}x{1}";
			
	public MineCartShackController ShackStart;
	public MineCartTrackEndController TrackEnd;
	public MineCartController MineCart;			
	public GameObject TrackPrefab;					
	public GameObject TrackSwitchPrefab;					
	public GameObject[] GatePrefabs;					
	public GameObject KeyPrefab;		
	public GameObject[] ActivityPrefabs;					
	public AdventureSignController Sign;
	
	/// <summary>
	/// The chosen maze; its Solution is the route that is drawn as track.
	/// </summary>
	private MazeGenerator.Maze trackMaze = null;
	/// <summary>
	/// Every placed switch, in placement order; ShowHelp searches it for the nearest unswitched
	/// one.
	/// </summary>
	private List<MineCartTrackSwitchController> switches = new List<MineCartTrackSwitchController>();
	
	/// <summary>
	/// One track controller per solution cell, in path order, with index 0 on the start cell under
	/// the shack. launch, locateSwitch and OnTrackSwitched scan its IsCompleted flags in this
	/// order.
	/// </summary>
	private MineCartTrackController[] tracks = null;	
	private AdventureGateController gate = null;	
	/// <summary>
	/// Set once OnTrackSwitched finds every track completed. It decides whether the gate sign
	/// points the player to a switch or to the cart.
	/// </summary>
	private bool isTrackCompleted = false;	
		
	public AdventureMineCartTileController()			
	{			
	}	
	
	/// <summary>
	/// Returns a new struct on each read, with MineCartId for both ids, 1, and CopperLevel.
	/// </summary>
	public static TileMetaDataStruct MetaData 
	{ 
		get
		{
			return new TileMetaDataStruct(TileIdEnum.MineCartId, TileIdEnum.MineCartId, 1, LevelEnum.CopperLevel);
		}
	}	
	
	/// <summary>
	/// The order matters: pick the maze, patch its end cells, draw the track, add switches, fill
	/// the rest with props, place the track end and shack, then call the base build before the gate
	/// is added to the transition.
	/// </summary>
	protected override void OnTileBuild ()
	{			
		// The exit is chosen at random from the exit side, the entry side and the entry position.
		// It is used later as the camera target when the gate opens and as the ShowHelp target
		// after that.
		this.exitPosition = this.RandomExitPosition(this.ExitSide, this.EntrySide, this.EntryPosition);				
						
		// Build the track maze solution.  		
		float levelProgress = (int)this.gameController.Adventure.Level / 5f;
		// The required switch turn grows with level. If the level's integer value is 2,
		// levelProgress is 0.4 and the angle is 360 + 144 = 504 degrees.
		float switchAngle = 360f + (360f * levelProgress);
		bool allowMixingSwitches = true;
		bool allowDoubleBack = false;
		// Levels not listed in the switch below keep these defaults: one switch, mixing allowed,
		// no double-back.
		int switchCount = 1;
		switch (this.gameController.Adventure.Level)
		{
			case LevelEnum.WoodLevel: 
				switchCount = 2; 
				allowMixingSwitches = true; 
				allowDoubleBack = false;
				break;
			case LevelEnum.CopperLevel: 
				switchCount = 3; 
				allowMixingSwitches = true; 
				allowDoubleBack = false;
				break;
			case LevelEnum.SilverLevel: 
				switchCount = 4; 
				allowMixingSwitches = false; 
				allowDoubleBack = true;
				break;
			case LevelEnum.PlatinumLevel: 
				switchCount = 4; 
				allowMixingSwitches = true; 
				allowDoubleBack = true;
				break;
			case LevelEnum.GoldLevel: 
				switchCount = 5; 
				allowMixingSwitches = true; 
				allowDoubleBack = true;
				break;
		}
		
		List<MazeGenerator.CellPosition> switchCellPositions = null;
		// Up to five wall configurations are tried. The one with the most usable switch cells is
		// kept, and the search stops early once a configuration offers at least switchCount of
		// them.
		for (int i = 0; i < 5; ++i)
		{
			MazeGenerator.Maze tmpTrackMaze = null;
			// Each maze runs from the top-right cell (6,6) to the bottom-right cell (6,0). A maze
			// is taken once its solution has more than 18 cells. If none of the 100 tries
			// qualifies, the last one generated is used and filtered by the startsStraight test
			// below.
			for (int j = 0; j < 100; ++j)
			{
				MazeGenerator.CellPosition start = new MazeGenerator.CellPosition(kTrackMazeDimensionX - 1, kTrackMazeDimensionY - 1);
				MazeGenerator.CellPosition end = new MazeGenerator.CellPosition(kTrackMazeDimensionX - 1, 0);
				tmpTrackMaze = new MazeGenerator.Maze(kTrackMazeDimensionX, kTrackMazeDimensionY, start.x, start.y, end.x, end.y);
				
				// Only accept a maze if the solution is particularly long and the
				// first solution cell creates a vertical or horizontal line.
				if (tmpTrackMaze.Solution.CellPositionCount > 18 && trackCellIsStraightAnswer(tmpTrackMaze, tmpTrackMaze.Solution.CellPositionArray[1].x, tmpTrackMaze.Solution.CellPositionArray[1].y, false))
				{
					break;
				}				
			}
			// The maze is post-processed before the start check is repeated, so that check sees
			// the final walls.
			tmpTrackMaze.RemovePossibleMistakes();
					
			// The inner loop can finish without a qualifying maze, so the straight-start test is
			// repeated here. Only mazes whose second path cell is straight are considered at all.
			bool startsStraight = true;
			if (!trackCellIsStraightAnswer(tmpTrackMaze, tmpTrackMaze.Solution.CellPositionArray[1].x, tmpTrackMaze.Solution.CellPositionArray[1].y, false))
			{
				startsStraight = false;
			}
			
			if (startsStraight)
			{			
				if (this.trackMaze == null)
				{							
					this.trackMaze = tmpTrackMaze;
				}
					
				List<MazeGenerator.CellPosition> tmpSwitchCellPositions = new List<MazeGenerator.CellPosition>();
				// A switch candidate is any cell off the solution with at least one edge neighbour
				// that is a straight solution cell. The first two and last two path cells do not
				// count as neighbours (blockEnds).
				for (int x = 0; x < kTrackMazeDimensionX; ++x)
				{			
					for (int y = 0; y < kTrackMazeDimensionY; ++y)
					{						
						bool hasTrackAdjacent = false;						
						if (!tmpTrackMaze.IsAnswerCell(x, y))
						{
							// Add a track switch to valid question cells
							if (this.trackCellIsStraightAnswer(tmpTrackMaze, x - 1, y, true) || 
								this.trackCellIsStraightAnswer(tmpTrackMaze, x + 1, y, true) || 
								this.trackCellIsStraightAnswer(tmpTrackMaze, x, y - 1, true) || 
								this.trackCellIsStraightAnswer(tmpTrackMaze, x, y + 1, true))
							{					
								hasTrackAdjacent = true;
							}
						}
						
						if (hasTrackAdjacent)
						{
							// This is a good candidate for a track switch						
							tmpSwitchCellPositions.Add(new MazeGenerator.CellPosition(x, y));
						}
					}
				}
				
				// Randomize.
				for (int x = 0; x < tmpSwitchCellPositions.Count; ++x)
				{
					// Each position is swapped with a random index anywhere in the list, which
					// gives a random order for the thinning pass below.
					int randomIndex = Random.Range(0, tmpSwitchCellPositions.Count);
					if (randomIndex != x)
					{						
						MazeGenerator.CellPosition tmpCell = tmpSwitchCellPositions[x];
						tmpSwitchCellPositions[x] = tmpSwitchCellPositions[randomIndex];				
						tmpSwitchCellPositions[randomIndex] = tmpCell;
					}
				}				
				
				// Axe any cell that is too close to the start or end.
				for (int k = tmpSwitchCellPositions.Count - 1; k >= 0; --k)
				{
					// The pass walks backwards so that RemoveAt(k) never shifts entries still to
					// be visited. A candidate is dropped if it is within one cell of the start, of
					// the second path cell, of the end, or of any other remaining candidate. Of
					// two neighbouring candidates, the one at the higher index goes, so after the
					// shuffle the survivor is random.
					bool axedCell = false;
					
					MazeGenerator.CellPosition candidateCellPosition = tmpSwitchCellPositions[k];
					
					if (!axedCell && this.isTooClose(candidateCellPosition, tmpTrackMaze.Solution.StartCellPosition))
					{			
						tmpSwitchCellPositions.RemoveAt(k);
						axedCell = true;
					}
					
					if (!axedCell && this.isTooClose(candidateCellPosition, tmpTrackMaze.Solution.CellPositionArray[1]))
					{			
						tmpSwitchCellPositions.RemoveAt(k);
						axedCell = true;
					}
					
					if (!axedCell && this.isTooClose(candidateCellPosition, tmpTrackMaze.Solution.EndCellPosition))
					{		
						tmpSwitchCellPositions.RemoveAt(k);
						axedCell = true;
					}
					
					if (!axedCell)
					{
						for (int j = 0; j < tmpSwitchCellPositions.Count; ++j)
						{						
							if (j != k && this.isTooClose(candidateCellPosition, tmpSwitchCellPositions[j]))
							{							
								tmpSwitchCellPositions.RemoveAt(k);
								axedCell = true;
								break;
							}
						}
					}
				}	
				
				// Pick a select a wall configuration that provides the most options for switches.			
				if (switchCellPositions == null)
				{
					// The first straight-start configuration is always taken; a later one replaces
					// it only with strictly more candidates, so ties keep the earlier one.
					this.trackMaze = tmpTrackMaze;
					switchCellPositions = tmpSwitchCellPositions;
				}			
				else if (tmpSwitchCellPositions.Count > switchCellPositions.Count)
				{
					this.trackMaze = tmpTrackMaze;						
					switchCellPositions = tmpSwitchCellPositions;
				}							
			}	
			
			// Enough candidates for every switch, so the remaining configurations are skipped.
			if (switchCellPositions != null && switchCellPositions.Count >= switchCount)
			{
				// There are enough cells to place all the switches on this wall configuration.
				break;
			}
		}		
				
		// Patch up start and end cells, and eliminate confusing way-out routes.
		MazeGenerator.Cell startCell = this.trackMaze.CellAt(this.trackMaze.Solution.StartCellPosition.x, this.trackMaze.Solution.StartCellPosition.y);				
		// The start cell is opened on the side opposite its first open side, checked in the order
		// east, west, north, south. This makes it a straight piece in line with its open side,
		// which the shack placement relies on.
		if (!startCell.HasWall(MazeGenerator.CellDirection.East))
		{
			startCell.KnockDownWall(MazeGenerator.CellDirection.West);
		}
		else if (!startCell.HasWall(MazeGenerator.CellDirection.West))
		{
			startCell.KnockDownWall(MazeGenerator.CellDirection.East);
		}		
		else if (!startCell.HasWall(MazeGenerator.CellDirection.North))
		{
			startCell.KnockDownWall(MazeGenerator.CellDirection.South);
		}
		else if (!startCell.HasWall(MazeGenerator.CellDirection.South))
		{
			startCell.KnockDownWall(MazeGenerator.CellDirection.North);
		}
		
		// The end cell gets the same treatment, so the track end sits on a straight piece.
		MazeGenerator.Cell endCell = this.trackMaze.CellAt(this.trackMaze.Solution.EndCellPosition.x, this.trackMaze.Solution.EndCellPosition.y);				
		if (!endCell.HasWall(MazeGenerator.CellDirection.East))
		{
			endCell.KnockDownWall(MazeGenerator.CellDirection.West);
		}
		else if (!endCell.HasWall(MazeGenerator.CellDirection.West))
		{
			endCell.KnockDownWall(MazeGenerator.CellDirection.East);
		}		
		else if (!endCell.HasWall(MazeGenerator.CellDirection.North))
		{
			endCell.KnockDownWall(MazeGenerator.CellDirection.South);
		}
		else if (!endCell.HasWall(MazeGenerator.CellDirection.South))
		{
			endCell.KnockDownWall(MazeGenerator.CellDirection.North);
		}		
				
		// Draw the track.
		Transform contentTransform = this.transform.FindChild("Content");	
		// One track piece for every solution cell, indexed like the solution array.
		this.tracks = new MineCartTrackController[this.trackMaze.Solution.CellPositionCount];
		for (int i = 0; i < this.trackMaze.Solution.CellPositionCount; ++i)
		{			
			MazeGenerator.CellPosition sectionCell = this.trackMaze.Solution.CellPositionArray[i];
						
			// Entry and exit sides come from the neighbouring path cells, with y increasing to the
			// north. For example, with prev (6,6) and current (6,5), prev.y is larger, so the
			// entry side is north.
			MazeGenerator.CellPosition currentCell = this.trackMaze.Solution.CellPositionArray[i];
			MazeGenerator.CellPosition prevCell = currentCell;
			if (i > 0) 
				prevCell = this.trackMaze.Solution.CellPositionArray[i - 1];			
			MazeGenerator.CellPosition nextCell = currentCell;
			if (i < this.trackMaze.Solution.CellPositionCount - 1) 
				nextCell = this.trackMaze.Solution.CellPositionArray[i + 1];
			
			TileSideEnum entrySide = TileSideEnum.UnknownSide;
			if (!currentCell.Equals(prevCell))
			{
				if (prevCell.x > currentCell.x) 
					entrySide = TileSideEnum.EastSide;
				else if (prevCell.x < currentCell.x) 
					entrySide = TileSideEnum.WestSide;
				else if (prevCell.y < currentCell.y) 
					entrySide = TileSideEnum.SouthSide;
				else 
					entrySide = TileSideEnum.NorthSide;					
			}
			
			TileSideEnum exitSide = TileSideEnum.UnknownSide;
			if (!currentCell.Equals(nextCell))
			{
				if (nextCell.x > currentCell.x) 
					exitSide = TileSideEnum.EastSide;
				else if (nextCell.x < currentCell.x) 
					exitSide = TileSideEnum.WestSide;
				else if (nextCell.y < currentCell.y) 
					exitSide = TileSideEnum.SouthSide;
				else 
					exitSide = TileSideEnum.NorthSide;
			}
			
			// The start cell has no previous cell and the end cell has no next cell, so each is
			// made straight by taking the opposite of its one known side.
			if (currentCell.Equals(prevCell))
				entrySide = TileSideEnumExtensions.OppositeSide(exitSide);
			if (currentCell.Equals(nextCell))
				exitSide = TileSideEnumExtensions.OppositeSide(entrySide);
			
			// The piece is parented to Content and named by its cell so FindChild can locate it
			// later.
			GameObject trackObject = Instantiate(this.TrackPrefab) as GameObject;			
			trackObject.transform.parent = contentTransform;
			trackObject.SetActive(true);
			trackObject.transform.localPosition = this.trackCellLocalPosition(sectionCell.x, sectionCell.y);
			trackObject.name = string.Format(kTrackNameFormat, sectionCell.x, sectionCell.y);			
			MineCartTrackController trackController = trackObject.GetComponent<MineCartTrackController>();
			trackController.EntrySide = entrySide;
			trackController.ExitSide = exitSide;
			// Every piece starts out marked completed.
			trackController.IsCompleted = true;
			this.tracks[i] = trackController;
		}	
			
		// Add some track switches to the maze where the solution length of track is less intersected.
		int trackSwitchesToPlace = 0;
		List<MazeGenerator.CellPosition> trackCellsWithSwitches = new List<MazeGenerator.CellPosition>();
		List<MazeGenerator.CellPosition> switchPositions = new List<MazeGenerator.CellPosition>();
		// The shuffled candidates are tried in order until switchCount switches are placed. If the
		// candidates run out first, fewer switches are placed.
		for (int i = 0; i < switchCellPositions.Count && trackSwitchesToPlace < switchCount; ++i)
		{					
			MazeGenerator.CellPosition trackCellPosition = switchCellPositions[i];
						
			// Up to four straight solution neighbours, collected in the order north, south, east,
			// west, each a track this switch could act on.
			MazeGenerator.CellPosition[] candidates = new MazeGenerator.CellPosition[4];
			int validCandidateCount = 0;
			if (this.trackCellIsStraightAnswer(this.trackMaze, trackCellPosition.x, trackCellPosition.y + 1, true))
			{
				candidates[validCandidateCount++] = new MazeGenerator.CellPosition(trackCellPosition.x, trackCellPosition.y + 1);
			}						
			
			if (this.trackCellIsStraightAnswer(this.trackMaze, trackCellPosition.x, trackCellPosition.y - 1, true))
			{
				candidates[validCandidateCount++] = new MazeGenerator.CellPosition(trackCellPosition.x, trackCellPosition.y - 1);
			}
			
			if (this.trackCellIsStraightAnswer(this.trackMaze, trackCellPosition.x + 1, trackCellPosition.y, true))
			{
				candidates[validCandidateCount++] = new MazeGenerator.CellPosition(trackCellPosition.x + 1, trackCellPosition.y);
			}
			
			if (this.trackCellIsStraightAnswer(this.trackMaze, trackCellPosition.x - 1, trackCellPosition.y, true))
			{
				candidates[validCandidateCount++] = new MazeGenerator.CellPosition(trackCellPosition.x - 1, trackCellPosition.y);
			}
			
			// Randomize.
			for (int j = 0; j < validCandidateCount; ++j)
			{
				// The neighbours are shuffled in the same way as above, so the chosen track is
				// random.
				int randomIndex = Random.Range(0, validCandidateCount);
				if (randomIndex != j)
				{						
					MazeGenerator.CellPosition tmpCell = candidates[j];
					candidates[j] = candidates[randomIndex];				
					candidates[randomIndex] = tmpCell;
				}
			}
			
			// The first neighbour not already targeted by another switch is used, so each track
			// cell has at most one switch. If every neighbour is taken, this candidate gets no
			// switch.
			for (int j = 0; j < validCandidateCount; ++j)
			{	
				MazeGenerator.CellPosition candidateCell = candidates[j];
										
				// Make sure that the candidate cell is not a track cell that is already used:
				bool used = false;
				for (int k = 0; k < trackCellsWithSwitches.Count; ++k)
				{
					if (trackCellsWithSwitches[k].Equals(candidateCell))
					{					
						used = true;
						break;
					}
				}	
				
				// The candidate has not been used, so use it.
				if (!used)					
				{									
					trackCellsWithSwitches.Add(candidateCell);
					switchPositions.Add(trackCellPosition);
					
					// Add a track switch object
					Vector3 position = this.trackCellLocalPosition(trackCellPosition.x, trackCellPosition.y);
					// z is set to 0, replacing the -25 depth that trackCellLocalPosition gives
					// track pieces.
					position.z = 0.0f;
					GameObject trackSwitchObject = Instantiate(this.TrackSwitchPrefab) as GameObject;	
					trackSwitchObject.SetActive(true);
					trackSwitchObject.transform.parent = contentTransform;
					trackSwitchObject.transform.localPosition = position;
					
					// Orient the switch so that it opens the way to the candidate track cell:
					if (candidateCell.x < trackCellPosition.x)
					{ // West
						// The rotation points the switch at its target cell: west 0, east 180,
						// north -90, south 90 degrees.
						trackSwitchObject.transform.localEulerAngles = new Vector3(0, 0, 0);										
					}
					else if (candidateCell.x > trackCellPosition.x)
					{ // East
						trackSwitchObject.transform.localEulerAngles = new Vector3(0, 0, 180);					
					}
					else if (candidateCell.y > trackCellPosition.y)
					{ // North
						trackSwitchObject.transform.localEulerAngles = new Vector3(0, 0, -90);					
					}
					else
					{ // South
						trackSwitchObject.transform.localEulerAngles = new Vector3(0, 0, 90);
					}					
					
					Transform candidateTransform = contentTransform.FindChild(string.Format(kTrackNameFormat, candidateCell.x, candidateCell.y));					
					// Switches turn clockwise when mixing is allowed without double-back (Wood,
					// Copper and the defaults). They turn anticlockwise when mixing is off
					// (Silver), and each one picks at random when both flags are set (Platinum,
					// Gold).
					bool isClockwise = true;
					if (!allowMixingSwitches)
					{
						isClockwise = false;
					}
					
					if (allowMixingSwitches && allowDoubleBack)
					{
						isClockwise = Random.value < 0.5f;
					}					
					
					// Hook up the track switch to point to the correct track.					
					MineCartTrackSwitchController trackSwitchController = trackSwitchObject.GetComponent<MineCartTrackSwitchController>();
					// The switch is bound to the target track piece, found by its cell name, and
					// given the level's required angle. OnTrackSwitched is subscribed so each
					// switch triggers the completion check.
					trackSwitchController.LinkTrack(candidateTransform);
					trackSwitchController.IsClockwise = isClockwise;
					trackSwitchController.RotarySwitch.RequiredAngle = switchAngle;		
					trackSwitchController.AudioManager = this.gameController.AudioManager;
					trackSwitchController.OnSwitched += OnTrackSwitched;			
					this.switches.Add(trackSwitchController);
					
					// Now we have one switch added.  Continue.					
					trackSwitchesToPlace++;
					break;
				}				
			}
		}
		
		// Add props to fill in the blanks:
		List<MazeGenerator.CellPosition> propCellPositions = new List<MazeGenerator.CellPosition>();
		// Prop candidates are all cells that hold neither track nor a switch.
		for (int x = 0; x < this.trackMaze.Width; ++x)
		{
			for (int y = 0; y < this.trackMaze.Height; ++y)
			{
				bool isUsed = this.trackMaze.IsAnswerCell(x, y);
				if (!isUsed)
				{
					foreach (MazeGenerator.CellPosition cell in switchPositions)
					{
						if (cell.x == x && cell.y == y)
						{
							isUsed = true;
							break;
						}
					}
				}
				
				if (!isUsed)
				{
					// This is an unused cell
					propCellPositions.Add(new MazeGenerator.CellPosition(x, y));
				}
			}
		}
				
		// Randomize prop positions
		for (int i = 0; i < propCellPositions.Count; ++i)
		{
			// The prop cells are shuffled so that the thinning below removes random cells.
			int randomIndex = Random.Range(0, propCellPositions.Count);
			if (randomIndex != i)
			{						
				MazeGenerator.CellPosition tmpCell = propCellPositions[i];
				propCellPositions[i] = propCellPositions[randomIndex];				
				propCellPositions[randomIndex] = tmpCell;
			}
		}		
		
		// Axe any cell that is too close to another prop.			
		for (int i = propCellPositions.Count - 1; i > 0; --i)
		{			
			// The list is thinned from the end backwards. A prop is dropped if its Manhattan
			// distance to another remaining prop or to a switch is below 2, i.e. it shares an
			// edge. For example, (1,1) and (1,2) are 1 apart and one of them goes, while the
			// diagonal pair (1,1) and (2,2) are 2 apart and both stay.
			bool axedCell = false;
			for (int j = 0; j < propCellPositions.Count; ++j)
			{			
				if (i != j)
				{
					if (Mathf.Abs(propCellPositions[i].x - propCellPositions[j].x) + Mathf.Abs(propCellPositions[i].y - propCellPositions[j].y) < 2)
					{		
						propCellPositions.RemoveAt(i);
						axedCell = true;
						break;
					}
				}
			}
			
			// This is skipped once the prop has been removed, since index i would then point at a
			// different entry or past the end.
			if (!axedCell)
			{
				foreach (MazeGenerator.CellPosition cellPosition in switchPositions)
				{
					if (Mathf.Abs(propCellPositions[i].x - cellPosition.x) + Mathf.Abs(propCellPositions[i].y - cellPosition.y) < 2)
					{
						propCellPositions.RemoveAt(i);
						axedCell = true;
						break;
					}
				}
			}			
		}				
		
		// Add some props.
		
		// Make sure all the activities are not on.
		foreach (GameObject go in this.ActivityPrefabs)
		{
			// The activity templates are switched off so that only the placed instances appear.
			// Each instance is activated after it is positioned.
			go.SetActive(false);
		}
		
		for (int i = 0; i < propCellPositions.Count; ++i)
		{
			// Nearly every remaining prop cell gets an activity (probability 0.9999).
			if (Random.value < 0.9999f)
			{	
				// Pick an activity
				GameObject activityPrefab = this.ActivityPrefabs[Random.Range(0, this.ActivityPrefabs.Length)];
			
				MazeGenerator.CellPosition cellPosition = propCellPositions[i];
				GameObject go = Instantiate(activityPrefab) as GameObject;
				Vector3 position = this.trackCellLocalPosition(cellPosition.x, cellPosition.y);
				position.z = 0.0f;
				go.transform.parent = contentTransform;
				go.transform.localPosition = position;					
				// A random quarter turn of 0, 90, 180 or 270 degrees varies the look of the props.
				go.transform.Rotate(0, 0, 90 * Random.Range(0, 4));
				go.SetActive(true);
				
				// Flowers inside an activity share the maze's default parallax manager.
				EnvironmentFlowerController flower = go.GetComponentInChildren<EnvironmentFlowerController>();
				if (flower != null)
				{
					flower.ParallaxManager = this.mazeController.DefaultParallaxManager;
				}
			}
		}		
		
		// Now, position the TrackEnd controller
		Transform endTrackTransform = contentTransform.FindChild(string.Format(kTrackNameFormat, this.trackMaze.Solution.EndCellPosition.x, this.trackMaze.Solution.EndCellPosition.y));
		// The track end takes the position and rotation of the end-cell track piece, found by its
		// name.
		this.TrackEnd.transform.parent = contentTransform;
		this.TrackEnd.transform.localEulerAngles = endTrackTransform.localEulerAngles;
		this.TrackEnd.transform.localPosition = endTrackTransform.transform.localPosition;		
		
		// Position the ShackStart controller, and point it in the direction of the first track.
		Transform startTrackTransform = contentTransform.FindChild(string.Format(kTrackNameFormat, 
			this.trackMaze.Solution.StartCellPosition.x, this.trackMaze.Solution.StartCellPosition.y));	
		// The shack sits on the start piece, moved one unit along its local z (Translate defaults
		// to self space). The start piece's renderer is hidden so only the shack shows there.
		this.ShackStart.transform.parent = contentTransform;		
		this.ShackStart.transform.localEulerAngles = Vector3.zero;
		this.ShackStart.transform.localPosition = startTrackTransform.transform.localPosition;
		this.ShackStart.transform.Translate(0, 0, 1);	
		startTrackTransform.renderer.enabled = false;
		
		// The shack is turned to face the start piece's exit: east 0, west 180, north 90, south
		// -90 degrees.
		switch (startTrackTransform.GetComponent<MineCartTrackController>().ExitSide)
		{
			case TileSideEnum.EastSide: 
				this.ShackStart.transform.localEulerAngles = new Vector3(0, 0, 0);
				break;
			case TileSideEnum.WestSide: 
				this.ShackStart.transform.localEulerAngles = new Vector3(0, 0, 180);
				break;
			case TileSideEnum.NorthSide: 
				this.ShackStart.transform.localEulerAngles = new Vector3(0, 0, 90);
				break;
			case TileSideEnum.SouthSide: 
				this.ShackStart.transform.localEulerAngles = new Vector3(0, 0, -90);
				break;
			
		}
								
		// Loading is enabled and routed to onMineCartLoaded, which starts a launch.
		this.ShackStart.GameController = this.GameController;
		this.ShackStart.CanLoad = true;
		this.ShackStart.OnLoaded += onMineCartLoaded;		
		this.ShackStart.Reset();
		
		// The base build runs after the track is laid and before the gate is attached to the
		// transition.
		base.OnTileBuild();	
						
		// A random gate design is used. Its sign events drive the hints, and its opening
		// re-enables the exit.
		GameObject gatePrefab = this.GatePrefabs[Random.Range(0, this.GatePrefabs.Length)];
		GameObject gateObject = Instantiate(gatePrefab) as GameObject;		
		this.addGateToTransition(gateObject.transform);
		this.gate = gateObject.GetComponent<AdventureGateController>();		
		this.gate.OnSignApproached += GateSignApproached;
		this.gate.OnOpened += GateOpened;				
		
		// Two copies of the entry sign's display item, at 0.85 scale, go on the gate sign and the
		// track-end sign. OnTrackSwitched replaces them with cart copies once the track is
		// complete.
		GameObject displayItemPrefab = this.Sign.GetComponent<AdventureSignController>().DisplayItem;
		GameObject displayItem = Instantiate(displayItemPrefab) as GameObject;	
		displayItem.transform.eulerAngles = Vector3.zero;
		displayItem.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
		this.gate.SignDisplayItem = displayItem;						
		
		GameObject displayItem2 = Instantiate(displayItemPrefab) as GameObject;	
		displayItem2.transform.eulerAngles = Vector3.zero;
		displayItem2.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
		this.TrackEnd.Sign.DisplayItem = displayItem2;
		
		this.PlaceEntrySign(this.Sign, this.CellPosition(this.EntryPosition), this.CellAt(this.EntryPosition), this.EntrySide);		
	}		
	
	/// <summary>
	/// True when the cells differ by at most one on both axes, so equal, edge-adjacent and diagonal
	/// cells all count. For example, (2,3) and (3,4) are too close, while (2,3) and (4,3) are not
	/// (dx = -2).
	/// </summary>
	bool isTooClose(MazeGenerator.CellPosition cell1, MazeGenerator.CellPosition cell2)
	{
		int xDistance = cell1.x - cell2.x;
		if (xDistance > 1 || xDistance < -1) {
			return false;
		}
		
		int yDistance = cell1.y - cell2.y;
		if (yDistance > 1 || yDistance < -1) {
			return false;
		}
				
		return true;
	}
	
	/// <summary>
	/// After the base start, the tile transition is switched off, so the exit stays blocked until
	/// GateOpened turns it back on.
	/// </summary>
	protected override IEnumerator OnTileStart()
	{
		yield return StartCoroutine(base.OnTileStart());
					
		transitionController.IsEnabled = false;			
	}		
	
	/// <summary>
	/// From Gold level upward no hint is given. Otherwise the camera shows the first incomplete
	/// track while the track is unfinished, or the cart once it is finished and the gate is still
	/// shut.
	/// </summary>
	public void GateSignApproached(AdventureSignController signController)
	{				
		// If you haven't completed the track, highlight the next switch.
		// Otherwise, highlight the mine cart. 
				
		if (this.gameController.Adventure.Level >= LevelEnum.GoldLevel)
		{
			return;
		}	
		
		if(!this.isTrackCompleted)
		{
			StartCoroutine(this.locateSwitch());
		}
		else
		{
			if (!this.gate.IsOpen)
				StartCoroutine(this.locateCart());
		}
	}
	
	/// <summary>
	/// Finds the first track in path order that is not completed, then pans the camera to it and
	/// back.
	/// </summary>
	IEnumerator locateSwitch()
	{
		// Highlight the next switch.
		
		MineCartTrackController incompleteTrack = null;
		for (int i = 0; i < this.tracks.Length; ++i)
		{
			if (!this.tracks[i].IsCompleted)
			{
				incompleteTrack = this.tracks[i];
				break;
			}
		}						

		// Input and camera tracking are off for the 2-second pause and the pan, and are restored
		// afterwards.
		this.gameController.IsEnabled = false;
		this.gameController.IsTracking = false;		
					
		yield return new WaitForSeconds(2);
		
		Vector3 endPosition = incompleteTrack.transform.position;
		yield return StartCoroutine(this.HelperPanAndReturn(endPosition));
								
		this.gameController.IsEnabled = true;
		this.gameController.IsTracking = true;
	}
		
	/// <summary>
	/// Same pan-and-return as locateSwitch, but it targets the mine cart.
	/// </summary>
	IEnumerator locateCart()
	{
		// Highlight the cart.
		
		this.gameController.IsEnabled = false;
		this.gameController.IsTracking = false;
		
		yield return new WaitForSeconds(2);
		
		Vector3 endPosition = this.MineCart.transform.position;
		yield return StartCoroutine(this.HelperPanAndReturn(endPosition));
			
		this.gameController.IsEnabled = true;
		this.gameController.IsTracking = true;
	}
	
	/// <summary>
	/// The gate is open, so the transition blocked in OnTileStart is re-enabled.
	/// </summary>
	public void GateOpened()
	{					
		transitionController.IsEnabled = true;
	}	
	
	/// <summary>
	/// Every switch event plays praise, then checks all tracks. The scan has no early exit, but the
	/// result is the same.
	/// </summary>
	public void OnTrackSwitched()
	{		
		StartCoroutine(NarrationController.Manager.GoodJob(0.5f));
		
		bool isCompleted = true;
		for (int i = 0; i < this.tracks.Length; ++i)
		{
			if (!this.tracks[i].IsCompleted)
			{
				isCompleted = false;
			}
		}
		
		// Once the track is complete, the gate, entry and track-end signs each get their own
		// 0.65-scale copy of the cart. The copies are separate because each sign owns its display
		// object.
		if (isCompleted)
		{
			this.isTrackCompleted = true;
			
			GameObject displayItem = Instantiate(this.MineCart.gameObject) as GameObject;	
			displayItem.transform.localScale = new Vector3(0.65f, 0.65f, 0.65f);
			displayItem.transform.eulerAngles = new Vector3(0, 0, 0);
			this.gate.Sign.DisplayItem = displayItem;					
			
			GameObject displayItem2 = Instantiate(this.MineCart.gameObject) as GameObject;	
			displayItem2.transform.localScale = new Vector3(0.65f, 0.65f, 0.65f);
			displayItem2.transform.eulerAngles = new Vector3(0, 0, 0);
			this.Sign.GetComponent<AdventureSignController>().DisplayItem = displayItem2;		
			
			GameObject displayItem3 = Instantiate(this.MineCart.gameObject) as GameObject;	
			displayItem3.transform.localScale = new Vector3(0.65f, 0.65f, 0.65f);
			displayItem3.transform.eulerAngles = new Vector3(0, 0, 0);
			this.TrackEnd.Sign.DisplayItem = displayItem3;			
		}
	}			
	
	/// <summary>
	/// True only for a solution cell that is open on both east and west, or on both north and
	/// south. Bends and cells off the path return false.
	/// </summary>
	bool trackCellIsStraightAnswer(MazeGenerator.Maze trackMaze, int x, int y, bool blockEnds)
	{		
		if (trackMaze.IsAnswerCell(x, y))
		{				 				
			// With blockEnds set, the first two and last two path cells are rejected. For a
			// 20-cell solution, indices 0, 1, 18 and 19 are excluded.
			if (blockEnds) 
			{
				MazeGenerator.CellPosition cell = new MazeGenerator.CellPosition(x, y);
				if (cell.Equals(trackMaze.Solution.CellPositionArray[0])) return false;
				if (cell.Equals(trackMaze.Solution.CellPositionArray[1])) return false;				
				if (cell.Equals(trackMaze.Solution.CellPositionArray[trackMaze.Solution.CellPositionCount - 1])) return false;
				if (cell.Equals(trackMaze.Solution.CellPositionArray[trackMaze.Solution.CellPositionCount - 2])) return false;
			}
			
			MazeGenerator.Cell candidateCell = trackMaze.CellAt(x, y);		
			// check horizontal
			if (!candidateCell.HasWall(MazeGenerator.CellDirection.East) && !candidateCell.HasWall(MazeGenerator.CellDirection.West)) return true;
			// check vertical
			if (!candidateCell.HasWall(MazeGenerator.CellDirection.North) && !candidateCell.HasWall(MazeGenerator.CellDirection.South)) return true;
		}
		
		return false;
	}
			
	/// <summary>
	/// Gives a cell's centre relative to the maze centre. For x = 0 this is -1792 + 0.5 * 512 =
	/// -1536, and x = 3 gives 0.
	/// </summary>
	Vector3 trackCellLocalPosition(int x, int y)
	{
		Vector3 position = Vector3.zero;
		position.x = -1 * kTrackMazeWidth / 2 + (x + 0.5f) * kTrackCellWidth;
		position.y = -1 * kTrackMazeHeight / 2 + (y + 0.5f) * kTrackCellHeight;
		// Integer arithmetic gives -50 / 2 = -25, the depth for track pieces.
		position.z = -1 * 25 * 2 / 2; 
		return position;
	}
	
	/// <summary>
	/// Each load starts one launch coroutine.
	/// </summary>
	void onMineCartLoaded(ActorController actor)
	{
		StartCoroutine(launch(actor));
	}
			
	/// <summary>
	/// Moves the cart over the path in a time set by its length divided by kCameraPanSpeed, so
	/// speed stays constant whatever the path length. A backward move reverses the path.
	/// </summary>
	IEnumerator cartMove(Vector3[] path, bool moveForward)
	{
		if (!moveForward)
		{
			path = PathController.Reverse(path);
		}
		
		float pathLength = PathController.PathLength(path);
		// If the path has zero length, duration is zero and the first frame's division gives
		// infinity. Clamp01 then takes time straight to 1.
		float duration = pathLength / kCameraPanSpeed;

		Transform cartTransform = this.MineCart.transform;		
		// Starting from path[0] lets the first heading be measured from the path's start.
		Vector3 lastLocalPosition = path[0];
		Vector3 cartLocalEulerAngles = cartTransform.localEulerAngles;
		audioManager.PlayLoop("MineCartRolling");
		cartTransform.animation.Play();
		float time = 0;
		while (time < 1.0f)
		{
			// Normalised time advances each frame and is clamped so the last frame lands exactly
			// on the path's end.
			time = Mathf.Clamp01(time + Time.deltaTime / duration);
			Vector3 localPosition = Vector3Easing.InterpolatePath(path, time);
			cartTransform.localPosition = localPosition;
			
			// Heading follows the direction of travel. When reversing, 180 is added so the cart
			// keeps its forward-facing heading while rolling backwards. The turn is eased with
			// LerpAngle at a rate of deltaTime * 10.
			float angle = PathController.AngleBetween(lastLocalPosition, localPosition);
			if (!moveForward) 
			{
				angle += 180;
			}
			
			cartLocalEulerAngles.z = Mathf.LerpAngle(cartLocalEulerAngles.z, angle, Time.deltaTime * 10f);						
			cartTransform.localEulerAngles = cartLocalEulerAngles;
			
			lastLocalPosition = localPosition;
			yield return null;		
		}
		
		audioManager.StopLoop("MineCartRolling");
		cartTransform.animation.Stop();
	}				
	
	/// <summary>
	/// Runs one ride: waits, measures how far the completed track reaches, drives the cart, then
	/// handles either the crash or the finish.
	/// </summary>
	IEnumerator launch(ActorController actor)
	{	
		yield return new WaitForSeconds(0.5f);
		
		// endCellIndex is the last index of the unbroken run of completed tracks from the start.
		// With tracks 0 to 7 complete and track 8 not, it is 7; if track 0 is incomplete it stays
		// 0.
		int endCellIndex = 0;
		for (int i = 0; i < this.tracks.Length; ++i)
		{
			if (this.tracks[i].IsCompleted)
			{
				endCellIndex = i;
			}
			else 
			{
				break;
			}
		}		
		
		// The ride succeeds only if that run reaches the last track piece.
		bool isCompleted = endCellIndex == this.tracks.Length - 1;
		
		// The cart's route is built from the track pieces up to endCellIndex.
		Vector3[] path = this.cartPath(endCellIndex, isCompleted);
		
		// Move the cart.forward:
		yield return StartCoroutine(cartMove(path, true));
		
		// Play a fast crash noise.
		audioManager.Play("MineCartCrash");
		
		// At this point, the cart has crashed.
		// Dump the actor out above the track.
		// Move the cart backwards.
		if (!isCompleted)
		{
			// On a crash the rider is thrown out, and the cart rolls back along the same path
			// after a second.
			StartCoroutine(eject(actor, isCompleted));
			yield return new WaitForSeconds(1.0f);					
			yield return StartCoroutine(cartMove(path, false));
		}
		// If finished, wait for the rider to complete.
		else
		{
			// On success all three signs are disabled, the track end plays its finish, and the
			// camera pans to the exit. The gate opens, the camera returns, and the rider gets off
			// without being thrown.
			this.gate.Sign.IsEnabled = false;
			this.TrackEnd.Sign.IsEnabled = false;
			this.Sign.GetComponent<AdventureSignController>().IsEnabled = false;
			
			StartCoroutine(TrackEnd.TrackCompleted());
			yield return new WaitForSeconds(2);
						
			gameController.AudioManager.Play("Right");			
			StartCoroutine(NarrationController.Manager.GoodJob(1.25f));
			
			// Tracking is off during the camera pan and restored once the camera has returned.
			this.gameController.IsTracking = false;
			
			Vector3 fromPosition = this.cameraController.transform.position;
			Vector3 toPosition = this.CellPosition(this.exitPosition.X, this.exitPosition.Y);
			yield return StartCoroutine(this.cameraController.MoveTo(toPosition, kCameraPanSpeed, Vector3Easing.EaseTypeEnum.EaseInOutQuad, 0f, false));
			yield return StartCoroutine(this.gate.Open(false));
			yield return StartCoroutine(this.cameraController.MoveTo(fromPosition, kCameraPanSpeed, Vector3Easing.EaseTypeEnum.EaseInOutQuad, 0f, false)); 
	
			this.gameController.IsTracking = true;
			
			StartCoroutine(eject(actor, isCompleted));
		}
				
		// After a crash the shack can be loaded again for another try; after success it stays
		// closed.
		this.ShackStart.CanLoad = !isCompleted;
	}		
	
	/// <summary>
	/// The actor is detached from the cart first so it can move on its own.
	/// </summary>
	IEnumerator eject(ActorController actor, bool isCompleted)
	{
		actor.transform.parent = null;
		if (!isCompleted)
		{						
			float distance = 350;
			Vector3 endPosition = actor.transform.position;			
			endPosition.z = kEnvironmentBugZ;	
			// The rider is thrown 350 units along the direction 90 degrees from its own z
			// rotation, at the bug's depth, in 0.25 s, then plays its hit reaction.
			endPosition += PathController.ProjectedOffset(actor.transform.eulerAngles.z + 90, distance);			
			yield return StartCoroutine(Vector3Easing.MoveTo(actor.transform, endPosition, 0.25f, Vector3Easing.EaseTypeEnum.Linear));
			yield return StartCoroutine(actor.HitAndWait());
		}			
		
		// The bug is re-enabled on both outcomes.
		this.GameController.Bug.IsEnabled = true;
	}	
	
	/// <summary>
	/// Builds the cart route by joining each track piece's own path from piece 1 to toCellIndex.
	/// Piece 0, under the shack, is left out.
	/// </summary>
	Vector3[] cartPath(int toCellIndex, bool isCompleted)
	{
		List<Vector3> localPath = new List<Vector3>();
				
		// The first point of each piece's path is dropped.
		for (int i = 1; i <= toCellIndex; ++i)
		{			
			Vector3[] cellPath = this.tracks[i].Path(true, -40);
			for (int j = 1; j < cellPath.Length; ++j)
			{
				localPath.Add(cellPath[j]);
			}
		}	
		
		// On a finished track the last two points are removed, so the cart stops short of the end
		// of the final piece.
		if (isCompleted)
		{
			localPath.RemoveAt(localPath.Count - 1);
			localPath.RemoveAt(localPath.Count - 1);
		}
		
		Vector3[] path = localPath.ToArray();
		
		// Points closer than 25 units are merged, the spacing is evened to 25, and ModifyPath is
		// applied over the full range.
		path = PathController.RemoveCloseProximity(path, 25f);
		path = PathController.EqualizeBezierPath(path, 25f);
		path = PathController.ModifyPath(path, 0, path.Length - 1, true, true);
		
		return path;
	}
	
	/// <summary>
	/// The hint goes to the nearest unswitched switch, to the cart if every switch is done and the
	/// gate is shut, or to the exit otherwise.
	/// </summary>
	public override IEnumerator ShowHelp ()
	{
		// Find closest unopened switch, or find cart.
		MineCartTrackSwitchController closestSwitch = null;
		// closestSwitch == null makes the first unswitched switch the starting best. Squared
		// distance is enough for comparing which is nearer.
		float closestDistance = 0.0f;
		foreach (MineCartTrackSwitchController switchController in this.switches)
		{
			if (!switchController.IsSwitched)
			{
				float distance = (switchController.transform.position - this.GameController.Bug.transform.position).sqrMagnitude;				
				if (distance < closestDistance || closestSwitch == null)
				{
					closestSwitch = switchController;
					closestDistance = distance;
				}
			}
		}
		
		// The walk is routed over a navigation grid with one node per maze cell, then smoothed to
		// 100-unit spacing before it is shown.
		if (closestSwitch != null)
		{
			Vector3[] navigationGrid = PathController.NavigationGridCreate(this.BottomLeft, this.Size, 
				new Vector2(kTrackCellWidth, kTrackCellHeight));		
			Vector3[] path = PathController.NavigationGridFindPath(navigationGrid, this.GameController.Bug.transform.position, 
				closestSwitch.transform.position, -50);
			
			path = PathController.EqualizeBezierPath(path, 100f); 
			path = PathController.ModifyPath(path, 0, path.Length - 1, true, true);
							
			yield return StartCoroutine(this.HelperPathShow(path));					
		}
		else if (!this.gate.IsOpen)
		{
			// Same route-finding as for a switch, but the target is the mine cart.
			Vector3[] navigationGrid = PathController.NavigationGridCreate(this.BottomLeft, this.Size, 
				new Vector2(kTrackCellWidth, kTrackCellHeight));		
			Vector3[] path = PathController.NavigationGridFindPath(navigationGrid, this.GameController.Bug.transform.position, 
				this.MineCart.transform.position, -50);
			
			path = PathController.EqualizeBezierPath(path, 100f); 
			path = PathController.ModifyPath(path, 0, path.Length - 1, true, true);
			
			yield return StartCoroutine(this.HelperPathShow(path));
		}
		else
		{
			yield return StartCoroutine(this.HelperPathShowTo(this.exitPosition));
		}
	}		
}
