/*
 * Garden counterpart of the forest scatterer: places shrubs, weeds, flowers and ground patches
 * along maze boundary segments and adds one barrier per segment. AddBoundary samples points along
 * the segment, randomObstacleForPosition decides which types the neighbourhood allows and draws
 * one, and placeObstacle instantiates it under boundaryTransform with a name from
 * obstacleNameArray. Spacing rules cross-check shrubs against weeds as well as against their own
 * kind, so obstacles already placed on earlier segments shape later ones.
 */
using UnityEngine;

public class GardenMazeController : MazeController
{
	enum ObstacleTypeEnum
	{
		ShrubObstacle,
		WeedObstacle,
		FlowerObstacle,
		SmallFlowerObstacle,
		PatchObstacle,
		MAX,
	}
	
	const float kItemSpacing = 50.0f;
	
	const float kMinFlowerDistance = 800.0f;
	const float kMinShrubDistance = 500.0f;
	const float kMinWeedDistance = 200.0f;
	const float kMinShrubWeedDistance = 200.0f;

	const float kMinDistanceToEndIsClose = 100.0f;
	
	const float kChanceShrub = 0.05f;
	const float kChanceFlower = 0.1f;
	const float kChanceWeed = 0.6f;
	const float kChanceTotal = 0.75f;
	
	public GameObject[] PatchPrefabs;
	public GameObject[] WeedPrefabs;
	public GameObject[] ShrubPrefabs;
	public GameObject[] FlowerPrefabs;
	public GameObject[] SmallFlowerPrefabs;
	
	/// <summary>
	/// The extra MAX slot is null. A null name makes distance lookups match any child, and the MAX
	/// value also marks "not chosen yet" in randomObstacleForPosition.
	/// </summary>
	string[] obstacleNameArray = new string[(int)ObstacleTypeEnum.MAX + 1];
	
	/// <summary>
	/// The names are filled in before base.initialize runs. The isInitialized guard makes repeat
	/// calls do nothing.
	/// </summary>
	protected override void initialize()
	{
		if (isInitialized) return;
		
		obstacleNameArray[(int)ObstacleTypeEnum.ShrubObstacle] = "Shrub";
		obstacleNameArray[(int)ObstacleTypeEnum.WeedObstacle] = "Weed";
		obstacleNameArray[(int)ObstacleTypeEnum.FlowerObstacle] = "Flower";
		obstacleNameArray[(int)ObstacleTypeEnum.SmallFlowerObstacle] = "SmallFlower";
		obstacleNameArray[(int)ObstacleTypeEnum.PatchObstacle] = "Patch";
		obstacleNameArray[(int)ObstacleTypeEnum.MAX] = null;

		base.initialize();
	}
	
	/// <summary>
	/// Nearest direct child of boundaryTransform with the type's name, measured in x/y only. MAX
	/// matches all children. With no match it returns 4096, which exceeds every distance constant
	/// below.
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
	/// r lies in [0, 0.75]. r ≤ 0.05 gives shrub (about 7%), r &lt; 0.65 gives weed (80%), and the
	/// rest gives flower (about 13%).
	/// </summary>
	ObstacleTypeEnum randomObstacleTypeForPosition(Vector3 position) {
		float r = Random.value * kChanceTotal;
		if (r <= kChanceShrub) return ObstacleTypeEnum.ShrubObstacle;
		if (r < (kChanceShrub + kChanceWeed)) return ObstacleTypeEnum.WeedObstacle;
		return ObstacleTypeEnum.FlowerObstacle;
	}
	
