/*
 * Fills maze boundary segments, one at a time, with desert decoration and a barrier. AddBoundary
 * samples points about 25 units apart, skips points within half a step of an existing child of
 * boundaryTransform, and flags points within 100 units of either end. randomObstacleForPosition
 * draws a weighted type and re-draws until the rock and cactus spacing rules allow it. It
 * sometimes adds a ground patch, and it drops weeds that would crowd any obstacle. placeObstacle
 * instantiates a random prefab at a type-specific depth, names it from obstacleNameArray and hands
 * it the default parallax manager; later checks find obstacles by that name, so initialize must
 * run before any segment is added.
 */
using System;
using UnityEngine;

public class DesertMazeController : MazeController
{
    
    private enum ObstacleTypeEnum {
        RockObstacle = 0,
        WeedObstacle,
        CactusObstacle,
        PatchObstacle,
        
        MAX
    };
    
    /// <summary>
    /// Indexed by ObstacleTypeEnum; the slot for MAX stays null, which the distance search reads as
    /// match-any.
    /// </summary>
    private string[] obstacleNameArray = new string[5];

    private const float kItemSpacing = 25f;
    
    private const float kMinCactusDistance = 650f;
    private const float kMinRockDistance = 300f;  // Should be larger than kMinRockCactusDistance
    private const float kMinRockCactusDistance = 200f;  // Min distance between a cactus and a rock
    private const float kMinWeedDistance = 75f;
    private const float kMinDistanceToEndIsClose = 100f;

    private const float kChanceWeed = 0.15f;
    private const float kChanceRock = 0.8f;
    private const float kChanceCactus = 0.05f;
    /// <summary>
    /// The draw scales Random.value by this sum, so the three weights act as relative shares and
    /// need not add to 1.
    /// </summary>
    private const float kChanceTotal = (kChanceRock + kChanceCactus + kChanceWeed);

    public GameObject[] PatchPrefabs;
    public GameObject[] RockPrefabs;
    public GameObject[] WeedPrefabs;
    public GameObject[] CactusPrefabs;

    protected override void initialize () {
        if (isInitialized) {
            return;
        }
        obstacleNameArray[(int)ObstacleTypeEnum.CactusObstacle] = "Cactus";
        obstacleNameArray[(int)ObstacleTypeEnum.RockObstacle] = "Rock";
        obstacleNameArray[(int)ObstacleTypeEnum.WeedObstacle] = "Weed";
        obstacleNameArray[(int)ObstacleTypeEnum.PatchObstacle] = "Patch";
        obstacleNameArray[(int)ObstacleTypeEnum.MAX] = null;
        base.initialize ();
    }

