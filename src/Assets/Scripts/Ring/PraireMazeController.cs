/*
 * Lines prairie maze boundaries with brush, shrubs, wheat shrubs, flowers and ground patches.
 * AddBoundary, an override of MazeController, samples points about every 150 units along a
 * segment. It marks points within 400 units of either end and passes each uncrowded point to
 * randomObstacleForPosition. That method draws weighted types and redraws until one passes spacing
 * rules. closestDistanceToObstacleTypeFromPoint measures those rules against already placed,
 * same-named children of boundaryTransform, then placeObstacle spawns the obstacle in local space.
 * Each segment ends with one barrier along it.
 */
using UnityEngine;

public class PraireMazeController : MazeController {
	
	/// <summary>
	/// The sampling step along a segment, followed by per-type spacing limits compared with the
	/// distances closestDistanceToObstacleTypeFromPoint returns.
	/// </summary>
	private const float kMinItemSpacing = 150;
	private const float kMinFlowerDistance = 30 * 30;
	private const float kMinShrubDistance = 300;
	private const float kMinShrubWheatDistance = 300;
	private const float kMinShrubWheatToFlowerDistance = 500;
	/// <summary>
	/// Points nearer than this to either segment end never get flowers.
	/// </summary>
	private const float kMinDistanceToEndIsClose = 400;	
	
	/// <summary>
	/// Weights sum to 1.0; randomObstacleTypeForPosition tests them in the order wheat, brush,
	/// flower, then shrub.
	/// </summary>
	private const float kChanceBrush = 0.7f;
	private const float kChanceShrub = 0.15f;
	private const float kChanceShrubWheat = 0.05f;
	private const float kChanceFlower = 0.1f;
	
	private const float kChanceTotal = (kChanceShrub + kChanceFlower + kChanceBrush + kChanceShrubWheat);
	
	/// <summary>
	/// MAX sizes the name table and marks a rejected draw in randomObstacleForPosition.
	/// </summary>
	private enum ObstacleTypeEnum
	{ 
		BrushObstacle = 0,
		ShrubObstacle,
		ShrubWheatObstacle,
		FlowerObstacle,
		PatchObstacle,
		MAX,
	};
	
	private string[] obstacleNameArray = new string[((int)ObstacleTypeEnum.MAX)];
	
	public GameObject[] BrushPrefabs;
	public GameObject[] ShrubPrefabs;
	public GameObject[] ShrubWheatPrefabs;
	public GameObject[] PatchPrefabs;
	public GameObject[] FlowerPrefabs;
	
	//-----------------------------------------------------
	// Intialize
	//-----------------------------------------------------
	protected override void initialize()
	{
		if (isInitialized)
		{
			return;
		}
		
		// The distance checks match these names, so each type needs a distinct one.
		obstacleNameArray[(int)ObstacleTypeEnum.BrushObstacle] = "Brush";
		obstacleNameArray[(int)ObstacleTypeEnum.ShrubObstacle] = "Shrub";
		obstacleNameArray[(int)ObstacleTypeEnum.ShrubWheatObstacle] = "Wheat";
		obstacleNameArray[(int)ObstacleTypeEnum.FlowerObstacle] = "Flower";
		obstacleNameArray[(int)ObstacleTypeEnum.PatchObstacle] = "Patch";
		
		base.initialize();
	}
	
