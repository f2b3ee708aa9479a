/*
 * When a boat enters the dock-end trigger, a coroutine takes control of it. The boat is parented
 * to the dock, has its control and physics turned off, and is turned and moved along a local path
 * to the "Landing" child. Once the boat arrives, the bug is detached from it, sent along the
 * "UnloadPath" route while the dragonfly-leave and narration coroutines start, and finally given
 * back player control.
 */
using UnityEngine;
using System.Collections;

public class AdventureDragonflyBoatDockEndController : MonoBehaviour {
  public AdventureDragonflyBoatTileController TileController;

  void OnTriggerEnter(Collider other) {
    AdventureDragonflyBoatController Boat = other.GetComponent<AdventureDragonflyBoatController>();

    if (Boat != null) {
      StartCoroutine(unload(Boat));
    }
  }

  private IEnumerator unload(AdventureDragonflyBoatController boatController) {
    // The boat's position is taken in dock-local space because the path below is played with
    // MovePathLocal after the boat is parented to this dock.
    Vector3 boatPosition = transform.InverseTransformPoint(boatController.transform.position);;
    Vector3 landingPosition = transform.FindChild("Landing").localPosition;
    
    // The landing keeps the boat's z, so the move changes only x and y.
    landingPosition.z = boatPosition.z;
    
    Vector3 middlePosition = (boatPosition + landingPosition) * 0.5f;
    
    // The middle point takes the landing's x, so the boat first slides sideways and then moves
    // straight to the landing. For example, boat (0,0) and landing (100,200) give a middle of
    // (100,100).
    middlePosition.x = landingPosition.x;

    
    // Parenting is needed here so that the dock-local path points map onto the boat's local
    // position.
    boatController.transform.parent = transform;
    Vector3[] path = new Vector3[5];
    path[1] = boatPosition;
    path[2] = middlePosition;
    path[3] = landingPosition;

    path[0] = path[1];
    path[4] = path[3];

    TileController.Boat.IsEnabled = false;
    TileController.Boat.rigidbody.isKinematic = true;

    StartCoroutine(FloatEasing.RotateToLocal(boatController.transform, -90, 1.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad, null));
    
    yield return StartCoroutine(Vector3Easing.MovePathLocal(boatController.transform, path, 2f, null));

    ActorController actorController = TileController.GameController.Bug.GetComponent<ActorController>();
    actorController.StartMoving();

    // The bug is unparented from the boat, which it was attached to on loading, so later boat
    // motion no longer carries it.
    TileController.GameController.Bug.transform.parent = null;
    
    StartCoroutine(TileController.Boat.DragonflyLeave());

    StartCoroutine(NarrationController.Manager.GoodJob(0.25f));
    
    PathController UnloadPath = transform.FindChild("UnloadPath").GetComponent<PathController>();
    Vector3[] unloadPath = UnloadPath.Path(TileController.GameController.Bug.transform.position, -50);
    
    yield return StartCoroutine(Vector3Easing.MovePath(TileController.GameController.Bug.transform, unloadPath, 1.5f, null));
    
    actorController.StopMoving();

    TileController.GameController.Bug.IsEnabled = true;
  }
}
