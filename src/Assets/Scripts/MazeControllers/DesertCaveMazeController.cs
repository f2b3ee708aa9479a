/*
 * Fills maze boundary segments, one at a time, with cave decoration and a barrier. AddBoundary
 * samples points about 50 units apart, skips any point within half a step of an existing child of
 * boundaryTransform, and hands the rest to randomObstacleForPosition. That method places a rock
 * only when no rock lies within 100 units. placeObstacle instantiates a random prefab under
 * boundaryTransform with jitter and a random spin, and names it from obstacleNameArray; the
 * distance checks find obstacles by that name, so initialize must have filled the array before any
 * segment is added.
 */
using System;
using UnityEngine;

public class DesertCaveMazeController : MazeController
{
    
    private enum ObstacleTypeEnum {
        RockObstacle = 0,
        PatchObstacle,

        MAX
    };
    
    /// <summary>
    /// Indexed by ObstacleTypeEnum; the slot for MAX stays null, which the distance search reads as
    /// match-any.
    /// </summary>
    private string[] obstacleNameArray = new string[3];

    private const float kItemSpacing = 50f;
    
    private const float kMinRockDistance = 100f;
    private const float kMinDistanceToEndIsClose = 500f;

    private const float kChanceRock = 1f;
    private const float kChanceTotal = (kChanceRock);

    public GameObject[] PatchPrefabs;
    public GameObject[] RockPrefabs;

    protected override void initialize () {
        if (isInitialized) {
            return;
        }
        obstacleNameArray[(int)ObstacleTypeEnum.RockObstacle] = "Rock";
        obstacleNameArray[(int)ObstacleTypeEnum.PatchObstacle] = "Patch";
        obstacleNameArray[(int)ObstacleTypeEnum.MAX] = null;
        base.initialize ();
    }

