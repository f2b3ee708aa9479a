/*
 * Base for castle finish tiles. It holds the tile and game controller references and gives
 * subclasses empty virtual introduction and finish steps. It starts PlayFinish once when the
 * player's bug enters its trigger, and it spawns fireworks. On Awake it gives every transform in
 * its hierarchy a small random depth offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FinishCastleCastleController : MonoBehaviour {

    [HideInInspector]
    public AdventureFinishCastleTileController TileController;
    public GameObject[] FireworkPrefabs;
    [HideInInspector]
    public Action OnIntroductionApexMoment;

    public bool EnvironmentDesert = true;
    public bool EnvironmentForest = true;
    public bool EnvironmentGarden = true;
    public bool EnvironmentPraire = true;

    protected AdventureGameController gameController;
    protected AudioManager audioManager;
    protected bool isFinished = false;

    /// <summary>
    /// The AudioManager found here is the one fireworks() plays through.
    /// </summary>
    private void Awake() {
        audioManager = GetComponentInChildren<AudioManager>();
        scatterZOrders(transform);
    }

    public AdventureGameController GameController {
        get { return gameController; }
        set { this.gameController = value; }
    }

    /// <summary>
    /// Write-only: the value goes to non-static shadows and to every GardenFlowerController,
    /// ForestMushroomController and PraireSunflowerController under this object at the time of the
    /// set.
    /// </summary>
    public ParallaxManager ParallaxManager {
        set { 
            ShadowController[] shadows = GetComponentsInChildren<ShadowController>();
            foreach (ShadowController shadow in shadows) {
                if (!shadow.IsStatic) {
                    shadow.ParallaxManager = value;
                }
            }
            GardenFlowerController[] gardenFlowers = GetComponentsInChildren<GardenFlowerController>();
            foreach (GardenFlowerController gardenFlower in gardenFlowers) {
                gardenFlower.ParallaxManager = value;
            }
            ForestMushroomController[] forestMushrooms = GetComponentsInChildren<ForestMushroomController>();
            foreach (ForestMushroomController forestMushroom in forestMushrooms) {
                forestMushroom.ParallaxManager = value;
            }
            PraireSunflowerController[] praireSunflowers = GetComponentsInChildren<PraireSunflowerController>();
            foreach (PraireSunflowerController sunflower in praireSunflowers) {
                sunflower.ParallaxManager = value;
            }
        }
    }

    public virtual IEnumerator PrepareIntroduction() {
        yield break;
    }

    public virtual IEnumerator PlayIntroduction() {
        yield break;
    }

    public virtual void PrepareFinish() {
        
    }

    public virtual IEnumerator PlayFinish() {
        yield break;
    }

    /// <summary>
    /// Ignores any collider other than the player's bug, so gameController must be set before the
    /// first trigger. isFinished is set before the coroutine starts, so later triggers do nothing,
    /// and nothing shown here resets it.
    /// </summary>
    public void OnTriggerEnter(Collider other) {
        if (!other.gameObject.Equals(gameController.Bug.gameObject)) {
            return;
        }

        if (isFinished) {
            return;
        }

        isFinished = true;
        StartCoroutine(PlayFinish());
    }

    /// <summary>
    /// Spawns a random prefab at a random offset of -1400 to 1399 units in x and y around the
    /// castle, at the firework depth, parented to the castle. Gaps are random between 0.05 and 0.25
    /// s, and the loop stops once they add up to duration, so 5 s gives roughly 20 to 100
    /// fireworks.
    /// </summary>
    protected IEnumerator fireworks(float duration) {
        Vector3 centerPosition = transform.position;
        centerPosition.z = AdventureTileController.kEnvironmentFireworkZ;

        float time = 0.0f;
        while (time < duration) {
            Vector3 randomPosition = centerPosition + new Vector3(UnityEngine.Random.Range(-1400, 1400), UnityEngine.Random.Range(-1400, 1400), 0.0f);
            GameObject firework = Instantiate(FireworkPrefabs[UnityEngine.Random.Range(0, FireworkPrefabs.Length)]) as GameObject;
            firework.transform.parent = transform;
            firework.transform.position = randomPosition;
            firework.SetActive(true);
            audioManager.Play("Firework", UnityEngine.Random.Range(0.8f, 1.0f));
            float delay = UnityEngine.Random.Range(0.05f, 0.25f);
            yield return new WaitForSeconds(delay);
            time += delay;
        }
    }

    /// <summary>
    /// Each transform's z shifts by a random amount in [-0.05, 0.05] before its children are
    /// visited. Children move with their parent, so offsets add up with depth; a grandchild, for
    /// example, can shift by up to about ±0.15.
    /// </summary>
    private void scatterZOrders(Transform parentTransform) {
        Vector3 parentPosition = parentTransform.position;
        parentPosition.z += UnityEngine.Random.value * 0.1f - 0.05f;
        parentTransform.position = parentPosition;

        foreach (Transform childTransform in parentTransform) {
            scatterZOrders(childTransform);
        }
    }
}
