/*
 * Lets the player steer a boat by dragging: while enabled it subscribes to the touch manager, and
 * a touch that is not on the UI starts a coroutine that pushes the rigidbody toward the finger
 * each physics step and turns the boat to face it. Separate coroutines slide the dragonfly rider
 * in from below and out above, with a propeller sound loop.
 */
using UnityEngine;
using System.Collections;

public class AdventureDragonflyBoatController : MonoBehaviour {
  public AdventureTileController TileController;
  public JesterDragonBugController Dragonfly;
    
  private bool isEnabled;
  protected bool isTouchEnabled;
  /// <summary>
  /// Remembers across a disable whether handlers were subscribed, so OnEnable resubscribes only in
  /// that case.
  /// </summary>
  protected bool wasTouchEnabled;
  protected bool dragIsActive;
  protected int dragTouchId = -1;
  protected Vector3 dragLastPositionScreen = Vector3.zero;
  
  protected Camera cameraRef;
  protected Transform transformRef;

  protected bool hasEnteredBoat = false;
  protected bool hasExitedBoat = false;

  void Awake() {
    cameraRef = Camera.main;
    transformRef = transform;

    // Kept hidden until DragonflyEnter shows it.
    Dragonfly.gameObject.SetActive(false);
  }

  void OnEnable() {
    if (wasTouchEnabled) {
      enableTouch();
    }
  }

  void OnDisable() {
    // Recorded before disableTouch clears isTouchEnabled, or the state would always read false.
    wasTouchEnabled = isTouchEnabled;
    
    disableTouch();
  }

  public bool HasEntered {
    get { return hasEnteredBoat; }
  }

  public bool HasExited {
    get { return hasExitedBoat; }
  }

  private void enableTouch() {
    // The flag stops the handlers from being added twice.
    if (isTouchEnabled == false) {
      TouchManager.OnTouchStarted += OnTouchStarted;
      TouchManager.OnTouchMoved += OnTouchMoved;
      TouchManager.OnTouchEnded += OnTouchEnded;
      
      isTouchEnabled = true;
    }
  }
  
  private void disableTouch() {
    if (isTouchEnabled == true) {
      TouchManager.OnTouchStarted -= OnTouchStarted;
      TouchManager.OnTouchMoved -= OnTouchMoved;
      TouchManager.OnTouchEnded -= OnTouchEnded;
      
      isTouchEnabled = false;
    }
  }

  public bool IsEnabled {
    get { return isEnabled; }
    set {
      if (value == isEnabled) {
        return;
      }
      
      isEnabled = value;
      
      if (isEnabled) {
        enableTouch();
      } else {
        // Clearing this ends the moveTowardsTouch loop at its next step.
        dragIsActive = false;
        disableTouch();
      }
    }
  }

  public IEnumerator DragonflyEnter() {
    hasEnteredBoat = true;
    Vector3 endPosition = Dragonfly.transform.localPosition;
    // The z value depends on the boat's world z: a boat at z 10 gives -483.
    endPosition.z = -473 - transform.position.z;
    // Starts 2560 units below the end position and eases up over 1.5 seconds.
    Vector3 startPosition = endPosition + new Vector3(0, -2560, 0);

    Dragonfly.transform.localPosition = startPosition;
    Dragonfly.gameObject.SetActive(true);

    StartCoroutine(TileController.AudioManager.FadeInLoop("Propeller", 1.25f));

    yield return StartCoroutine(Vector3Easing.MoveToLocal(Dragonfly.transform, endPosition, 1.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad, null));
  }
  
  public IEnumerator DragonflyLeave() {
    hasExitedBoat = true;
    Vector3 startPosition = Dragonfly.transform.localPosition;
    Vector3 endPosition = startPosition + new Vector3(0, 2560, 0);

    Dragonfly.transform.localPosition = startPosition;

    StartCoroutine(TileController.AudioManager.FadeOutLoop("Propeller", 2.25f));

    yield return StartCoroutine(Vector3Easing.MoveToLocal(Dragonfly.transform, endPosition, 2.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad, null));

    // The 2.25 second fade has finished within the 2.5 second move, so the loop is silent when
    // stopped.
    TileController.AudioManager.StopLoop("Propeller");

    Dragonfly.gameObject.SetActive(false);
  }

