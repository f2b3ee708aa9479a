/*
 * Spawns one patrolling guard from a randomly chosen prefab at the start of its path and faces it
 * toward the second point. It reports sightings to the tile controller as alerts from an awake
 * guard.
 */
using System;
using UnityEngine;

public class GuardCampGuardController : MonoBehaviour {

  public GameObject[] GuardPrefabs;

  public PathController GuardPath;
  private ActorController actor;
  private BugGuardController guard;
  private Vector3[] path;
  private AdventureGuardKeyTileController tileController;
  private AdventureGameController gameController;

  void Awake() {

  }

  public void Initialize() {
    
    path = GuardPath.Points(-50f);

    // The integer Range excludes its upper bound, so every prefab can be picked. An empty array
    // throws here.
    GameObject guardPrefab = GuardPrefabs[UnityEngine.Random.Range(0, GuardPrefabs.Length)];
    GameObject go = Instantiate(guardPrefab) as GameObject;
    go.transform.parent = transform;
    go.transform.position = path[0];

    actor = go.GetComponent<ActorController>();
    guard = go.GetComponent<BugGuardController>();

    // This needs at least two path points. Subtracting 90 degrees lines up the sprite's facing
    // with the direction of travel.
    go.transform.eulerAngles = new Vector3(0f, 0f, PathController.AngleBetween(path[0], path[1]) - 90f);
    guard.Patrol(GuardPath);
    guard.OnSighted += OnSighted;
  }

  public AdventureGameController GameController {
    set {
      gameController = value;
      // Fails if Initialize has not yet created the guard.
      guard.Track(gameController.Bug.transform);
    }
  }

  public AdventureGuardKeyTileController TileController {
    set {
      tileController = value;
    }
  }

  void OnSighted(BugGuardController guard) {
    // Passes true, while sleepers pass false. The tile controller must already be set.
    StartCoroutine(tileController.OnSighted(guard.transform, true));
  }
}