	/// <summary>
	/// Shrub, weed and flower get a ±70 x and ±30 y jitter at their own depths, and patches get
	/// ±150 both ways. A missing case or an empty prefab array means nothing is placed.
	/// </summary>
	void placeObstacle(Vector3 position, ObstacleTypeEnum obstacleType, bool allowFlowers) {
		
		GameObject obstaclePrefab = null;
		
		switch (obstacleType) {
			case ObstacleTypeEnum.ShrubObstacle:
				if (ShrubPrefabs.Length > 0) {
					position.z = -475.0f;
					position += new Vector3(Random.Range(-70.0f, 70.0f), Random.Range(-30.0f, 30.0f), 0.0f);
					obstaclePrefab = ShrubPrefabs[Random.Range(0, ShrubPrefabs.Length)];
				}
				break;
			case ObstacleTypeEnum.WeedObstacle:
				if (WeedPrefabs.Length > 0) {
					position.z = -460.0f;
					position += new Vector3(Random.Range(-70.0f, 70.0f), Random.Range(-30.0f, 30.0f), 0.0f);
					obstaclePrefab = WeedPrefabs[Random.Range(0, WeedPrefabs.Length)];
				}
				break;
			case ObstacleTypeEnum.FlowerObstacle:
				if (FlowerPrefabs.Length > 0) {
					position.z = -750.0f;
					position += new Vector3(Random.Range(-70.0f, 70.0f), Random.Range(-30.0f, 30.0f), 0.0f);
					obstaclePrefab = FlowerPrefabs[Random.Range(0, FlowerPrefabs.Length)];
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
		obstacle.name = obstacleNameArray[(int)obstacleType];
		obstacle.transform.parent = boundaryTransform;
		obstacle.transform.localPosition = position;
		obstacle.transform.Rotate(0.0f, 0.0f, (float)Random.Range(0,360));
		// Flower prefabs are expected to carry an EnvironmentFlowerController, because this branch
		// dereferences it without a null check.
		if (obstacleType == ObstacleTypeEnum.FlowerObstacle) {
			obstacle.GetComponent<EnvironmentFlowerController>().ParallaxManager = DefaultParallaxManager;
		} else {
			ShadowController shadowController = obstacle.GetComponent<ShadowController>();
			if (shadowController != null) shadowController.ParallaxManager = DefaultParallaxManager;
		}
		
		// 70% of weeds placed with allowFlowers get flowers. Random.Range(1, 4) on ints gives 1 to
		// 3. Flowers are children of the weed, so boundary scans do not count them.
		if ((obstacleType == ObstacleTypeEnum.WeedObstacle) && (allowFlowers) && (Random.value < 0.7f)) {
			bool smallFlower = Random.value < 0.65f;
			int flowerCount = Random.Range(1, (smallFlower ? 4 : 3));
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
					flowerPosition.z = -30.0f;
					flower.transform.localPosition = flowerPosition;
					flower.transform.Rotate(0.0f, 0.0f, (float)Random.Range(0,360));
					ShadowController shadowController = flower.GetComponent<ShadowController>();
					if (shadowController != null) shadowController.ParallaxManager = DefaultParallaxManager;
				}
			}
		}
		
	}
	
	/// <summary>
	/// isCloseToEnd only forbids flowers, which otherwise need 800 clearance from other flowers.
	/// Shrubs need no shrub within 500 and no weed within 200. Weeds need no weed and no shrub
	/// within 200.
	/// </summary>
	void randomObstacleForPosition(Vector3 position, bool isCloseToEnd) {
		ObstacleTypeEnum obstacleType = ObstacleTypeEnum.MAX;
		bool allowFlower = closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.FlowerObstacle, position) > kMinFlowerDistance;
		if (isCloseToEnd) allowFlower = false;
		bool allowShrub = closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.ShrubObstacle, position) > kMinShrubDistance;
		if (allowShrub && (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.WeedObstacle, position) < kMinShrubWeedDistance)) {
			allowShrub = false;
		}
		bool allowWeed = closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.WeedObstacle, position) > kMinShrubWeedDistance;
		if (allowWeed && (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.ShrubObstacle, position) < kMinShrubWeedDistance)) {
			allowWeed = false;
		}
		// A disallowed flower or shrub resets the draw to MAX and it is drawn again. Weed is never
		// rejected inside the loop, so it ends.
		while (obstacleType == ObstacleTypeEnum.MAX) {
			obstacleType = randomObstacleTypeForPosition(position);
			if (!allowFlower && (obstacleType == ObstacleTypeEnum.FlowerObstacle)) {
				obstacleType = ObstacleTypeEnum.MAX;
			} else if (!allowShrub && (obstacleType == ObstacleTypeEnum.ShrubObstacle)) {
				obstacleType = ObstacleTypeEnum.MAX;
			}
		}
		
		// A 30% chance of a flowerless patch. allowWeed was computed before this, so the patch
		// does not block the weed.
		if (Random.value < 0.3f) {
			placeObstacle(position, ObstacleTypeEnum.PatchObstacle, false);
		}
		
		// A disallowed weed is dropped here rather than redrawn, leaving at most the patch at this
		// point.
		if (obstacleType == ObstacleTypeEnum.WeedObstacle) {
			if (!allowWeed) {
				return;
			}
		}
		
		placeObstacle(position, obstacleType, true);
	}
	
	/// <summary>
	/// Example: length 400 gives 8 pieces of 50 spacing, so 9 points run from 0 to 400. Points
	/// within 100 of an end (0, 50, 350, 400) are close to the end.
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
			// A full 3D distance check, including z. Any child within half the spacing skips the
			// point.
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
		
		GameObject barrier = (GameObject)Instantiate(BarrierPrefab);
		barrier.name = "Barrier";
		barrier.transform.parent = barrierTransform;
		MazeBarrierController barrierController = barrier.GetComponent<MazeBarrierController>();
		// The barrier gets a 200 end margin, which differs from the 100 used for obstacle
		// placement above.
		barrierController.Connect(fromPosition, toPosition, 200.0f);
	}
}
