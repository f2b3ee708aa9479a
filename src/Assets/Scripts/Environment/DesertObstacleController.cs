/*
 * Makes an obstacle wobble across its resting position when something collides with it. Each
 * collision starts the hit coroutine, which turns the impact speed into a force. That force swings
 * the obstacle back and forth along one axis with shrinking amplitude, then returns it to rest.
 * movingIndex and movingForce are shared by all running hit coroutines, so a stronger later hit
 * takes over from an earlier one. playAudio limits the sound to one play per second.
 */
using System;
using System.Collections;
using UnityEngine;

public class DesertObstacleController : MonoBehaviour
{
    public AudioManager AudioManager;
    
    /// <summary>
    /// Incremented for each accepted hit; a running hit coroutine stops as soon as this no longer
    /// matches the value it started with.
    /// </summary>
    int movingIndex;
    float movingForce;
    /// <summary>
    /// Resting position that the swings are centred on; it is captured on collision, and a y of
    /// zero is read as not yet captured.
    /// </summary>
    Vector3 originalPosition = Vector3.zero;
    Transform transformRef;
    bool isPlayingAudio;

	void Awake () {
        transformRef = transform;
        // Gives each obstacle a random rotation about Z at load.
        transformRef.Rotate(0, 0, (UnityEngine.Random.value * 360f));
	}

    void OnCollisionEnter(Collision collision) {
        if (originalPosition.y == 0f) {
            originalPosition = transform.position;
        }
        StartCoroutine(hit(collision.transform, collision.relativeVelocity));
    }

    IEnumerator playAudio() {
        // Requests made within one second of the last play are dropped, so rapid hits produce a
        // single sound.
        if (isPlayingAudio) {
            yield break;
        }
        isPlayingAudio = true;
        AudioManager.Play("Boing");
        yield return new WaitForSeconds(1);
        isPlayingAudio = false;
    }

    IEnumerator hit(Transform source, Vector3 relativeVelocity) {
        
        relativeVelocity.z = 0;

        // Force is the square root of the XY impact speed, clamped to 2..25. A speed of 100 gives
        // 10, so duration is 0.05 s, iteration is 2 and the first swing reaches 10 units either
        // side of originalPosition.
        float force = relativeVelocity.magnitude;
        force = Mathf.Sqrt(force);
        force = Mathf.Clamp(force, 2f, 25f);

        // A hit weaker than the current movingForce is ignored. movingForce only shrinks through
        // the 0.7 decay below and is not reset when the wobble ends.
        if (force < movingForce) {
            yield break;
        }
        StartCoroutine(playAudio());
        
        movingForce = force;

        movingIndex++;
        int currentIndex = movingIndex;

        // The swing axis runs from the hitter toward the resting position, flattened to the XY
        // plane.
        Vector3 direction = (originalPosition - source.position).normalized;
        direction.z = 0;
        float duration = movingForce * 0.005f;
        int iteration = (int)(movingForce / 5f);

        Vector3 pointA = originalPosition + direction * movingForce;
        Vector3 pointB = originalPosition - direction * movingForce;

        Vector3 startPosition = transform.position;
        
        float time = 0;
        while (time < 1f) {
            if (currentIndex != movingIndex) {
                yield break;
            }
            // The opening leg to pointA runs over half of duration.
            time += Time.deltaTime / (duration * 0.5f);
            time = Mathf.Clamp01(time);
            transformRef.position = Vector3Easing.easeOutQuad(startPosition, pointA, time);
            yield return null;
        }

        for (int i = 0; i < iteration; i++) {
            time = 0;
            while (time < 1f) {
                if (currentIndex != movingIndex) {
                    yield break;
                }
                time += Time.deltaTime / duration;
                time = Mathf.Clamp01(time);
                transformRef.position = Vector3Easing.easeOutQuad(pointA, pointB, time);
                yield return null;
            }
            time = 0;
            while (time < 1f) {
                if (currentIndex != movingIndex) {
                    yield break;
                }
                time += Time.deltaTime / duration;
                time = Mathf.Clamp01(time);
                transformRef.position = Vector3Easing.easeOutQuad(pointB, pointA, time);
                yield return null;
            }
            // Each cycle keeps 70% of the amplitude: 10, then 7, then 4.9.
            movingForce *= 0.7f;
            pointA = originalPosition + direction * movingForce;
            pointB = originalPosition - direction * movingForce;
        }

        // The final half-duration leg brings the obstacle from the last pointA back to
        // originalPosition.
        time = 0;
        while (time < 1f) {
            if (currentIndex != movingIndex) {
                yield break;
            }
            time += Time.deltaTime / (duration * 0.5f);
            time = Mathf.Clamp01(time);
            transformRef.position = Vector3Easing.easeOutQuad(pointA, originalPosition, time);
            yield return null;
        }
    }
}
