/*
 * Scrolls the renderer's own material instance leftward on X every frame while IsFlowing is true;
 * Awake marks it flowing, OnEnable starts the coroutine, and setting IsFlowing false ends the loop
 * on the next frame.
 */
using UnityEngine;
using System.Collections;

public class BeesEyeWaterController : MonoBehaviour {

    //
    // Variables
    //

    private bool isFlowing;

    //
    // Unity Methods
    //

    private void Awake() {
        isFlowing = true;
    }

    private void OnEnable() {
        if (isFlowing) {
            isFlowing = false;
            IsFlowing = true;
        }
    }

    //
    // Flow
    //

    public bool IsFlowing {
        get { return isFlowing; }
        set {
            if (isFlowing == value) {
                return;
            }
            if (value) {
                StartCoroutine(flow());
            } else {
                isFlowing = false;
            }
        }
    }

    private IEnumerator flow() {

        if (isFlowing) {
            yield break;
        }

        isFlowing = true;

        // Instantiate the water material and access it
        var material = renderer.material;
        renderer.material = material;
        material = renderer.sharedMaterial;
        var materialOffset = material.mainTextureOffset;

        while (isFlowing) {
            // At 0.05 per second the offset moves one full texture width in 20 seconds; C# % keeps
            // the sign, so from 0 the value stays in (-1, 0].
            materialOffset.x = (materialOffset.x - Time.deltaTime * 0.05f) % 1f;
            material.mainTextureOffset = materialOffset;
            yield return null;
        }

    }

}