	//-----------------------------------------------------
	// closestDistanceToObstacleTypeFromPoint
	//-----------------------------------------------------
	private float closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum obstacleType, Vector3 point)
	{
		// Keeps the smallest squared XY distance and takes one square root at the end. With no
		// nearer same-named child, the result is 2048.
		string typeString = obstacleNameArray[(int)obstacleType];
		
		float minDistance = (2048 * 2048);
		foreach (Transform tx in boundaryTransform)
		{
			if (tx.name == typeString)
			{
				Vector3 distanceVector = point - tx.localPosition;
				distanceVector.z = 0;
				float distance = distanceVector.sqrMagnitude;
				
				if (distance < minDistance)
				{
					minDistance = distance;
				}
			}
		}
		
		return Mathf.Sqrt(minDistance);
	}
	
	//-----------------------------------------------------
	// randomObstacleForPosition
	//-----------------------------------------------------
	private ObstacleTypeEnum randomObstacleTypeForPosition(Vector3 position)
	{
		// Cut points are 0.05, 0.75 and 0.85. A chance of 0.03 gives wheat, 0.5 gives brush, 0.8
		// gives flower and 0.9 gives shrub.
		float chance = Random.value*kChanceTotal;
		if (chance <= kChanceShrubWheat)
		{	
			return ObstacleTypeEnum.ShrubWheatObstacle;
		}
		else if (chance <= kChanceShrubWheat+kChanceBrush)
		{
			return ObstacleTypeEnum.BrushObstacle;
		}
		else if (chance <= kChanceShrubWheat+kChanceBrush+kChanceFlower)
		{
			return ObstacleTypeEnum.FlowerObstacle;
		}		
		
		return ObstacleTypeEnum.ShrubObstacle;
	}
	
	//-----------------------------------------------------
	// placeObstacle
	//-----------------------------------------------------
	private void placeObstacle(Vector3 position, ObstacleTypeEnum obstacleType, bool allowFlowers)
	{
		GameObject prefab = null;
		switch (obstacleType)
		{
		// Each type has its own depth. Brush and both shrubs get plus or minus 70 by 30 of jitter,
		// flowers get none, and patches get plus or minus 250 by 150. An empty prefab array leaves
		// prefab null, so nothing spawns.
		case ObstacleTypeEnum.BrushObstacle:
			if (BrushPrefabs.Length > 0)
			{
				position.z = -455;
				position += new Vector3(Random.Range(-70f,  70f),  Random.Range(-30f,  30f), 0);
				prefab = BrushPrefabs[Random.Range(0, BrushPrefabs.Length)];
			}
			break;
			
		case ObstacleTypeEnum.ShrubObstacle:
			if (ShrubPrefabs.Length > 0)
			{
				position.z = -475;
				position += new Vector3(Random.Range(-70f,  70f),  Random.Range(-30f,  30f), 0);
				prefab = ShrubPrefabs[Random.Range(0, ShrubPrefabs.Length)];
			}
			break;
			
		case ObstacleTypeEnum.ShrubWheatObstacle:
			if (ShrubWheatPrefabs.Length > 0)
			{
				position.z = -475;
				position += new Vector3(Random.Range(-70f,  70f),  Random.Range(-30f,  30f), 0);
				prefab = ShrubWheatPrefabs[Random.Range(0, ShrubWheatPrefabs.Length)];
			}
			break;
			
		case ObstacleTypeEnum.FlowerObstacle:
			if (FlowerPrefabs.Length > 0)
			{
				position.z = -750;
				prefab = FlowerPrefabs[Random.Range(0, FlowerPrefabs.Length)];
			}
			break;
			
		case ObstacleTypeEnum.PatchObstacle:
			if (PatchPrefabs.Length > 0)
			{
				position.z = -15;
				position += new Vector3(Random.Range(-250f,  250f),  Random.Range(-150f,  150f), 0);
				prefab = PatchPrefabs[Random.Range(0, PatchPrefabs.Length)];
			}
			break;
		}
		
		if (prefab == null)
		{
			return;
		}
		
		// A small random z offset keeps same-layer obstacles from sharing an exact depth.
		position.z += Random.Range(-1f, 1f);
		
		GameObject obstacleObject = (GameObject)Instantiate(prefab);
		obstacleObject.SetActive(true);
		
		obstacleObject.name = obstacleNameArray[(int)obstacleType];
		obstacleObject.transform.parent = boundaryTransform;
		// A local position keeps placement in the same space the distance checks read.
		obstacleObject.transform.localPosition = position;
		
		// Wheat keeps its prefab rotation; every other type gets a random spin.
		if (obstacleType != ObstacleTypeEnum.ShrubWheatObstacle)
		{
			obstacleObject.transform.Rotate(0, 0, Random.Range(0, 360));
		}
		
		if (obstacleType == ObstacleTypeEnum.FlowerObstacle)
		{
			// Flower prefabs are expected to carry EnvironmentFlowerController; other types get
			// DefaultParallaxManager only if they have a ShadowController.
			obstacleObject.GetComponent<EnvironmentFlowerController>().ParallaxManager = DefaultParallaxManager;
		}
		else
		{		
			ShadowController shadowController = obstacleObject.GetComponent<ShadowController>();
			if (shadowController != null)
			{
				shadowController.ParallaxManager = DefaultParallaxManager;
			}
		}
	}
	
	//-----------------------------------------------------
	// randomObstacleForPosition
	//-----------------------------------------------------
	private void randomObstacleForPosition(Vector3 position, bool isCloseToEnd)
	{
		// Distances are recomputed on every draw. Brush has no rule and weight 0.7, so a draw is
		// eventually accepted.
		ObstacleTypeEnum randomizedObstacleType = ObstacleTypeEnum.MAX;
		
		while (randomizedObstacleType == ObstacleTypeEnum.MAX)
		{
			randomizedObstacleType = randomObstacleTypeForPosition(position);
			
			// Flowers are refused near segment ends, near another flower or near wheat.
			if (randomizedObstacleType == ObstacleTypeEnum.FlowerObstacle)
			{
				if (isCloseToEnd)
				{
					randomizedObstacleType = ObstacleTypeEnum.MAX;
				}
				else if (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.FlowerObstacle, position) < kMinFlowerDistance)
				{
					randomizedObstacleType = ObstacleTypeEnum.MAX;
				}
				else if (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.ShrubWheatObstacle, position) < kMinShrubWheatDistance)
				{
					randomizedObstacleType = ObstacleTypeEnum.MAX;
				}
			}
			
			// Both checks run for shrubs, and either one rejects: 300 from shrubs, 300 from wheat.
			if (randomizedObstacleType == ObstacleTypeEnum.ShrubObstacle)
			{
				if (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.ShrubObstacle, position) < kMinShrubDistance)
				{
					randomizedObstacleType = ObstacleTypeEnum.MAX;
				}
				
				if (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.ShrubWheatObstacle, position) < kMinShrubWheatDistance)
				{
					randomizedObstacleType = ObstacleTypeEnum.MAX;
				}
			}
			
			// Wheat needs 500 clearance from flowers and 300 from both wheat and shrubs.
			if (randomizedObstacleType == ObstacleTypeEnum.ShrubWheatObstacle)
			{
				if (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.FlowerObstacle, position) < kMinShrubWheatToFlowerDistance)
				{
					randomizedObstacleType = ObstacleTypeEnum.MAX;
				}
				else if (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.ShrubWheatObstacle, position) < kMinShrubWheatDistance)
				{
					randomizedObstacleType = ObstacleTypeEnum.MAX;
				}
				else if (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.ShrubObstacle, position) < kMinShrubDistance)
				{
					randomizedObstacleType = ObstacleTypeEnum.MAX;
				}
			}
			
		}
		
		placeObstacle(position, randomizedObstacleType, true);
		
		// Only 30 percent of points get a patch, versus every accepted obstacle.
		if (Random.value < 0.3f)
		{
			placeObstacle(position, ObstacleTypeEnum.PatchObstacle, false);
		}
	}
	
	//-----------------------------------------------------
	// AddBoundary
	//-----------------------------------------------------
	public override void AddBoundary(Vector3 fromPosition, Vector3 toPosition)
	{
		Vector3 vectorInTarget = toPosition - fromPosition;
		float boundaryDistance = (toPosition - fromPosition).magnitude;
		// A 1000-unit segment gives round(6.67) = 7 steps of about 142.9, so eight points. Only
		// the points at 428.6 and 571.4 lie beyond 400 from both ends.
		float steps = Mathf.Max(1f, Mathf.Round(boundaryDistance / kMinItemSpacing));
		float distancePerStep = boundaryDistance / steps;
		
		for (int i = 0; i <= steps; i++)
		{
			float distanceFactor = (float)i / steps;
			
			Vector3 stepPosition = fromPosition + (vectorInTarget * distanceFactor);
			bool validOption = true;
			
			// A point is skipped if any child of any type lies within half a step of it.
			foreach (Transform tx in boundaryTransform)
			{
				Vector3 stepVector = tx.localPosition - stepPosition;
				
				if (stepVector.magnitude < distancePerStep * 0.5f)
				{
					validOption = false;
					break;
				}
			}
			
			if (validOption)
			{
				bool closeToEnd = false;
				// Measures along the segment: distanceFactor times length is the distance from the
				// start, and the remainder is the distance from the end.
				if (boundaryDistance * distanceFactor < kMinDistanceToEndIsClose)
				{
					closeToEnd = true;
				}
				else if (boundaryDistance * (1 - distanceFactor) < kMinDistanceToEndIsClose)
				{
					closeToEnd = true;
				}
				
				randomObstacleForPosition(stepPosition, closeToEnd);
			}
		}
		
		GameObject barrierObject = (GameObject)GameObject.Instantiate(BarrierPrefab);
		barrierObject.name = "Barrier";
		barrierObject.transform.parent = barrierTransform;
		MazeBarrierController barrierController = barrierObject.GetComponent<MazeBarrierController>();
		// One barrier spans the segment endpoints, with 200 as Connect's third argument.
		barrierController.Connect(fromPosition, toPosition, 200);
	}
	
}
