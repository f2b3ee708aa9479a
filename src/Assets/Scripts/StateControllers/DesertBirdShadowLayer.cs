/*
 * Flies a hawk sprite across the view at random intervals as a shadow-layer effect, often with a
 * cry. OnEnable hides the sprite and starts a looping coroutine. OnTileFinished clears the flag
 * that the loop checks after each pause, so the loop ends at its next check. The fade and parallax
 * overrides do nothing.
 */
using UnityEngine;
using System.Collections;

public class DesertBirdShadowLayer : ShadowLayerController {

    public tk2dSprite HawkSprite;
    public GameObject[] AudioClips;
    private bool isActive;

    void OnEnable() {
        HawkSprite.renderer.enabled = false;
        StartCoroutine(launchBird());
    }

    public override void OnTileFinished() {
        isActive = false;
    }

    public override IEnumerator FadeOut(float duration) {
        yield break;
    }

    public override IEnumerator FadeIn(float duration) {
        yield break;
    }

    public override void UpdateParallax(Vector3 cameraPosition, float cameraZoom) {
    }
    
    IEnumerator launchBird() {
        isActive = true;

        while (isActive) {
            float delay = Random.Range(10f, 20f);
            yield return new WaitForSeconds(delay);
            // OnTileFinished may have run during the 10–20 second wait.
            if (isActive == false) {
                yield break;
            }

            float entryAngle = Random.Range(0f, 360f);
            Vector3 centerPosition = cameraController.transform.position;
            // These are int ranges, so each offset is from -500 to 499.
            centerPosition.x += Random.Range(-500, 500);
            centerPosition.y += Random.Range(-500, 500);
            centerPosition.z = transform.position.z;
            Vector3 startPosition = centerPosition + PathController.ProjectedOffset(entryAngle, 2048f);
            // The end point is on the opposite side and farther out (5120 against 2048), so the
            // flight crosses near the center.
            Vector3 endPosition = centerPosition + PathController.ProjectedOffset(entryAngle + 180f, 5120f);
            float duration = Random.Range(4f, 5f);

            HawkSprite.transform.position = startPosition;
            HawkSprite.transform.eulerAngles = new Vector3(0f, 0f, entryAngle + 90f);
            HawkSprite.renderer.enabled = true;
            StartCoroutine(Vector3Easing.MoveTo(HawkSprite.transform, endPosition, duration, Vector3Easing.EaseTypeEnum.Linear));

            float audioDelay = Random.Range(1f, 2.5f);
            yield return new WaitForSeconds(audioDelay);
            // A cry plays on 75% of passes.
            if (Random.value < 0.75f) {
                int randomIndex = Random.Range(0, AudioClips.Length);
                AudioClips[randomIndex].audio.Play();
            }
            // This waits out the rest of the flight before hiding the sprite. For example, a
            // duration of 4.5 and an audio delay of 2 wait another 2.5.
            yield return new WaitForSeconds(duration - audioDelay);
            
            HawkSprite.renderer.enabled = false;
        }
    }
}
