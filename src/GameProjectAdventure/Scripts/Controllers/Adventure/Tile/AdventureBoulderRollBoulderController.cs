/*
 * Runs a boulder that, after Chase is given a target, is pushed every physics step by a fixed
 * 1500-unit force toward it in the XY plane. On touching a collider named BarrierTop it shrinks to
 * nothing over one second and is destroyed.
 */
using UnityEngine;
using System.Collections;

public class AdventureBoulderRollBoulderController : AdventureBoulderController {

    protected bool isChasing = false;
    protected bool isSelfDestructing = false;
    protected Vector3 targetPosition = Vector3.zero;

    private void OnCollisionEnter(Collision collision) {
        if (collision.collider.name == "BarrierTop") {
            StartCoroutine(selfDestruct());
        }
    }

    private IEnumerator selfDestruct() {
        // Guards against repeated collisions starting a second shrink.
        if (isSelfDestructing) {
            yield break;
        }
        isSelfDestructing = true;

        yield return StartCoroutine(Vector3Easing.ScaleTo(transform, Vector3.zero, 1.0f, Vector3Easing.EaseTypeEnum.EaseInQuad));

        Destroy(gameObject);
    }

    public void Chase(Vector3 position) {
        targetPosition = position;
        isChasing = true;
    }

    private void FixedUpdate() {
        if (isChasing) {
            Vector3 position = transformRef.position;

            Vector3 difference = targetPosition - position;
            difference.z = 0;
            // Normalizing keeps the push constant whatever the distance; a zero difference
            // normalizes to zero, so no force is applied.
            difference.Normalize();
            Vector3 force = difference * 1500f;

            rigidbodyRef.AddForce(force);
        }
    }

}