    /**
     * Returns the closest distance from the given position to the closest obsactacle
     * of the given type.
     */
    private float closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum obstacleType, Vector3 point) {
        // MAX gives a null name, so the test below accepts every child, patches and weeds
        // included.
        string obstacleName = obstacleNameArray[(int)obstacleType];
        if (obstacleType == ObstacleTypeEnum.MAX) {
            obstacleName = null;
        }
        
        // Returned when nothing matches, so an empty boundary passes every minimum-distance test.
        float closestDistance = 4096;  // 64 tiles should be enough...
        float distance;
        Vector3 vectorToPoint;
        foreach (Transform neighborTransform in boundaryTransform) {
            if (neighborTransform.name == obstacleName || obstacleName == null) {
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
        // Example: 0.7 falls in the rock band [0, 0.8]; 0.82 becomes 0.02 after subtracting, under
        // 0.05, so cactus; 0.9 becomes 0.1, so weed. This function never returns PatchObstacle.
        float randomValue = UnityEngine.Random.value * kChanceTotal;

        if (randomValue <= kChanceRock) {
            return ObstacleTypeEnum.RockObstacle;
        }

        randomValue -= kChanceRock;
        if (randomValue < kChanceCactus) {
            return ObstacleTypeEnum.CactusObstacle;
        }

        return ObstacleTypeEnum.WeedObstacle;
    }

    private void placeObstacle(Vector3 position, ObstacleTypeEnum obstacleType, bool allowFlowers) {
        GameObject prefab = null;

        // Base depth and jitter per type: rock -470 with up to 30 units in x and y, weed -30 with
        // 50, cactus -750 with 30, patch -15 with 150. An empty prefab array leaves prefab null
        // and nothing is placed.
        switch (obstacleType) {
        case ObstacleTypeEnum.RockObstacle:
            if (RockPrefabs.Length > 0) {
                position.z = -470f;
                position += new Vector3(UnityEngine.Random.Range(-30f, 30f), UnityEngine.Random.Range(-30f, 30f), 0);
                prefab = RockPrefabs[UnityEngine.Random.Range(0, RockPrefabs.Length)];
            }
            break;
        case ObstacleTypeEnum.WeedObstacle:
            if (WeedPrefabs.Length > 0) {
                position.z = -30f;
                position += new Vector3(UnityEngine.Random.Range(-50f, 50f), UnityEngine.Random.Range(-50f, 50f), 0);
                prefab = WeedPrefabs[UnityEngine.Random.Range(0, WeedPrefabs.Length)];
            }
            break;
        case ObstacleTypeEnum.CactusObstacle:
            if (CactusPrefabs.Length > 0) {
                position.z = -750f;
                position += new Vector3(UnityEngine.Random.Range(-30f, 30f), UnityEngine.Random.Range(-30f, 30f), 0);
                prefab = CactusPrefabs[UnityEngine.Random.Range(0, CactusPrefabs.Length)];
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

        if (prefab == null) {
            return;
        }

        position.z += UnityEngine.Random.Range(-1f, 1f);
        GameObject instance = (GameObject)Instantiate(prefab);
        instance.SetActive(true);
        // The distance checks find obstacles by this name.
        instance.name = obstacleNameArray[(int)obstacleType];
        instance.transform.parent = boundaryTransform;
        instance.transform.localPosition = position;

        // Cactuses should lean a bit
        if (obstacleType != ObstacleTypeEnum.CactusObstacle) {
            // Rotate adds a whole-degree 0–359 spin to whatever rotation the prefab already has.
            instance.transform.Rotate(0f, 0f, UnityEngine.Random.Range(0, 360));
        } else {
            // Cacti instead get their z angle set outright; integer Range excludes 0, so the lean
            // is -45 to -1 degrees and any prefab tilt is replaced.
            instance.transform.eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(-45, 0));
        }

        // Set parallax view manager
        if (obstacleType == ObstacleTypeEnum.CactusObstacle) {
            // Cacti receive the manager through EnvironmentFlowerController, other types through
            // ShadowController; a prefab without that component is left unchanged.
            EnvironmentFlowerController flowerController = instance.GetComponent<EnvironmentFlowerController>();
            if (flowerController != null) {
                flowerController.ParallaxManager = DefaultParallaxManager;
            }
        } else {
            ShadowController shadowController = instance.GetComponent<ShadowController>();
            if (shadowController != null) {
                shadowController.ParallaxManager = DefaultParallaxManager;
            }
        }

        if (obstacleType == ObstacleTypeEnum.PatchObstacle) {
            StaticBatch(instance);
        }
    }

    private void randomObstacleForPosition(Vector3 position, bool isCloseToEnd) {
        ObstacleTypeEnum randomObstacleType = randomObstacleTypeForPosition(position);

        // A cactus needs no cactus within 650 units and no rock within 200; for example, a nearest
        // cactus at 700 and a nearest rock at 150 forbid it.
        bool canPlaceCactus = closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.CactusObstacle, position) > kMinCactusDistance;
        if (canPlaceCactus && closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.RockObstacle, position) < kMinRockCactusDistance) {
            canPlaceCactus = false;
        }
        if (isCloseToEnd) {
            canPlaceCactus = false;
        }

        // A rock needs no rock within 300 and no cactus within 200; near either end of the segment
        // neither rocks nor cacti are allowed.
        bool canPlaceRock = closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.RockObstacle, position) > kMinRockDistance;
        if (canPlaceRock && closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.CactusObstacle, position) < kMinRockCactusDistance) {
            canPlaceRock = false;
        }
        if (isCloseToEnd) {
            canPlaceRock = false;
        }

        // Weeds are never rejected here, so the loop always has a type it can stop on; at points
        // close to an end only a weed can come out.
        while ((!canPlaceCactus && randomObstacleType == ObstacleTypeEnum.CactusObstacle) ||
               (!canPlaceRock && randomObstacleType == ObstacleTypeEnum.RockObstacle)) {
            randomObstacleType = randomObstacleTypeForPosition(position);
        }

        // The 10% patch is placed first and regardless of the drawn type; as a child of
        // boundaryTransform it can then count against a weed in the check below.
        if (UnityEngine.Random.value < 0.1f) {
            placeObstacle(position, ObstacleTypeEnum.PatchObstacle, false);
        }

        // MAX matches every child, so a weed is dropped if anything at all, including another weed
        // or that patch, lies within 75 units.
        if (randomObstacleType == ObstacleTypeEnum.WeedObstacle &&
            closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.MAX, position) < kMinWeedDistance) {
            return;
        }

        placeObstacle(position, randomObstacleType, true);

        return;
    }

    public override void AddBoundary(Vector3 fromPosition, Vector3 toPosition) {
        Vector3 vectorForBoundary = toPosition - fromPosition;
        float length = (toPosition - fromPosition).magnitude;
        // Example: a 100-unit segment gives count 4, itemSpacing 25 and points at 0, 25, 50, 75
        // and 100; every one is within 100 units of an end, so only weeds and patches can be
        // placed on it.
        int count = Mathf.RoundToInt(length / kItemSpacing);
        float itemSpacing = (length / count);
        for (int i = 0; i <= count; i++) {
            float percent = ((float)i) / ((float)count);
            Vector3 boundaryPosition = fromPosition + vectorForBoundary * percent;
            
            bool canPlace = true;
            // Points within half the spacing (12.5 units in that example) of an existing obstacle
            // are skipped.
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
        
        // One barrier per segment, parented under barrierTransform; the checks above scan only
        // boundaryTransform's children.
        GameObject barrierInstance = (GameObject)Instantiate(BarrierPrefab);
        barrierInstance.name = "Barrier";
        barrierInstance.transform.parent = barrierTransform;
        MazeBarrierController barrier = barrierInstance.GetComponent<MazeBarrierController>();
        barrier.Connect(fromPosition, toPosition, kMinRockCactusDistance);
    }
}
