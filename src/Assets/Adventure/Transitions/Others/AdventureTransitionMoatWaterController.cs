/*
 * Scrolls the moat water texture vertically each frame while it is visible, stopping once it
 * leaves the view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdventureTransitionMoatWaterController : MonoBehaviour
{
    private Material waterMaterial;
    private Vector2 waterOffset = Vector2.zero;
    private bool isVisible;

    void Awake()
    {
        waterMaterial = renderer.material;
        waterOffset = waterMaterial.mainTextureOffset;
    }

    private void OnBecameVisible()
    {
        StartCoroutine(scroll());
    }

    private void OnBecameInvisible()
    {
        isVisible = false;
    }

    private IEnumerator scroll()
    {
        if (isVisible) yield break;
        isVisible = true;

        while (isVisible)
        {
            // Moves 0.03 of the texture per second and wraps with modulo, so one full cycle takes
            // about 33 seconds.
            waterOffset.y = (waterOffset.y + 0.03f * Time.deltaTime) % 1.0f;
            waterMaterial.mainTextureOffset = waterOffset;

            yield return null;
        }
    }
}
