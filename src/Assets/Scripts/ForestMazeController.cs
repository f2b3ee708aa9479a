/*
 * Scatters forest obstacles along maze boundary segments and adds one barrier per segment.
 * AddBoundary walks each segment at roughly fixed spacing. For each free point,
 * randomObstacleForPosition draws a type, rejects mushrooms and debris that are too close to
 * others of their kind or to a segment end, then calls placeObstacle to instantiate it. Every
 * obstacle becomes a direct child of boundaryTransform and is named from obstacleNameArray, and
 * closestDistanceToObstacleTypeFromPoint finds placed obstacles again by matching that name.
 */
using UnityEngine;

public class ForestMazeController : MazeController
{
	enum ObstacleTypeEnum
	{
		DebrisObstacle,
		WeedObstacle,
		MushroomObstacle,
		SmallFlowerObstacle,
		PatchObstacle,
		MAX,
	}
	
	const float kItemSpacing = 75.0f;
	
	const float kMinMushroomDistance = 500.0f;
	const float kMinDebrisDistance = 500.0f;
	const float kMinWeedDistance = 75.0f;
	
	const float kMinDistanceToEndIsClose = 200.0f;
	
	const float kChanceDebris = 0.2f;
	const float kChanceWeed = 0.8f;
	const float kChanceMushroom = 0.05f;
	const float kChanceTotal = 1.05f;
	
	public GameObject[] DebrisPrefabs;
	public GameObject[] PatchPrefabs;
	public GameObject[] WeedPrefabs;
	public GameObject[] MushroomPrefabs;
	public GameObject[] SmallFlowerPrefabs;
	
	/// <summary>
	/// Indexed by ObstacleTypeEnum. The extra MAX slot stays null, and lookups treat a null name as
	/// "any obstacle".
	/// </summary>
	string[] obstacleNameArray = new string[(int)ObstacleTypeEnum.MAX + 1];
	
	/// <summary>
	/// The names are filled in before base.initialize runs. The isInitialized guard makes repeat
	/// calls do nothing.
	/// </summary>
	protected override void initialize() {
		if (isInitialized) return;
		
		obstacleNameArray[(int)ObstacleTypeEnum.DebrisObstacle] = "Debris";
		obstacleNameArray[(int)ObstacleTypeEnum.MushroomObstacle] = "Mushroom";
		obstacleNameArray[(int)ObstacleTypeEnum.WeedObstacle] = "Weed";
		obstacleNameArray[(int)ObstacleTypeEnum.SmallFlowerObstacle] = "SmallFlower";
		obstacleNameArray[(int)ObstacleTypeEnum.PatchObstacle] = "Patch";
		obstacleNameArray[(int)ObstacleTypeEnum.MAX] = null;
		
		base.initialize();
	}
	
