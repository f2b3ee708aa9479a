/*
 * Scatters randomized garden obstacles and barrier pieces along a circular arc around this object
 * when it wakes. Awake sets up two child containers, fills the name table and calls build, which
 * cuts the arc into chords and passes each chord to boundaryBuild. boundaryBuild samples evenly
 * spaced points on the chord and skips points already crowded by children of the boundary
 * container. For each remaining point, randomObstacleForPosition picks an obstacle type and places
 * it. Each placed obstacle is named after its type, and closestDistanceToObstacleTypeFromPoint
 * finds same-type neighbours by that name, so earlier placements steer later choices.
 */
using UnityEngine;

public class GardenRingController : MonoBehaviour {

	/// <summary>
	/// Arc radius in local units; build converts it to world space with this transform.
	/// </summary>
	public float Radius = 2048;
	/// <summary>
	/// Angular span in degrees, measured from local +X through Cos/Sin; build swaps the two if they
	/// arrive reversed.
	/// </summary>
	public float AngleStart = 0;
	public float AngleEnd = 360;

	/// <summary>
	/// Minimum XY distances a new flower or shrub must keep from the nearest one of its own type.
	/// </summary>
	private const float kMinFlowerDistance = 400;
	private const float kMinShrubDistance = 500;
	/// <summary>
	/// Relative weights for the obstacle draw; they sum to 1, so Random.value times the total spans
	/// 0 to 1.
	/// </summary>
	private const float kChanceShrub = 0.2f;
	private const float kChanceFlower = 0.2f;
	private const float kChanceWeed = 0.6f;
	private const float kChanceTotal = kChanceShrub + kChanceFlower + kChanceWeed;

	/// <summary>
	/// MAX sizes the name table and also marks "no accepted draw yet" in randomObstacleForPosition.
	/// </summary>
	private enum ObstacleTypeEnum
	{ 
		ShrubObstacle = 0,
		WeedObstacle,
		FlowerObstacle,
		SmallFlowerObstacle,
		PatchObstacle,
		MAX,
	};
	
	/// <summary>
	/// Name given to each spawned obstacle, indexed by type, and the key the distance checks match
	/// children against.
	/// </summary>
	private string[] obstacleNameArray = new string[((int)ObstacleTypeEnum.MAX)];
	
	public GameObject[] PatchPrefabs;
	public GameObject[] WeedPrefabs;
	public GameObject[] ShrubPrefabs;
	public GameObject[] FlowerPrefabs;
	public GameObject[] SmallFlowerPrefabs;
	public GameObject BarrierPrefab;
	
	/// <summary>
	/// Every child of boundaryTransform counts in the crowding and spacing checks; barriers go
	/// under their own container so they do not.
	/// </summary>
	private Transform boundaryTransform;
	private Transform barrierTransform;
	
	private ParallaxManager parallaxManager;
	
	//-----------------------------------------------------
	// Init
	//-----------------------------------------------------
	void Awake() 
	{		
		boundaryTransform = new GameObject("Boundary").transform;
		boundaryTransform.parent = transform;
		
		barrierTransform = new GameObject("Barrier").transform;
		barrierTransform.parent = transform;
		
		// Looked up once and handed to each spawned flower or shadow component.
		parallaxManager = FindObjectOfType<ParallaxManager>();
		
		// The table must be filled before build runs, because placement names objects from it.
		for (int i = 0; i < obstacleNameArray.Length; i++)
		{
			obstacleNameArray[i] = ((ObstacleTypeEnum)i).ToString();
		}
		
		build();
	}
	
