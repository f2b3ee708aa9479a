/*
 * When an actor enters the dock-start trigger, this trigger turns itself off so it can't fire
 * again. It then stops player control of the bug and starts the dragonfly arriving. On the next
 * frame the bug is walked along the "LoadPath" route to the boat, parented to it, and turned to a
 * local angle of 0. Control then passes to the boat.
 */
using UnityEngine;
using System.Collections;

public class AdventureDragonflyBoatDockStartController : MonoBehaviour {
  public AdventureDragonflyBoatTileController TileController;

  void OnTriggerEnter(Collider other) {
    ActorController actorController = other.GetComponent<ActorController>();

    if (actorController == null) {
      return;
    }

    StartCoroutine(load(actorController));
  }

  private IEnumerator load(ActorController bug) {
    collider.enabled = false;

    TileController.GameController.Bug.IsEnabled = false;
    StartCoroutine(TileController.Boat.DragonflyEnter());

    // Waiting one frame lets DragonflyEnter begin before the bug starts moving.
    yield return null;

    bug.StartMoving();
    
    PathController EntryPath = transform.FindChild("LoadPath").GetComponent<PathController>();
    // Point1 is moved to the boat's current world position before the path is built, so the route
    // reaches wherever the boat is now.
    EntryPath.transform.FindChild("Point1").position = TileController.Boat.transform.position;
    Vector3[] path = EntryPath.Path(bug.transform.position, -50);

    yield return StartCoroutine(Vector3Easing.MovePath(bug.transform, path, 1.5f, null));

    // From here the bug rides with the boat. The dock end detaches it again.
    bug.transform.parent = TileController.Boat.transform;

    yield return StartCoroutine(FloatEasing.RotateToLocal(bug.transform, 0, 0.30f, FloatEasing.EaseTypeEnum.EaseInOutQuad, null));

    bug.StopMoving();

    TileController.Boat.IsEnabled = true;
  }
}
