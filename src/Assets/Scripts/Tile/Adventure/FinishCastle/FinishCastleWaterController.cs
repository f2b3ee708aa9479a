/*
 * Scrolls the renderer's main texture offset every frame while flowing, and restarts the scroll
 * each time the object is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FinishCastleWaterController : MonoBehaviour {

    private bool isFlowing;

    private void Awake() {
        isFlowing = true;
    }

    /// <summary>
    /// isFlowing stays true after a disable stops the coroutine, so it is cleared here first;
    /// otherwise the setter would see no change and would not restart flow().
    /// </summary>
    private void OnEnable() {
        if (isFlowing) {
            isFlowing = false;
            IsFlowing = true;
        }
    }

    public bool IsFlowing {
        get {
            return isFlowing;
        }
        set {
            if (isFlowing == value) {
                return;
            }
            if (value) {
                StartCoroutine(flow());
            }
            else {
                isFlowing = false;
            }
        }
    }

    /// <summary>
    /// The offset moves 0.04 per second in x and 0.02 in y. Because % keeps the sign, an x starting
    /// at 0 runs toward -1 and wraps back to 0 after 25 s. Setting IsFlowing to false ends the loop
    /// on the next frame.
    /// </summary>
    private IEnumerator flow() {
        if (isFlowing) {
            yield break;
        }

        isFlowing = true;
        Material material = renderer.material;
        renderer.material = material;
        material = renderer.sharedMaterial;

        Vector2 materialOffset = material.mainTextureOffset;
        while (isFlowing) {
            materialOffset.x = (materialOffset.x - Time.deltaTime * 0.04f) % 1.0f;
            materialOffset.y = (materialOffset.y - Time.deltaTime * 0.02f) % 1.0f;
            material.mainTextureOffset = materialOffset;

            yield return null;
        }
    }
}
