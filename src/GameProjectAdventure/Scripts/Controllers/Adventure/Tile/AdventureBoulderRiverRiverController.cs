/*
 * Scrolls the river texture every frame and lets a boulder dam the river. When a boulder enters
 * the trigger, boulderSettle reparents it to the river and pulls it toward local y = 0. On each
 * physics step it calls blockWater, so the water pieces, barrier and texture scales follow the
 * boulder. Once the boulder is within 10 units it is frozen, blockLastPosition keeps its x, and
 * narration plays.
 */
using UnityEngine;
using System.Collections;

public class AdventureBoulderRiverRiverController : MonoBehaviour {

    private bool blockIsActive = false;
    
    private Transform waterBarrier;
    private Transform waterTop;
    private Transform waterTopLeft;
    private Transform waterTopRight;
    private Material waterMaterialLeft;
    private Material waterMaterialRight;
    private Vector2 waterMaterialOffset = Vector2.zero;

    private Vector3 blockLastPosition = new Vector3(-2560, 0, 0);
    
    void Awake() {
        waterBarrier = transform.FindChild("Barrier");
        waterTop = transform.FindChild("WaterTop");
        waterTopLeft = waterTop.FindChild("WaterTopLeft");
        waterTopRight = waterTop.FindChild("WaterTopRight");
        waterMaterialLeft = waterTopLeft.renderer.material;
        waterMaterialRight = waterTopRight.renderer.material;
        waterMaterialOffset = waterMaterialLeft.mainTextureOffset;
        StartCoroutine(flow());
        // Uses the same x that blockLastPosition starts with, so the left water starts with zero
        // width unless blockWater returns early.
        blockWater(new Vector3(-2560, 0, 0));
    }

    public bool IsBlocked {
        get { return blockIsActive; }
    }

    void OnTriggerEnter(Collider other) {
        if (other.name.StartsWith("Boulder")) {
            StartCoroutine(boulderSettle(other.transform));
        }
    }

    IEnumerator flow() {
        while (true) {
            // Scrolls leftward at 0.15 per second. C# % keeps the negative offset above -1, so it
            // cannot grow without bound.
            waterMaterialOffset.x = (waterMaterialOffset.x - Time.deltaTime * 0.15f) % 1;
            waterMaterialLeft.mainTextureOffset = waterMaterialOffset;
            waterMaterialRight.mainTextureOffset = waterMaterialOffset;
            yield return null;
        }
    }

    IEnumerator boulderSettle(Transform boulder) {
        // No code in this class clears this flag, so IsBlocked stays true after the first boulder
        // enters.
        blockIsActive = true;
        
        boulder.parent = transform;
        boulder.FindChild("Barrier").collider.enabled = true;

        float deltaY = boulder.localPosition.y;
        while (Mathf.Abs(deltaY) > 10) {
            float angle = (transform.eulerAngles.z - 90) * (Mathf.PI / 180f);
            // (cos(z-90), sin(z-90)) equals (sin z, -cos z), the river's local down axis. Scaling
            // it by the local y makes a spring that pulls the boulder back toward y = 0 from
            // either side.
            Vector3 force = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * (deltaY) * 5;
            boulder.rigidbody.AddForce(force);
            deltaY = boulder.localPosition.y;
            blockWater(boulder.localPosition);
            yield return new WaitForFixedUpdate();
        }
        if (!boulder.rigidbody.isKinematic) {
            boulder.rigidbody.velocity = Vector3.zero;
            boulder.rigidbody.angularVelocity = Vector3.zero;
            boulder.rigidbody.isKinematic = true;
        }
        
        blockWater(new Vector3(boulder.localPosition.x, 0, 0));
        blockLastPosition = new Vector3(boulder.localPosition.x, 0, 0);

        StartCoroutine(NarrationController.Manager.GoodJob(1.25f));
    }

    private void blockWater(Vector3 boulderLocalPosition) {
        Vector3 topLocalPosition = waterTop.localPosition;
        // Boulders more than 100 units left of the current water top are ignored, so one call can
        // move the front left by at most 100.
        if (boulderLocalPosition.x < topLocalPosition.x - 100) {
            return;
        }

        topLocalPosition.x = boulderLocalPosition.x;
        waterTop.localPosition = topLocalPosition;

        Vector3 barrierLocalPosition = waterBarrier.localPosition;
        barrierLocalPosition.x = boulderLocalPosition.x;
        waterBarrier.localPosition = barrierLocalPosition;

        float progress;
        
        // progress is 1 on the centerline and 0 at a distance of 255 or more. For example, y =
        // 127.5 gives 0.5, and the left water height becomes 450 * 0.5 = 225.
        progress = Mathf.Clamp01(1 - Mathf.Abs(boulderLocalPosition.y) / 255f);

        // The right water spans from the boulder to x = 2560, clamped to 0..5120. For x = 0 it is
        // 2560 wide and its texture repeats 2560 / 5120 * 10 = 5 times.
        float positiveDeltaXClamped = Mathf.Clamp(2560 - boulderLocalPosition.x, 0, 5120);
        Vector3 waterTopRightScale = waterTopRight.localScale;
        waterTopRightScale.x = positiveDeltaXClamped;
        waterTopRight.localScale = waterTopRightScale;
        Vector3 waterTopRightLocalPosition = waterTopRight.localPosition;
        waterTopRightLocalPosition.x = positiveDeltaXClamped;
        waterTopRight.localPosition = waterTopRightLocalPosition;
        waterMaterialRight.mainTextureScale = new Vector2(positiveDeltaXClamped / 5120f * 10, 1);

        float positiveDeltaX = boulderLocalPosition.x - blockLastPosition.x;
        Vector3 waterTopLeftScale = waterTopLeft.localScale;
        waterTopLeftScale.x = positiveDeltaX;
        waterTopLeftScale.y = 450 * (1 - progress);
        waterTopLeft.localScale = waterTopLeftScale;
        waterMaterialLeft.mainTextureScale = new Vector2(positiveDeltaX / 5120f * 10, 1 - progress);
    }

}
