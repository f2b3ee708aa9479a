/*
 * Sets up one guard camp. On Awake it gathers the patrolling-guard and sleeper controllers beneath
 * it and jitters the depth of its whole hierarchy. Its write-only properties then pass the game
 * controller, tile controller and parallax manager down to those children. Initialize must run
 * before GameController is set, because each guard's setter uses the actor that Initialize spawns.
 */
using System;
using UnityEngine;

public class GuardCampController : MonoBehaviour {

  public GameObject Key;
  public PathController NavigationGridKey;
  public PathController NavigationGridExit;
  private GuardCampGuardController[] guards;
  private GuardCampSleeperController[] sleepers;
  public bool EnvironmentDesert = true;
  public bool EnvironmentForest = true;
  public bool EnvironmentGarden = true;
  public bool EnvironmentPraire = true;

  void Awake() {
    guards = GetComponentsInChildren<GuardCampGuardController>();
    sleepers = GetComponentsInChildren<GuardCampSleeperController>();
    // The recursion gives every transform its own offset between -0.05 and 0.05, added to the
    // shift it inherits from its moved parents. For example, a parent at +0.03 followed by a child
    // at -0.02 leaves the child at a net +0.01.
    scatterZOrders(transform);
  }

  void scatterZOrders(Transform parentTransform) {
    Vector3 parentPosition = parentTransform.position;
    parentPosition.z += UnityEngine.Random.value * 0.1f - 0.05f;
    parentTransform.position = parentPosition;
    foreach (Transform childTransform in parentTransform) {
      scatterZOrders(childTransform);
    }
  }

  public AdventureGameController GameController {
    set {
      // Each guard forwards this straight to its spawned actor, so calling this before Initialize
      // fails.
      foreach (GuardCampGuardController guard in guards) {
        guard.GameController = value;
      }
    }
  }

  public AdventureGuardKeyTileController TileController {
    set {
      foreach (GuardCampGuardController guard in guards) {
        guard.TileController = value;
      }
      foreach (GuardCampSleeperController sleeper in sleepers) {
        sleeper.TileController = value;
      }
    }
  }

  public ParallaxManager ParallaxManager {
    set {
      // The lookup runs each time the setter is called, so it also finds objects added under the
      // camp since Awake.
      ShadowController[] shadows = transform.GetComponentsInChildren<ShadowController>();
      foreach (ShadowController shadow in shadows) {
        // Static shadows are skipped and keep whatever manager they already have.
        if (!shadow.IsStatic) {
          shadow.ParallaxManager = value;
        }
      }
      GardenFlowerController[] gardenFlowers = transform.GetComponentsInChildren<GardenFlowerController>();
      foreach (GardenFlowerController gardenFlower in gardenFlowers) {
        gardenFlower.ParallaxManager = value;
      }
      ForestMushroomController[] forestMushrooms = transform.GetComponentsInChildren<ForestMushroomController>();
      foreach (ForestMushroomController forestMushroom in forestMushrooms) {
        forestMushroom.ParallaxManager = value;
      }
      PraireSunflowerController[] praireSunflowers = transform.GetComponentsInChildren<PraireSunflowerController>();
      foreach (PraireSunflowerController praireSunflower in praireSunflowers) {
        praireSunflower.ParallaxManager = value;
      }
    }
  }

  /// <summary>
  /// Spawns one guard actor per guard controller and one sleeping actor per sleeper controller.
  /// </summary>
  public void Initialize() {
    foreach (GuardCampGuardController guard in guards) {
      guard.Initialize();
    }
    foreach (GuardCampSleeperController sleeper in sleepers) {
      sleeper.Initialize();
    }
  }
}
