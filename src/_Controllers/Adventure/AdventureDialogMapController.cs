/*
 * Lays out an adventure's tiles as a scaled, jittered grid and draws a dotted path through them,
 * reusing tile and dot objects from one adventure to the next. LoadExisting and OnEnable place
 * everything at once. UpdateWithNew pulls the current pieces toward the centre, spins the map,
 * rebuilds the tiles and dots, then moves them out to their new spots. calculatePositions must run
 * before createTiles and pathCreateDots, because both read layoutScale and the tile positions.
 * updateIndex is shared by UpdateWithNew, Collapse and Expand, so a newer update stops an older
 * one partway through its animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureDialogMapController : MonoBehaviour 
{
	const float kMapSpacingX = 250;
	const float kMapSpacingY = 225;

	const float kMapMaxWidth = 700;
	const float kMapMaxHeight = 350;

	const float kTileZ = -5;
	const float kPathZ = -2;

	const float kPathSpacing = 25;

	const float kSwirlDuration = 0.3f;

	public Transform Pin;
	public GameObject TilePrefab;
	public GameObject DotPrefab;
	public Transform FinishCircle;
	public Transform StartArrow;

	/// <summary>
	/// The adventure on display; every layout method reads its dimensions and tiles from here.
	/// </summary>
	Adventure adventure;

	/// <summary>
	/// Stops Swirl calls from overlapping and stacking extra rotations.
	/// </summary>
	bool isSwirling = false;
	/// <summary>
	/// Set once any adventure has been shown. OnEnable rebuilds only after that, and UpdateWithNew
	/// uses it to skip the animations the first time.
	/// </summary>
	bool hasLoaded = false;


	/// <summary>
	/// Each UpdateWithNew call increments this. Coroutines keep their own copy and quit as soon as
	/// it moves on.
	/// </summary>
	int updateIndex = 0;

	/// <summary>
	/// Tile objects and their target positions share indexes with adventure.Tiles; this count is
	/// the number of live tile objects.
	/// </summary>
	int layoutTileCount = 0;
	Vector3[] layoutTilePositions = null;
	Transform[] layoutTileTransforms = null;

	/// <summary>
	/// Dot objects and their target positions, rebuilt by pathCreateDots.
	/// </summary>
	int layoutPathCount = 0;
	Vector3[] layoutPathPositions = null;
	Transform[] layoutPathTransforms = null;

	/// <summary>
	/// Shrink factor, never above 1, that fits the grid inside kMapMaxWidth by kMapMaxHeight. It
	/// scales tile positions, tile and dot sizes, and path spacing.
	/// </summary>
	float layoutScale = 1;

	void Awake()
	{
		// inactive our copied objects
		TilePrefab.SetActive(false);
		DotPrefab.SetActive(false);

		Pin.gameObject.SetActive(false);
		FinishCircle.gameObject.SetActive(true);
        if (StartArrow != null) StartArrow.gameObject.SetActive(true);
    }

    void OnEnable()
    {
		// A swirl cut off before it finishes would leave this flag set and block every later
		// swirl.
		isSwirling = false;

		// reset rotation to none
		transform.eulerAngles = Vector3.zero;

		// rebuild everything, just in case this is being displayed having
		// completed a new adventure that we need to refresh
		if (hasLoaded)
		{
			// New jitter is rolled each time, so tiles land in slightly different places than
			// before.
			calculatePositions();
			createTiles();
			positionTilesInstantly();
		}
    }

	/// <summary>
	/// Does nothing before any layout exists or for an index outside it. Otherwise it places the
	/// pin on the tile, moved 10 units along -z.
	/// </summary>
	public void ShowPin(int index)
	{
		if (layoutTilePositions == null) return;
		if (index < 0) return;
		if (index >= layoutTilePositions.Length) return;

		Pin.gameObject.SetActive(true);
		Pin.localPosition = layoutTilePositions[index] + new Vector3(0, 0, -10);
	}

	public void LoadExisting(Adventure existingAdventure)
	{
		adventure = existingAdventure;

		calculatePositions();
		createTiles();
		pathCreateDots();

		positionTilesInstantly();

		hasLoaded = true;
	}

	public IEnumerator UpdateWithNew(Adventure newAdventure)
	{
		// Only the very first call skips the collapse, swirl and expand animations.
		bool isFirstLoad = !hasLoaded;
		hasLoaded = true;

		updateIndex++;
		int currentIndex = updateIndex;

		adventure = newAdventure;

		// Existing pieces are pulled to the centre before the layout changes.
		if (!isFirstLoad)
			yield return StartCoroutine(Collapse());
		if (currentIndex != updateIndex) yield break;

		calculatePositions();

		// Swirl is started without waiting for it. Tiles are therefore rebuilt 0.15 s into the 0.3
		// s spin.
		if (!isFirstLoad)
			StartCoroutine(Swirl());
		if (currentIndex != updateIndex) yield break;

		if (!isFirstLoad)
			yield return new WaitForSeconds(0.15f);
		if (currentIndex != updateIndex) yield break;

		// Reused tiles keep their collapsed positions and new tiles start at the centre, which is
		// where Expand moves them from.
		createTiles();
		pathCreateDots();

		if (!isFirstLoad)
			yield return new WaitForSeconds(0.15f);
		if (currentIndex != updateIndex) yield break;

		if (!isFirstLoad)
			StartCoroutine(Expand());
		if (currentIndex != updateIndex) yield break;

		// With no earlier layout to animate from, the first load snaps everything into place.
		if (isFirstLoad)
			positionTilesInstantly();
	}

	/// <summary>
	/// Example: a 4×2 grid spans 750×225. The width exceeds 700, so w = 750/700 ≈ 1.07 and h =
	/// 225/350 ≈ 0.64. The larger ratio wins, giving layoutScale ≈ 0.93.
	/// </summary>
	void calculatePositions()
	{
		// calculate the layout for the map
		float layoutWidth = (adventure.DimensionX - 1) * kMapSpacingX;
		float layoutHeight = (adventure.DimensionY - 1) * kMapSpacingY;
		
		layoutScale = 1;
		if (layoutWidth > kMapMaxWidth || layoutHeight > kMapMaxHeight)
		{
			float w = layoutWidth / kMapMaxWidth;
			float h = layoutHeight / kMapMaxHeight;
			
			if (w > h) layoutScale = 1 / w;
			else layoutScale = 1 / h;
		}
		
		layoutTilePositions = new Vector3[adventure.Tiles.Length];
		for (int i = 0; i < adventure.Tiles.Length; i++)
		{
			TileConfigurationStruct tile = adventure.Tiles[i];
			// Subtracting half the span centres the grid on the map's origin. The random 0–1 added
			// to kTileZ keeps overlapping tiles from sharing a depth.
			Vector3 position = new Vector3(tile.X * kMapSpacingX, tile.Y * kMapSpacingY, 0) + 
												new Vector3(-layoutWidth * 0.5f, -layoutHeight * 0.5f,
											    kTileZ + Random.value);
			// The integer overload of Random.Range gives a jitter of -10 to 9. It is added before
			// scaling, so it shrinks along with the grid.
			position += new Vector3(Random.Range(-10, 10), Random.Range(-10, 10), 0);
			position.x *= layoutScale;
			position.y *= layoutScale;
			layoutTilePositions[i] = position;
		}
	}

	void createTiles()
	{
		// The arrow and circle are parented to tiles. Moving them back onto the map first stops
		// them being destroyed along with a surplus tile.
		FinishCircle.parent = transform;
		if (StartArrow != null) StartArrow.parent = transform;
		
		// create new list of tiles
		int tileCount = adventure.Tiles.Length;
		// Objects are reshuffled only when the count changes. Example: going from 5 tiles to 3
		// keeps the first 3 and destroys the other 2; going from 3 to 5 keeps all 3 and makes 2
		// more.
		if (tileCount != layoutTileCount)
		{
			// create tiles to match adventures
			int tileIndex = 0;
			Transform[] tiles = new Transform[tileCount];
			for (int i = 0; i < tileCount; i++)
			{
				if (i < layoutTileCount)
				{
					tiles[tileIndex++] = layoutTileTransforms[i];
					layoutTileTransforms[i] = null;
				}
			}
			
			// destroy any left over tiles
			for (int i = 0; i < layoutTileCount; i++)
			{
				if (layoutTileTransforms[i] != null)
				{
					Destroy(layoutTileTransforms[i].gameObject);
					layoutTileTransforms[i] = null;
				}
			}
			
			// create additional tiles
			while (tileIndex < tileCount)
			{
				GameObject tileObject = Instantiate(TilePrefab) as GameObject;
				tileObject.SetActive(true);
				tileObject.transform.parent = transform;
				tileObject.transform.localPosition = Vector3.zero;
                tileObject.transform.localEulerAngles = Vector3.zero;
				tiles[tileIndex++] = tileObject.transform;
			}
			
			layoutTileCount = tileCount;
			layoutTileTransforms = tiles;
		}
		
		// configure tiles to new adventure details
		for (int i = 0; i < layoutTileCount; i++)
		{
			layoutTileTransforms[i].localScale = new Vector3(layoutScale, layoutScale, layoutScale);
			
			TileConfigurationStruct tile = adventure.Tiles[i];
			
			// Maze activities pick the sprite by tag, all others by name. A null choice falls back
			// to AdventureUnknown.
			string sprite = tile.MetaData.Name;
			tk2dSprite tileSprite = (layoutTileTransforms[i]).GetComponent<tk2dSprite>();
			if (adventure.Activity == ActivityEnum.ColorMaze) sprite = tile.MetaData.Tag;
			if (adventure.Activity == ActivityEnum.TraceMaze) sprite = tile.MetaData.Tag;
			if (adventure.Activity == ActivityEnum.LetterMaze) sprite = tile.MetaData.Tag;
			if (adventure.Activity == ActivityEnum.NumberMaze) sprite = tile.MetaData.Tag;
			if (sprite == null) sprite = "AdventureUnknown";
			
			// An id of 0 is treated as not found, which also shows the unknown sprite.
			int spriteIndex = tileSprite.GetSpriteIdByName(sprite);
			if (spriteIndex != 0) tileSprite.SetSprite(spriteIndex);
			else tileSprite.SetSprite("AdventureUnknown");
			
			// The first tile gets the start arrow to its left and the last tile gets the finish
			// circle. A one-tile adventure carries both.
			if (i == 0 && StartArrow != null)
			{
				StartArrow.parent = tileSprite.transform;
				StartArrow.localPosition = new Vector3(-90, 0, 0.1f);
                StartArrow.localScale = new Vector3(0.75f, 0.75f, 0.75f);
	            StartArrow.localEulerAngles = Vector3.zero;
			}
			if (i == layoutTileCount - 1) 
			{
				FinishCircle.parent = tileSprite.transform;
				FinishCircle.localPosition = new Vector3(0, 0, 0.1f);
				FinishCircle.localScale = new Vector3(1, 1, 1);
			}
		}
	}
	
	void positionTilesInstantly()
	{
		for (int i = 0; i < layoutTileCount; i++)
		{
			layoutTileTransforms[i].localPosition = layoutTilePositions[i];
		}
		
		for (int i = 0; i < layoutPathCount; i++)
		{
			layoutPathTransforms[i].localPosition = layoutPathPositions[i];
		}
	}
	
	/// <summary>
	/// Turns the map two full circles (720°) at a steady rate over kSwirlDuration. The start arrow
	/// is hidden during the spin.
	/// </summary>
	public IEnumerator Swirl()
	{
		// don't try to swirl if it's already roaring
		if (isSwirling) yield break;
		isSwirling = true;
		
		if (StartArrow != null) StartArrow.renderer.enabled = false;
		
		yield return StartCoroutine(Vector3Easing.RotateBy(transform, new Vector3(0, 0, 720), kSwirlDuration, Vector3Easing.EaseTypeEnum.Linear));
		
		if (StartArrow != null) StartArrow.renderer.enabled = true;
		
		isSwirling = false;
	}
	
	/// <summary>
	/// Sends every tile and dot to a random point within ±50 of the centre. Tiles and dots keep
	/// their own z bands.
	/// </summary>
	IEnumerator Collapse()
	{
		// record from and to positions for paths
		Vector3[] pathFromPosition = new Vector3[layoutPathCount];
		Vector3[] pathToPosition = new Vector3[layoutPathCount];
		for (int i = 0; i < layoutPathCount; i++)
		{
			pathFromPosition[i] = layoutPathTransforms[i].localPosition;
			pathToPosition[i] = new Vector3(Random.Range(-50, 50), Random.Range(-50, 50), kPathZ + Random.value);
		}
		
		// record from and to positions for tiles
		Vector3[] tileFromPosition = new Vector3[layoutTileCount];
		Vector3[] tileToPosition = new Vector3[layoutTileCount];
		for (int i = 0; i < layoutTileCount; i++)
		{
			tileFromPosition[i] = layoutTileTransforms[i].localPosition;
			tileToPosition[i] = new Vector3(Random.Range(-50, 50), Random.Range(-50, 50), kTileZ + Random.value);
		}
		
		int currentIndex = updateIndex;
		float time = 0;
		while (time < 1 && currentIndex == updateIndex)
		{
			// Adding deltaTime/0.25 makes the move take about 0.25 s of scaled time. The clamp
			// lands exactly on 1 in the last frame.
			time = Mathf.Clamp01(time + Time.deltaTime / 0.25f);
			// easeOutQuad
			
			for (int i = 0; i < layoutTileCount; i++)
			{
				layoutTileTransforms[i].localPosition = Vector3Easing.easeOutQuad(tileFromPosition[i], tileToPosition[i], time);
			}
			for (int i = 0; i < layoutPathCount; i++)
			{
				layoutPathTransforms[i].localPosition = Vector3Easing.easeOutQuad(pathFromPosition[i], pathToPosition[i], time);
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Moves tiles and dots from wherever they are now to their stored layout positions, using the
	/// same 0.25 s timing as Collapse.
	/// </summary>
	public IEnumerator Expand()
	{
		// record from and to positions for paths
		Vector3[] pathFromPosition = new Vector3[layoutPathCount];
		for (int i = 0; i < layoutPathCount; i++)
		{
			pathFromPosition[i] = layoutPathTransforms[i].localPosition;
		}
		
		// record from and to positions for tiles
		Vector3[] tileFromPosition = new Vector3[layoutTileCount];
		for (int i = 0; i < layoutTileCount; i++)
		{
			tileFromPosition[i] = layoutTileTransforms[i].localPosition;
		}
		
		int currentIndex = updateIndex;
		float time = 0;
		while (time < 1 && currentIndex == updateIndex)
		{
			time = Mathf.Clamp01(time + Time.deltaTime / 0.25f);
			// easeOutQuad
			
			for (int i = 0; i < layoutTileCount; i++)
			{
				layoutTileTransforms[i].localPosition = Vector3Easing.easeOutQuad(tileFromPosition[i], layoutTilePositions[i], time);
			}
			for (int i = 0; i < layoutPathCount; i++)
			{
				layoutPathTransforms[i].localPosition = Vector3Easing.easeOutQuad(pathFromPosition[i], layoutPathPositions[i], time);
			}
			
			yield return null;
		}
	}
	
	void pathCreateDots()
	{
		// A path needs at least two tiles. With fewer, the old dots are left as they are.
		if (layoutTileCount < 2) return;
		
		// The first and last tiles are duplicated so the interpolation has a point before the
		// start and after the end.
		Vector3[] path = new Vector3[layoutTileCount + 2];
		for (int i = 0; i < layoutTileCount; i++)
			path[i+1] = layoutTilePositions[i];
		path[0] = path[1];
		path[path.Length-1] = path[path.Length-2];
		
		List<Vector3> dots = new List<Vector3>();
		
		// This far-off starting value makes the first sample pass the spacing test.
		Vector3 lastDot = new Vector3(-9999, 9999, 99999);
		float step = 0;
		// Samples the curve in 1000 steps. A sample becomes a dot when it is more than 25×scale
		// from the last dot and more than 80×scale from every tile. Example: at scale 0.5, dots
		// sit at least 12.5 apart and stay 40 clear of tiles.
		while (step < 1)
		{
			step += 0.001f;
			Vector3 dot = Vector3Easing.InterpolatePath(path, step);
			float d = (dot - lastDot).magnitude;
			if (d > kPathSpacing * layoutScale)
			{
				// horrible performance loop
				float sdt = 9999;
				foreach (Vector3 t in layoutTilePositions)
				{
					float sd = (t - dot).magnitude;
					if (sd < sdt) sdt = sd;
				}
				if (sdt > 80 * layoutScale)
				{
					dot.z = kPathZ + Random.value;
					lastDot = dot;
					dots.Add(dot);
				}
			}
		}
		
		int pathIndex = 0;
		Transform[] dotTransform = new Transform[dots.Count];
		
		// Reuses the first min(old, new) dot objects and destroys any left over.
		for (int i = 0; i < layoutPathCount && i < dots.Count; i++)
		{
			dotTransform[pathIndex++] = layoutPathTransforms[i];
			layoutPathTransforms[i] = null;
		}
		
		for (int i = 0; i < layoutPathCount; i++)
		{
			if (layoutPathTransforms[i] != null)
			{
				Destroy(layoutPathTransforms[i].gameObject);
			}
		}
		
		while (pathIndex < dots.Count)
		{
			GameObject dotObject = Instantiate(DotPrefab) as GameObject;
			dotObject.SetActive(true);
			dotObject.transform.parent = transform;
			// New dots start scattered near the centre so Expand can move them out to the path.
			dotObject.transform.localPosition = new Vector3(Random.Range(-50, 50), Random.Range(-50, 50), 
															kPathZ + Random.value);
			dotTransform[pathIndex++] = dotObject.transform;
		}
		
		// Dots are drawn a quarter smaller than the layout scale; at scale 1 they end up 0.75.
		foreach (var t in dotTransform) t.localScale = new Vector3(layoutScale - 0.25f, layoutScale - 0.25f, layoutScale - 0.25f);

		layoutPathCount = dots.Count;
		layoutPathPositions = dots.ToArray();
		layoutPathTransforms = dotTransform;
	}
}
