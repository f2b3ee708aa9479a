/*
 * Steers the boulder with one touch drag. TouchManager events record which touch owns the drag and
 * its latest screen position, and FixedUpdate pushes the boulder toward that point. The first
 * touch that is not over UI owns the drag until that same touch ends. IsEnabled only gates the
 * push, so a drag is still tracked while the boulder is disabled. AttachBug parents a bug to the
 * boulder so it rides along.
 */
using UnityEngine;
using System;

using Vectrosity;

public class AdventureBoulderRideUserBoulderController : AdventureBoulderRideBoulderController {

    [HideInInspector] public AdventureGameController GameController;

    protected Transform attachedBugTransform;

    protected bool isEnabled = false;
    protected bool dragIsActive = false;
    protected int dragTouchId = -1;
    protected Vector3 dragScreenPosition = Vector3.zero;

    /// <summary>
    /// Reparents the bug under bugTransform and moves it to the fixed depth z = -420, keeping its x
    /// and y.
    /// </summary>
    public void AttachBug(Transform bug) {
        attachedBugTransform = bug;
        attachedBugTransform.parent = bugTransform;
        Vector3 position = bug.position;
        position.z = -420;
        bug.position = position;
    }

    public void DetachBug() {
        if (attachedBugTransform != null) {
            attachedBugTransform.parent = null;
            attachedBugTransform = null;
        }
    }

    public bool IsEnabled {
        get { return isEnabled; }
        set { isEnabled = value; }
    }

    /// <summary>
    /// Subscriptions are paired with OnDisable so that a disabled boulder stops receiving touches.
    /// </summary>
    void OnEnable() {
        TouchManager.OnTouchStarted += OnTouchStarted;
        TouchManager.OnTouchMoved += OnTouchMoved;
        TouchManager.OnTouchEnded += OnTouchEnded;
    }

    void OnDisable() {
        TouchManager.OnTouchStarted -= OnTouchStarted;
        TouchManager.OnTouchMoved -= OnTouchMoved;
        TouchManager.OnTouchEnded -= OnTouchEnded;
    }

    private void OnTouchStarted(TouchManagerTouch touch) {
        if (dragIsActive) {
            return;
        }

        if (GameController.HitsUI(touch)) {
            return;
        }

        dragIsActive = true;
        dragTouchId = touch.id;
        dragScreenPosition = touch.lastPositionScreen;
    }
    
    private void OnTouchMoved(TouchManagerTouch touch) {
        if (!dragIsActive || touch.id != dragTouchId) {
            return;
        }

        dragScreenPosition = touch.lastPositionScreen;
    }
    
    private void OnTouchEnded(TouchManagerTouch touch) {
        if (!dragIsActive || touch.id != dragTouchId) {
            return;
        }

        dragIsActive = false;
    }

    public void FixedUpdate() {
        base.FixedUpdate();

        // Pushes with a constant strength of 2500 toward the touch's world point, whatever the
        // distance. z is zeroed before normalizing so the push stays in the XY plane.
        if (dragIsActive && isEnabled) {
            Vector3 position = transform.position;
            Vector3 target = Camera.main.ScreenToWorldPoint(dragScreenPosition);
            Vector3 difference = target - position;
            difference.z = 0;
            difference.Normalize();
            Vector3 force = difference * 2500f;

            rigidbodyRef.AddForce(force);
        }
    }
    
}
