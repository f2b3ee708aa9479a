/*
 * Parks the mine cart beside the shack and, while CanLoad is true, carries an actor entering the
 * trigger into the cart. The game controller's Bug is disabled, the actor eases to the load point,
 * is parented to the cart and turned to -90 degrees, and OnLoaded is raised. GameController is
 * hidden from the inspector, so it must be assigned in code before a load.
 */
using UnityEngine;
using System.Collections;
using System;

public class MineCartShackController : MonoBehaviour
{
    public MineCartController MineCart;

    [HideInInspector]
    public AdventureGameController GameController;

    public Action<ActorController> OnLoaded;

    private bool canLoad;
    public bool CanLoad
    {
        get
        {
            return canLoad;
        }

        set
        {
            canLoad = value;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // load clears canLoad first, so a second trigger during a load does nothing until CanLoad
        // is set again.
        if (!canLoad)
        {
            return;
        }

        var actor = other.GetComponent<ActorController>();
        if (actor == null)
        {
            return;
        }

        StartCoroutine(load(actor));
    }

    public void Reset()
    {
        // The load point is 512 units along the shack's local x; Reset puts the cart there at z
        // -40, while load moves the actor to the same point at z -50.
        var loadPosition = transform.TransformPoint(new Vector3(512, 0, 0));
        loadPosition.z = -40;
        MineCart.transform.position = loadPosition;
        MineCart.transform.localEulerAngles = transform.localEulerAngles;
    }

    IEnumerator load(ActorController actor)
    {
        canLoad = false;
        GameController.Bug.IsEnabled = false;
        
        yield return null;
        yield return null;
        
        actor.StartMoving();
        
        var loadPosition = transform.TransformPoint(new Vector3(512, 0, 0));
        loadPosition.z = -50;
        yield return StartCoroutine(Vector3Easing.MoveTo(actor.transform, loadPosition, 1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        actor.transform.parent = MineCart.transform;
        yield return StartCoroutine(FloatEasing.RotateToLocal(actor.transform, -90, 0.25f, FloatEasing.EaseTypeEnum.EaseInOutQuad));

        actor.StopMoving();
        
        if (OnLoaded != null)
        {
            OnLoaded(actor);
        }
    }
}