	/// <summary>
	/// Returns the flat (x, y) distance from point to the nearest direct child of boundaryTransform
	/// with the type's name, or to any child when the type is MAX. If nothing matches, it returns
	/// the 4096 default, which is larger than every minimum-distance constant here, so an empty
	/// boundary allows every type.
	/// </summary>
	float closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum obstacleType, Vector3 point) {
		string name = obstacleNameArray[(int)obstacleType];
		if (obstacleType == ObstacleTypeEnum.MAX) name = null;
		
		float distance = 4096.0f;
		foreach (Transform transform in boundaryTransform) {
			if ((transform.name == name) || (name == null)) {
				Vector3 distanceVector = point - transform.localPosition;
				distanceVector.z = 0.0f;
				float d = distanceVector.magnitude;
				if (d < distance) distance = d;
			}
		}
		
		return distance;
	}
	
	/// <summary>
	/// r lies in [0, 1.05]. r ≤ 0.2 gives debris (about 19%), r below 1.0 gives weed (about 76%),
	/// and the rest gives mushroom (about 5%).
	/// </summary>
	ObstacleTypeEnum randomObstacleTypeForPosition(Vector3 position) {
		float r = Random.value * kChanceTotal;
		if (r <= kChanceDebris) return ObstacleTypeEnum.DebrisObstacle;
		if (r < 1.0f) return ObstacleTypeEnum.WeedObstacle;
		return ObstacleTypeEnum.MushroomObstacle;
	}
	
	/// <summary>
	/// Each case sets its own depth (z) and a random x/y jitter, ±70 or ±150 for patches. A type
	/// with no case, or an empty prefab array, leaves the prefab null, and nothing is created.
	/// </summary>
	void placeObstacle(Vector3 position, ObstacleTypeEnum obstacleType, bool allowFlowers) {
		
		GameObject obstaclePrefab = null;
		
		switch (obstacleType) {
			case ObstacleTypeEnum.DebrisObstacle:
				if (DebrisPrefabs.Length > 0) {
					position.z = -465.0f;
					position += new Vector3(Random.Range(-70.0f, 70.0f), Random.Range(-70.0f, 70.0f), 0.0f);
					obstaclePrefab = DebrisPrefabs[Random.Range(0, DebrisPrefabs.Length)];
				}
				break;
			case ObstacleTypeEnum.WeedObstacle:
				if (WeedPrefabs.Length > 0) {
					position.z = -30.0f;
					position += new Vector3(Random.Range(-70.0f, 70.0f), Random.Range(-70.0f, 70.0f), 0.0f);
					obstaclePrefab = WeedPrefabs[Random.Range(0, WeedPrefabs.Length)];
				}
				break;
			case ObstacleTypeEnum.MushroomObstacle:
				if (MushroomPrefabs.Length > 0) {
					position.z = -750.0f;
					position += new Vector3(Random.Range(-70.0f, 70.0f), Random.Range(-70.0f, 70.0f), 0.0f);
					obstaclePrefab = MushroomPrefabs[Random.Range(0, MushroomPrefabs.Length)];
				}
				break;
			case ObstacleTypeEnum.PatchObstacle:
				if (PatchPrefabs.Length > 0) {
					position.z = -15.0f;
					position += new Vector3(Random.Range(-150.0f, 150.0f), Random.Range(-150.0f, 150.0f), 0.0f);
					obstaclePrefab = PatchPrefabs[Random.Range(0, PatchPrefabs.Length)];
				}
				break;
			default:
				break;
		}
		if (obstaclePrefab == null) return;
		position.z += Random.Range(-1.0f, 1.0f); // provides "randomness" of z
		
		GameObject obstacle = (GameObject)Instantiate(obstaclePrefab);
		obstacle.SetActive(true);
		// The name is what later distance lookups match on.
		obstacle.name = obstacleNameArray[(int)obstacleType];
		obstacle.transform.parent = boundaryTransform;
		obstacle.transform.localPosition = position;
		obstacle.transform.Rotate(0.0f, 0.0f, (float)Random.Range(0,360));
		if (obstacleType == ObstacleTypeEnum.MushroomObstacle) {
			EnvironmentFlowerController flowerController = obstacle.GetComponent<EnvironmentFlowerController>();
			if (flowerController != null) flowerController.ParallaxManager = DefaultParallaxManager;
		} else {
			ShadowController shadowController = obstacle.GetComponent<ShadowController>();
			if (shadowController != null) shadowController.ParallaxManager = DefaultParallaxManager;
		}
		
		// Flowers are parented to the weed, not to boundaryTransform, so boundary scans never see
		// them. Random.Range(1, 5) on ints yields 1 to 4 flowers.
		if ((obstacleType == ObstacleTypeEnum.WeedObstacle) && (allowFlowers) && (Random.value < kChanceWeed)) {
			bool smallFlower = Random.value < 0.65f;
			int flowerCount = Random.Range(1, (smallFlower ? 5 : 3));
			for (int i = 0; i < flowerCount; ++i) {
				GameObject flower = null;
				if (smallFlower && SmallFlowerPrefabs.Length > 0) {
					flower = (GameObject)Instantiate(SmallFlowerPrefabs[Random.Range(0, SmallFlowerPrefabs.Length)]);
				}
				if (flower != null) {
					flower.transform.parent = obstacle.transform;
					Vector3 flowerPosition = Vector3.zero;
					flowerPosition.x = Random.Range(-100, 100);
					flowerPosition.y = Random.Range(-100, 100);
					flowerPosition.z = 7.0f;
					flower.transform.localPosition = flowerPosition;
					flower.transform.Rotate(0.0f, 0.0f, (float)Random.Range(0,360));
					ShadowController shadowController = flower.GetComponent<ShadowController>();
					if (shadowController != null) shadowController.ParallaxManager = DefaultParallaxManager;
				}
			}
		}
		
	}
	
	/// <summary>
	/// isCloseToEnd forbids mushrooms and debris outright. Otherwise each needs no same-named
	/// obstacle within 500.
	/// </summary>
	void randomObstacleForPosition(Vector3 position, bool isCloseToEnd) {
		ObstacleTypeEnum obstacleType = randomObstacleTypeForPosition(position);
		bool allowMushroom = closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.MushroomObstacle, position) > kMinMushroomDistance;
		if (isCloseToEnd) allowMushroom = false;
		bool allowDebris = closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.DebrisObstacle, position) > kMinDebrisDistance;
		if (isCloseToEnd) allowDebris = false;
		// Weed is never rejected here, so each redraw has about a 76% chance of ending the loop.
		while ((!allowMushroom && (obstacleType == ObstacleTypeEnum.MushroomObstacle)) || (!allowDebris && (obstacleType == ObstacleTypeEnum.DebrisObstacle))) {
			obstacleType = randomObstacleTypeForPosition(position);
		}
		
		// A 10% chance of a flowerless ground patch, placed before the main obstacle.
		if (Random.value < 0.1f) {
			placeObstacle(position, ObstacleTypeEnum.PatchObstacle, false);
		}
		
		if (obstacleType == ObstacleTypeEnum.WeedObstacle) {
			// The scan covers every child, including a patch placed just above. Any obstacle
			// within 75 suppresses the weed.
			if (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.MAX, position) < kMinWeedDistance) {
				return;
			}
		}
		
		placeObstacle(position, obstacleType, true);
	}
	
	/// <summary>
	/// Example: length 600 gives 8 pieces and 75 spacing, so 9 points run from 0 to 600. Points
	/// within 200 of either end (0, 75, 150, 450, 525, 600) count as close to the end.
	/// </summary>
	public override void AddBoundary(Vector3 fromPosition, Vector3 toPosition) {
		Vector3 direction = toPosition - fromPosition;
		float length = (toPosition - fromPosition).magnitude;
		float pieceCountF = Mathf.Round(length / kItemSpacing);
		float itemSpacing = length / pieceCountF;
		
		for (int i = 0; i <= pieceCountF; ++i) {
			float fact = (float)i / pieceCountF;
			Vector3 newPosition = fromPosition + direction * fact;
			bool allow = true;
			// This check uses full 3D distance, including z, against half the actual spacing. Any
			// existing child that close skips the point.
			foreach (Transform transform in boundaryTransform) {
				Vector3 distance = transform.localPosition - newPosition;
				if (distance.magnitude < itemSpacing * 0.5f) {
					allow = false;
					break;
				}
			}
			if (allow) {
				bool closeToEnd = false;
				if (length * fact < kMinDistanceToEndIsClose) closeToEnd = true;
				else if (length * (1.0f - fact) < kMinDistanceToEndIsClose) closeToEnd = true;
				randomObstacleForPosition(newPosition, closeToEnd);
			}
		}
		
		// One barrier per segment, using the same 200 end margin as the obstacle placement.
		GameObject barrier = (GameObject)Instantiate(BarrierPrefab);
		barrier.name = "Barrier";
		barrier.transform.parent = barrierTransform;
		MazeBarrierController barrierController = barrier.GetComponent<MazeBarrierController>();
		barrierController.Connect(fromPosition, toPosition, kMinDistanceToEndIsClose);
	}
}
