/*
 * A ground hole that captures one boulder at a time. A boulder entering the trigger starts a
 * coroutine that pulls it in, and within 10 units the boulder is frozen in place. If the boulder
 * leaves the trigger, the capture is cleared and the pull stops.
 */
using UnityEngine;
using System.Collections;

public class AdventureBoulderRiverHoleController : MonoBehaviour {

    private Transform boulder;

    /// <summary>
    /// Picks one of two sprites at random and a random rotation, so that holes look different.
    /// </summary>
    void Awake() {
        if (Random.value < 0.5f) {
            tk2dSprite sprite = GetComponent<tk2dSprite>();
            sprite.SetSprite("ground-hole2");
        }

        transform.Rotate(0, 0, Random.value * 360);
    }

    void OnTriggerEnter(Collider other) {
        if (boulder != null) {
            return;
        }

        if (other.name.StartsWith("Boulder")) {
            StartCoroutine(pullBoulder(other.transform));
        }
    }

    void OnTriggerExit(Collider other) {
        if (other.transform.Equals(boulder)) {
            boulder = null;
        }
    }

    IEnumerator pullBoulder(Transform boulderTransform) {
        if (boulder != null) {
            yield break;
        }
        boulder = boulderTransform;

        while (boulder != null) {
            Vector3 offset = transform.position - boulder.position;
            offset.z = 0;
            float distance = offset.magnitude;
            
            if (distance < 10) {
                boulder.FindChild("Barrier").collider.enabled = true;
                boulder.rigidbody.velocity = Vector3.zero;
                boulder.rigidbody.angularVelocity = Vector3.zero;
                boulder.rigidbody.isKinematic = true;
                boulder = null;
                yield break;
            }

            // The pull grows as the boulder nears. At distance 300 the factor is 50 * 0.4 = 20,
            // which gives a force of 400. At 200 or less it caps at 60, which gives 3600. At 350
            // or more the force is zero.
            float factor = Mathf.Clamp(350 - distance, 0, 150) * 0.4f;
            Vector3 force = offset.normalized * factor * factor;
            boulder.rigidbody.AddForce(force);
            yield return new WaitForFixedUpdate();
        }
    }

}
