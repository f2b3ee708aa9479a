/*
 * Lines maze boundary segments with randomly turned rocks and a barrier. AddBoundary, an override
 * of MazeController, samples points every 25 units along a segment and tries a rock at each
 * uncrowded point. randomObstacleForPosition refuses any point within kMinRockDistance of an
 * existing rock, which places rocks much more sparsely than the sampling step. Rocks are named
 * "Rock", parented under boundaryTransform and positioned in its local space, which is also where
 * distances are measured.
 */
using UnityEngine;

public class PondMazeController : MazeController {
	
	private const float kMinRockDistance = 120.0f;
	private const float kChanceRock = 1.0f;
	
	private const float kChanceTotal = 1.0f;
	
	private enum ObstacleTypeEnum
	{ 
		RockObstacle = 0,
		MAX,
	};
	
	private string[] obstacleNameArray = new string[((int)ObstacleTypeEnum.MAX)];
	
	public GameObject[] RockPrefabs;
	
	//-----------------------------------------------------
	// Intialize
	//-----------------------------------------------------
	protected override void initialize()
	{
		// The base's isInitialized flag stops repeat calls from refilling the name table; the name
		// is set before base initialization runs.
		if (isInitialized)
		{
			return;
		}
		
		obstacleNameArray[(int)ObstacleTypeEnum.RockObstacle] = "Rock";
		
		base.initialize();
	}
	
	//-----------------------------------------------------
	// closestDistanceToObstacleTypeFromPoint
	//-----------------------------------------------------
	private float closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum obstacleType, Vector3 point)
	{
		// XY distance to the nearest same-named child, using local positions, or 4096 when none is
		// nearer.
		string typeString = obstacleNameArray[(int)obstacleType];
		
		float minDistance = (64 * 64);
		foreach (Transform tx in boundaryTransform)
		{
			if (tx.name == typeString)
			{
				Vector3 distanceVector = point - tx.localPosition;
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
		return ObstacleTypeEnum.RockObstacle;
	}
	
	//-----------------------------------------------------
	// placeObstacle
	//-----------------------------------------------------
	private void placeObstacle(Vector3 position, ObstacleTypeEnum obstacleType, bool allowFlowers)
	{
		GameObject prefab = null;
		switch (obstacleType)
		{
		case ObstacleTypeEnum.RockObstacle:
			// Rocks sit at local z 0 with up to 20 units of XY jitter; with no rock prefabs
			// nothing spawns.
			if (RockPrefabs.Length > 0)
			{
				position.z = 0;
				position += new Vector3(Random.Range(-20f,  20f),  Random.Range(-20f,  20f), 0);
				prefab = RockPrefabs[Random.Range(0, RockPrefabs.Length)];
			}
			break;
		}
		
		if (prefab == null)
		{
			return;
		}
		
		GameObject obstacleObject = (GameObject)Instantiate(prefab);
		obstacleObject.SetActive(true);
		
		obstacleObject.name = obstacleNameArray[(int)obstacleType];
		obstacleObject.transform.parent = boundaryTransform;
		obstacleObject.transform.localPosition = position;
		obstacleObject.transform.Rotate(0, 0, Random.Range(0, 360));
	}
	
	//-----------------------------------------------------
	// randomObstacleForPosition
	//-----------------------------------------------------
	private void randomObstacleForPosition(Vector3 position)
	{
		// The draw can only yield RockObstacle. The real filter is the 120-unit spacing from the
		// nearest rock.
		ObstacleTypeEnum randomizedObstacleType = randomObstacleTypeForPosition(position);
		
		bool canPlaceRock = (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.RockObstacle, position) > kMinRockDistance);
		
		if (! canPlaceRock)
		{
			return;
		}
		
		placeObstacle(position, randomizedObstacleType, true);
	}
	
	//-----------------------------------------------------
	// AddBoundary
	//-----------------------------------------------------
	public override void AddBoundary(Vector3 fromPosition, Vector3 toPosition)
	{
		Vector3 vectorInTarget = toPosition - fromPosition;
		float boundaryDistance = (toPosition - fromPosition).magnitude;
		float minSpace = 25;
		// With 25-unit steps, a 100-unit segment gives 4 steps and five points, each skipped if
		// any child lies within 12.5. The stricter rock spacing then decides which points actually
		// get a rock.
		float steps = Mathf.Max(1f, Mathf.Round(boundaryDistance / minSpace));
		float distancePerStep = boundaryDistance / steps;
		
		for (int i = 0; i <= steps; i++)
		{
			float distanceFactor = (float)i / steps;
			
			Vector3 stepPosition = fromPosition + (vectorInTarget * distanceFactor);
			bool validOption = true;
			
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
				randomObstacleForPosition(stepPosition);
			}
		}
		
		// One barrier spans the segment endpoints, with 50 passed as Connect's third argument.
		GameObject barrierObject = (GameObject)GameObject.Instantiate(BarrierPrefab);
		barrierObject.name = "Barrier";
		barrierObject.transform.parent = barrierTransform;
		MazeBarrierController barrierController = barrierObject.GetComponent<MazeBarrierController>();
		barrierController.Connect(fromPosition, toPosition, 50);
	}
	
}
