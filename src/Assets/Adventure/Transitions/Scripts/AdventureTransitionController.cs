/*
 * Base for transitions between tiles. A trigger marks when an actor is in range and asks the game
 * controller to advance, at most once and only while enabled; enabling later with the actor still
 * inside advances at that point. Transition moves the bug along a curved path across the
 * transition at a speed set by the path's length.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdventureTransitionController : MonoBehaviour
{
    [HideInInspector] public AdventureGameController GameController;

    protected bool isInRange = false;
    protected bool hasAdvanced = false;
    protected GameObject arrow;
    protected bool isEnabled = true;

    void Awake()
    {
        Transform arrowTransform = transform.FindChild("Arrow");
        if (arrowTransform != null)
            arrow = arrowTransform.gameObject;
    }

    public bool IsEnabled
    {
        get { return isEnabled; }
        set
        {
            isEnabled = value;
            // Covers an actor that entered while the transition was disabled, so it need not leave
            // and re-enter.
            if (isEnabled && isInRange && !hasAdvanced) { advance(); }
        }
    }

    public bool ArrowIsVisible
    {
        get { return arrow.activeInHierarchy; }
        set
        {
            // Requires the Arrow child found in Awake; showing it pops it from zero scale to full
            // size over 0.25 seconds.
            if (value == arrow.activeInHierarchy) { return; }
            arrow.SetActive(value);
            if (value)
            {
                arrow.transform.localScale = Vector3.zero;
                StartCoroutine(Vector3Easing.ScaleTo(arrow.transform, new Vector3(1, 1, 1), 0.25f,
                    Vector3Easing.EaseTypeEnum.EaseOutQuad));
            }
        }
    }

    public virtual void Position(Vector3 bottomLeft, Vector3 passageCenter)
    {
        transform.position = bottomLeft;
    }

    public void OnTriggerEnter(Collider other)
    {
        ActorController actor = other.GetComponent<ActorController>();
        if (actor == null) { return; }
        isInRange = true;
        advance();
    }

    public void OnTriggerExit(Collider other)
    {
        ActorController actor = other.GetComponent<ActorController>();
        if (actor == null) { return; }
        isInRange = false;
    }

    public void Advance()
    {
        advance();
    }

    protected void advance()
    {
        if (hasAdvanced || !isEnabled) return;
        if (this.GameController != null)
        {
            // The flag is set only when an advance actually starts, so with no game controller a
            // later call can still advance.
            hasAdvanced = true;
            StartCoroutine(this.GameController.Advance());
        }
    }

    public virtual IEnumerator Transition()
    {
        yield return null;
        GameController.Bug.Actor.StartMoving();
        Vector3 position0 = GameController.Bug.transform.position;
        Vector3 position1 = transform.TransformPoint(new Vector3(-332.8f, 0, 0));
        position1.z = position0.z;
        Vector3 position3 = transform.TransformPoint(new Vector3(486.4f, 0, 0));
        position3.z = position0.z;
        Vector3 position2 = (position1 + position3) * 0.5f;
        // Start and end points are each listed twice; the path runs from the bug to points 332.8
        // units before and 486.4 units after the transition's origin along its x axis, all at the
        // bug's z.
        Vector3[] path = new Vector3[] { position0, position0, position1, position2, position3, position3 };
        path = PathController.EqualizeBezierPath(path, 25);
        // Moves at 768 units per second: a 1536-unit path takes 2 seconds.
        float duration = PathController.PathLength(path) / 768;
        yield return StartCoroutine(Vector3Easing.MovePath(GameController.Bug.transform, path, duration));
        GameController.Bug.Actor.StopMoving();
    }

    protected void SetLocalZ(Transform obj, float z)
    {
        Vector3 position = obj.localPosition;
        position.z = z;
        obj.localPosition = position;
    }
}
