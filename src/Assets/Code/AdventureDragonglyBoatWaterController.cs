/*
 * Scrolls this object's own copy of its renderer material sideways every frame while IsFlowing is
 * true, starting the scroll from Awake and OnEnable.
 */
using UnityEngine;
using System.Collections;

public class AdventureDragonglyBoatWaterController : MonoBehaviour {
  private bool isFlowing = false;

  void Awake() {
    isFlowing = true;
  }

  void OnEnable() {
    if (isFlowing) {
      // Disabling stops coroutines but leaves the flag true, so it is cleared first; otherwise the
      // setter would see no change and never restart flow.
      isFlowing = false;
      IsFlowing = true;
    }
  }

  public bool IsFlowing {
    get { return isFlowing; }
    set {
      if (isFlowing == value) { return; }

      if (value) {
        StartCoroutine(flow());
      } else {
        isFlowing = false;
      }
    }
  }

  private IEnumerator flow() {
    if (isFlowing) { yield break; }

    isFlowing = true;

    Material material = renderer.material;
    renderer.material = material;

    material = renderer.sharedMaterial;
    Vector2 materialOffset = material.mainTextureOffset;

    while (isFlowing) {
      // 20 seconds to complete a circuit sort of
      materialOffset.x = (materialOffset.x - Time.deltaTime * 0.05f) % 1;
      material.mainTextureOffset = materialOffset;

      yield return null;
    }
  }
}