	//-----------------------------------------------------
	// Build
	//-----------------------------------------------------
	private void build() 
	{
		// Swapping keeps the range non-negative for the chord count below.
		if (AngleStart > AngleEnd)
		{
			float k = AngleStart;
			AngleStart = AngleEnd;
			AngleEnd = k;
		}
		
		float range = (AngleEnd-AngleStart);
		int total = (int)(range/15); // 15 deg
		// Rounds up so no chord spans more than 15 degrees: a 100-degree span gives 6, then 7
		// chords of about 14.29 degrees, while the default 0 to 360 gives exactly 24 chords of 15.
		// A zero span gives no chords at all.
		if (total*15 < range)
		{
			total++;
		}
		
		float angle = (range/total);
		for (int i = 0; i < total; i++)
		{
			float a1 = (AngleStart+(angle*i))*Mathf.Deg2Rad;
			float a2 = (AngleStart+(angle*(i+1)))*Mathf.Deg2Rad;
			
			Vector3 pt1 = new Vector3(Mathf.Cos(a1)*Radius, Mathf.Sin(a1)*Radius, 0);
			// Endpoints are turned into world positions, which boundaryBuild and the distance
			// checks work in.
			pt1 = transform.TransformPoint(pt1);
			Vector3 pt2 = new Vector3(Mathf.Cos(a2)*Radius, Mathf.Sin(a2)*Radius, 0);
			pt2 = transform.TransformPoint(pt2);
			
			boundaryBuild(pt1, pt2);
		}
	}
	
	
	//-----------------------------------------------------
	// closestDistanceToObstacleTypeFromPoint
	//-----------------------------------------------------
	private float closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum obstacleType, Vector3 point)
	{
		// Returns the XY distance to the nearest child carrying this type's name, or 4096 when
		// none is nearer; z is zeroed so the different layer depths do not count.
		string typeString = obstacleNameArray[(int)obstacleType];
		
		float minDistance = (64 * 64);
		foreach (Transform tx in boundaryTransform)
		{
			if (tx.name == typeString)
			{
				Vector3 distanceVector = point - tx.position;
				distanceVector.z = 0;
				float distance = distanceVector.magnitude;
				
				if (distance < minDistance)
				{
					minDistance = distance;
				}
			}
		}
		
		return minDistance;
	}
	
	//-----------------------------------------------------
	// randomObstacleForPosition
	//-----------------------------------------------------
	private ObstacleTypeEnum randomObstacleTypeForPosition(Vector3 position)
	{
		// Shrub for chance up to 0.2, weed below 0.8, flower otherwise: roughly 20, 60 and 20
		// percent.
		float chance = Random.value*kChanceTotal;
		if (chance <= kChanceShrub)
		{	
			return ObstacleTypeEnum.ShrubObstacle;
		}
		else if (chance < kChanceShrub+kChanceWeed)
		{
			return ObstacleTypeEnum.WeedObstacle;
		}
		
		return ObstacleTypeEnum.FlowerObstacle;
	}
	
	//-----------------------------------------------------
	// placeObstacle
	//-----------------------------------------------------
	private void placeObstacle(Vector3 position, ObstacleTypeEnum obstacleType, bool allowFlowers)
	{
		// Each type gets its own depth and a random XY jitter of up to 70 units, or 150 for
		// patches. An empty prefab array leaves prefab null, and the method returns without
		// spawning.
		GameObject prefab = null;
		switch (obstacleType)
		{
		case ObstacleTypeEnum.ShrubObstacle:
			if (ShrubPrefabs.Length > 0)
			{
				position.z = -475;
				position += new Vector3(Random.Range(-70f,  70f),  Random.Range(-70f,  70f), 0);
				prefab = ShrubPrefabs[Random.Range(0, ShrubPrefabs.Length)];
			}
			break;
			
		case ObstacleTypeEnum.WeedObstacle:
			if (WeedPrefabs.Length > 0)
			{
				position.z = -460;
				position += new Vector3(Random.Range(-70f,  70f),  Random.Range(-70f,  70f), 0);
				prefab = WeedPrefabs[Random.Range(0, WeedPrefabs.Length)];
			}
			break;
			
		case ObstacleTypeEnum.FlowerObstacle:
			if (FlowerPrefabs.Length > 0)
			{
				position.z = -750;
				position += new Vector3(Random.Range(-70f,  70f),  Random.Range(-70f,  70f), 0);
				prefab = FlowerPrefabs[Random.Range(0, FlowerPrefabs.Length)];
			}
			break;
			
		case ObstacleTypeEnum.PatchObstacle:
			if (PatchPrefabs.Length > 0)
			{
				position.z = -15;
				position += new Vector3(Random.Range(-150f,  150f),  Random.Range(-150f,  150f), 0);
				prefab = PatchPrefabs[Random.Range(0, PatchPrefabs.Length)];
			}
			break;
		}
		
		if (prefab == null)
		{
			return;
		}
		
		// A small random z offset keeps obstacles on the same layer from sharing an exact depth.
		position.z += Random.Range(-1f, 1f);
		
		GameObject obstacleObject = (GameObject)Instantiate(prefab);
		obstacleObject.SetActive(true);
		
		// This name is what later distance checks recognise, so it must come from
		// obstacleNameArray.
		obstacleObject.name = obstacleNameArray[(int)obstacleType];
		obstacleObject.transform.parent = boundaryTransform;
		obstacleObject.transform.position = position;
		obstacleObject.transform.Rotate(0, 0, Random.Range(0, 360));
		
		if (obstacleType == ObstacleTypeEnum.FlowerObstacle)
		{
			// Flower prefabs are expected to carry EnvironmentFlowerController. Other types get
			// the manager only when they have a ShadowController.
			obstacleObject.GetComponent<EnvironmentFlowerController>().ParallaxManager = parallaxManager;
		}
		else
		{		
			ShadowController shadowController = obstacleObject.GetComponent<ShadowController>();
			if (shadowController != null)
			{
				shadowController.ParallaxManager = parallaxManager;
			}
		}
		
		// Weeds can also layer small flowers
		if (obstacleType == ObstacleTypeEnum.WeedObstacle && allowFlowers && Random.value < 0.8f)
		{
			// Small flowers are chosen 65 percent of the time, giving 1 to 4 of them, since the
			// int overload of Random.Range excludes its upper bound. They become children of the
			// weed at an integer local offset within -100..99 and local z -30.
			bool isSmallFlower = Random.value < 0.65f;
			int flowerCount = Random.Range(1, isSmallFlower ? 5 : 3);
			for (int flower = 0; flower < flowerCount; flower++)
			{	
				GameObject flowerPrefab = null;
				
				if (isSmallFlower && SmallFlowerPrefabs.Length > 0)
				{
					flowerPrefab = (GameObject)Instantiate(SmallFlowerPrefabs[Random.Range(0,  SmallFlowerPrefabs.Length)]);
				}
				
				if (flowerPrefab != null)
				{
					flowerPrefab.transform.parent = obstacleObject.transform;
					Vector3 flowerPosition = Vector3.zero;
					flowerPosition.x = Random.Range(-100, 100);
					flowerPosition.y = Random.Range(-100, 100);
					flowerPosition.z = -30;
					flowerPrefab.transform.localPosition = flowerPosition;
					flowerPrefab.transform.Rotate(0, 0, Random.Range(0, 360));
					
					ShadowController shadowController = flowerPrefab.GetComponent<ShadowController>();
					if (shadowController != null)
					{
						shadowController.ParallaxManager = parallaxManager;
					}
					
				}
			}
		}
	}
	
	//-----------------------------------------------------
	// randomObstacleForPosition
	//-----------------------------------------------------
	private void randomObstacleForPosition(Vector3 position)
	{
		// Redraws until a type passes its spacing rule. Weeds have no rule and weight 0.6, so the
		// loop ends.
		ObstacleTypeEnum randomizedObstacleType = ObstacleTypeEnum.MAX;
		
		// Both flags are measured once, before drawing, against obstacles already placed.
		bool canPlaceFlower = (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.FlowerObstacle, position) > kMinFlowerDistance);
		bool canPlaceShrub = (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.ShrubObstacle, position) > kMinShrubDistance);
		
		while (randomizedObstacleType == ObstacleTypeEnum.MAX)
		{
			randomizedObstacleType = randomObstacleTypeForPosition(position);
			
			if (!canPlaceFlower && randomizedObstacleType == ObstacleTypeEnum.FlowerObstacle)
			{
				randomizedObstacleType = ObstacleTypeEnum.MAX;
			}
			else if (!canPlaceShrub && randomizedObstacleType == ObstacleTypeEnum.ShrubObstacle)
			{
				randomizedObstacleType = ObstacleTypeEnum.MAX;
			}
		}
		
		placeObstacle(position, randomizedObstacleType, true);
		
		// 70 percent of points also get a ground patch at the same spot.
		if (Random.value < 0.7f)
		{
			placeObstacle(position, ObstacleTypeEnum.PatchObstacle, false);
		}
	}
	
	//-----------------------------------------------------
	// boundaryBuild
	//-----------------------------------------------------
	protected void boundaryBuild(Vector3 fromPosition, Vector3 toPosition)
	{
		// Cuts the chord into steps of about 150 units, at least one, and visits steps+1 points
		// including both ends. A 530-unit chord gives round(3.53) = 4 steps of 132.5, so five
		// points. A point is skipped when any obstacle lies within 66.25 of it.
		Vector3 vectorInTarget = toPosition - fromPosition;
		float boundaryDistance = (toPosition - fromPosition).magnitude;
		float minSpace = 150;
		float steps = Mathf.Max(1f, Mathf.Round(boundaryDistance / minSpace));
		float distancePerStep = boundaryDistance / steps;
		
		for (int i = 0; i <= steps; i++)
		{
			float distanceFactor = (float)i / steps;
			
			Vector3 stepPosition = fromPosition + (vectorInTarget * distanceFactor);
			bool validOption = true;
			
			// Every child counts here regardless of type.
			foreach (Transform tx in boundaryTransform)
			{
				Vector3 stepVector = tx.position - stepPosition;
				
				if (stepVector.magnitude < distancePerStep * 0.5f)
				{
					validOption = false;
					break;
				}
			}
			
			if (validOption)
			{
				randomObstacleForPosition(stepPosition);
			}
		}
		
		// Create barriers
		GameObject barrierObject = (GameObject)GameObject.Instantiate(BarrierPrefab);
		barrierObject.name = "Barrier";
		barrierObject.transform.parent = barrierTransform;
		// Each chord gets exactly one barrier spanning its two world endpoints, with 50 as
		// Connect's third argument.
		MazeBarrierController barrierController = barrierObject.GetComponent<MazeBarrierController>();
		barrierController.Connect(fromPosition, toPosition, 50);
	}
	
}