  void OnTouchStarted (TouchManagerTouch touch) {
    if (isEnabled == false) {
			return;
		}

    if (TileController.GameController != null && TileController.GameController.IsEnabled == false) {
      return;
    }
    
    // Only one drag at a time; a second finger is ignored.
    if (dragIsActive == true) {
      return;
    }

    if (TileController.GameController != null && TileController.GameController.HitsUI(touch) == true) {
      return;
    }

    dragIsActive = true;
    dragTouchId = touch.id;
    // Stored now so the coroutine has a target on its first step.
    dragLastPositionScreen = touch.lastPositionScreen;
    StartCoroutine(moveTowardsTouch());
  }

  void OnTouchMoved (TouchManagerTouch touch) {
    if (TileController.GameController != null && TileController.GameController.IsEnabled == false) {
      return;
    }
    
    // Only the finger that started the drag moves the target.
    if (dragIsActive == true && touch.id == dragTouchId) {
      dragLastPositionScreen = touch.lastPositionScreen;
    }
  }
  
  void OnTouchEnded (TouchManagerTouch touch) {
    // Ends the drag without the enabled or UI checks the other handlers make.
    if (dragTouchId == touch.id) {
			dragIsActive = false;
		}
  }

  private IEnumerator moveTowardsTouch() {
    while (dragIsActive == true) {
      // translation
      Vector3 boatPosition = transformRef.position;
      
      Vector3 touchPosition = cameraRef.ScreenToWorldPoint(dragLastPositionScreen);
      
      Vector3 offset = touchPosition - boatPosition;
      // z is zeroed so the force and angle stay in the XY plane.
      offset.z = 0;

      // Normalized, so the push is always 300 whatever the distance to the finger.
      Vector3 force = offset.normalized * 300;

      rigidbody.AddForce(force);

      // angle
      float angleOfTouch = PathController.AngleOfVector(offset) - 90;

      float angleCurrent = transformRef.eulerAngles.z;
      // Turns a fraction of the remaining gap each step; with a 0.02 second step that is 0.08 of
      // it.
      float facingAngle = Mathf.LerpAngle(angleCurrent, angleOfTouch, Time.deltaTime / 0.25f);

      transformRef.eulerAngles = new Vector3(0, 0, facingAngle);
    
      // dragonfly angle
      float dragonflyAngle = Dragonfly.transform.localEulerAngles.z;
      // The dragonfly leans by 1.5 times the gap still left between heading and touch direction: a
      // 20 degree gap gives a 30 degree lean.
      float dragonflyDesiredAngle = Mathf.DeltaAngle(angleOfTouch, facingAngle) * 1.5f;

      float dragonflyFacingAngle = Mathf.LerpAngle(dragonflyAngle, dragonflyDesiredAngle, Time.deltaTime / 0.50f);
      
      Dragonfly.transform.localEulerAngles = new Vector3(0, 0, dragonflyFacingAngle);
      
      // torque
      Vector3 angularVelocity = rigidbody.angularVelocity;
      // Damps z spin toward zero so collisions do not keep turning the boat against the steering.
      angularVelocity.z = Mathf.Lerp(angularVelocity.z, 0, Time.deltaTime / 0.25f);
      rigidbody.angularVelocity = angularVelocity;
      
      yield return new WaitForFixedUpdate();
    }

    // When the drag ends, the dragonfly is eased back upright over 0.25 seconds.
    StartCoroutine(FloatEasing.RotateToLocal(Dragonfly.transform, 0, 0.25f, FloatEasing.EaseTypeEnum.Linear, null));
  }
}
