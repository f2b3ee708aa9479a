/*
 * Spawns a random guard asleep at this object's position. Once the guard is woken, it reports the
 * actor to the tile controller as a sighting with the flag false. Call Initialize only once, or a
 * second actor is spawned and subscribed.
 */
using System;
using UnityEngine;
using System.Collections;

using static MazeGenerator;

public class GuardCampSleeperController : MonoBehaviour {

  public GameObject[] GuardPrefabs;
  private ActorController actor;
  private AdventureGuardKeyTileController tileController;

  public void Initialize() {

    GameObject guardPrefab = GuardPrefabs[UnityEngine.Random.Range(0, GuardPrefabs.Length)];
    GameObject go = Instantiate(guardPrefab) as GameObject;
    go.transform.parent = transform;
    go.transform.localPosition = Vector3.zero;
    go.transform.localEulerAngles = new Vector3(0f, 0f, -90f);    

    actor = go.GetComponent<ActorController>();
    actor.SleepController.Sleep();
    // Both flags let the player's disturbance wake the guard, which raises OnAwakened.
    actor.SleepController.CanDisturb = true;
    actor.SleepController.CanWake = true;
    actor.SleepController.OnAwakened += OnAwakened;
  }

  public AdventureGuardKeyTileController TileController {
    set {
      tileController = value;
    }
  }

  void OnAwakened(BugSleepController obj) {
    StartCoroutine(onSighted());
  }

  IEnumerator onSighted() {
    // Runs the tile's sighting routine to completion from this object, so it stops if this object
    // is disabled.
    yield return StartCoroutine(tileController.OnSighted(actor.transform, false));
  }

}
