/*
 * Shifts the pit texture sideways with the camera's horizontal distance while the object is on
 * screen, giving a parallax look; the loop runs each frame until the object becomes invisible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class AdventureTransitionMainEntryPitController : MonoBehaviour
{
    private bool isParallaxing;

    private void OnBecameVisible()
    {
        StartCoroutine(parallax());
    }

    private void OnBecameInvisible()
    {
        isParallaxing = false;
    }

    private IEnumerator parallax()
    {
        // Keeps a second start from running alongside a loop that is still live.
        if (isParallaxing) yield break;
        isParallaxing = true;

        Transform cameraTransform = Camera.main.transform;
        Transform transitionTransform = transform;
        float maxDistance = 1536f;
        Material material = renderer.material;
        Vector2 materialOffset = material.mainTextureOffset;

        while (isParallaxing)
        {
            if (cameraTransform == null)
            {
                cameraTransform = Camera.main.transform;
            }

            Vector3 offset = cameraTransform.position - transitionTransform.position;
            offset.y = 0;
            offset.z = 0;
            float distance = offset.magnitude;
            // Only x distance counts, clamped at 1536 units. Example: a camera 768 units right
            // gives 0.5 and an offset of 0.1, and 768 units left gives −0.5 and 0.3, so the offset
            // stays within 0 to 0.4.
            float factor = Mathf.Clamp01(distance / maxDistance);
            if (offset.x < 0)
            {
                factor *= -1;
            }
            materialOffset.x = 0.2f - factor * 0.2f;
            material.mainTextureOffset = materialOffset;

            yield return null;
        }
    }
}