    /**
     * Returns the closest distance from the given position to the closest obsactacle
     * of the given type.
     */
    private float closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum obstacleType, Vector3 point) {
        // For MAX the name is null, so the test below accepts every child, whatever its name.
        string obstacleName = obstacleNameArray[(int)obstacleType];
        if (obstacleType == ObstacleTypeEnum.MAX) {
            obstacleName = null;
        }
        
        // With no matching child this value comes back, so on an empty boundary every
        // minimum-distance test passes.
        float closestDistance = 4096;  // 64 tiles should be enough...
        float distance;
        Vector3 vectorToPoint;
        foreach (Transform neighborTransform in boundaryTransform) {
            if (neighborTransform.name == obstacleName || obstacleName == null) {
                // Measured in boundaryTransform's local space, the same space placeObstacle uses
                // when it sets localPosition.
                vectorToPoint = point - neighborTransform.localPosition;
                vectorToPoint.z = 0f;  // Ignore Z-axis
                distance = vectorToPoint.magnitude;
                if (distance < closestDistance) {
                    closestDistance = distance;
                }
            }
        }
        
        return closestDistance;
    }

    /**
     * Returns a random open object for the given position.
     */
    private ObstacleTypeEnum randomObstacleTypeForPosition(Vector3 position) {
        float randomValue = UnityEngine.Random.value * kChanceTotal;

        if (randomValue <= kChanceRock) {
            return ObstacleTypeEnum.RockObstacle;
        }

        // Default
        return ObstacleTypeEnum.RockObstacle;
    }

    private void placeObstacle(Vector3 position, ObstacleTypeEnum obstacleType, bool allowFlowers) {
        GameObject prefab = null;

        switch (obstacleType) {
        case ObstacleTypeEnum.RockObstacle:
            if (RockPrefabs.Length > 0) {
                // Rocks sit at depth -470 and move up to 70 units in x and y from the sampled
                // point, so two rocks can land closer than kMinRockDistance even though their
                // sample points were more than 100 apart.
                position.z = -470f;
                position += new Vector3(UnityEngine.Random.Range(-70f, 70f), UnityEngine.Random.Range(-70f, 70f), 0);
                prefab = RockPrefabs[UnityEngine.Random.Range(0, RockPrefabs.Length)];
            }
            break;
        case ObstacleTypeEnum.PatchObstacle:
            if (PatchPrefabs.Length > 0) {
                position.z = -15f;
                position += new Vector3(UnityEngine.Random.Range(-150f, 150f), UnityEngine.Random.Range(-150f, 150f), 0);
                prefab = PatchPrefabs[UnityEngine.Random.Range(0, PatchPrefabs.Length)];
            }
            break;
        }

        // An empty prefab array for the type leaves prefab null, so nothing is created.
        if (prefab == null) {
            return;
        }

        // Adds up to one unit of depth either way on top of the type's base z.
        position.z += UnityEngine.Random.Range(-1f, 1f);
        GameObject instance = (GameObject)Instantiate(prefab);
        instance.SetActive(true);
        // This name is what the distance checks match on.
        instance.name = obstacleNameArray[(int)obstacleType];
        // Parenting comes first so the localPosition below, and later distance checks, use
        // boundaryTransform's space.
        instance.transform.parent = boundaryTransform;
        instance.transform.localPosition = position;

        instance.transform.Rotate(0f, 0f, UnityEngine.Random.Range(0, 360));

        if (obstacleType == ObstacleTypeEnum.PatchObstacle) {
            StaticBatch(instance);
        }
    }

    private void randomObstacleForPosition(Vector3 position, bool isCloseToEnd) {
        // Example: a nearest rock 120 units away passes (120 > 100); at 80 units the point gets no
        // rock.
        bool canPlaceRock = closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.RockObstacle, position) > kMinRockDistance;
        if (canPlaceRock) {
            placeObstacle(position, ObstacleTypeEnum.RockObstacle, true);
        }
        if (UnityEngine.Random.value < 0f) {
            placeObstacle(position, ObstacleTypeEnum.PatchObstacle, false);
        }

        return;
    }

    public override void AddBoundary(Vector3 fromPosition, Vector3 toPosition) {
        Vector3 vectorForBoundary = toPosition - fromPosition;
        float length = (toPosition - fromPosition).magnitude;
        // Example: a 500-unit segment gives count 10 and itemSpacing 50, so 11 points at 0%, 10%,
        // … 100% are tried, endpoints included.
        int count = Mathf.RoundToInt(length / kItemSpacing);
        float itemSpacing = (length / count);
        for (int i = 0; i <= count; i++) {
            float percent = ((float)i) / ((float)count);
            Vector3 boundaryPosition = fromPosition + vectorForBoundary * percent;
            
            bool canPlace = true;
            // A point within half the spacing (25 units in that example) of any existing obstacle
            // is skipped, so spots already filled are not filled again.
            foreach (Transform neighborTransform in boundaryTransform) {
                Vector3 vectorToBoundary = neighborTransform.localPosition - boundaryPosition;
                if (vectorToBoundary.magnitude < itemSpacing * 0.5f) {
                    canPlace = false;
                    break;
                }
            }
            
            bool isCloseToEnd = false;
            if (length * percent < kMinDistanceToEndIsClose) {
                isCloseToEnd = true;
            } else if (length * (1f - percent) < kMinDistanceToEndIsClose) {
                isCloseToEnd = true;
            }
            
            if (canPlace) {
                randomObstacleForPosition(boundaryPosition, isCloseToEnd);
            }
        }
        
        // One barrier per segment, parented under barrierTransform; the spacing and distance
        // checks above scan only boundaryTransform's children.
        GameObject barrierInstance = (GameObject)Instantiate(BarrierPrefab);
        barrierInstance.name = "Barrier";
        barrierInstance.transform.parent = barrierTransform;
        MazeBarrierController barrier = barrierInstance.GetComponent<MazeBarrierController>();
        barrier.Connect(fromPosition, toPosition, kItemSpacing);
    }
}
