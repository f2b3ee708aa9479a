/*
 * Keeps two antennae twitching while the object is enabled. Every 0.3 s the left antenna swings to
 * a random whole angle from 35 to 64 degrees, the right one takes the exact negative, and one
 * extra frame passes before the next swing.
 */
using UnityEngine;
using System.Collections;

public class MortyPopupController : MonoBehaviour {
    
    public Transform AntennaLeft;
    public Transform AntennaRight;
    

    private void OnEnable() {
        StartCoroutine(_sense());
    }

    private IEnumerator _sense() {

        Vector3 leftAngle = AntennaLeft.localEulerAngles;
        Vector3 rightAngle = AntennaRight.localEulerAngles;

        while (true) {

            // Start pose
            float startAngle = AntennaLeft.localEulerAngles.z;
            float endAngle = Random.Range(35, 65);
            float duration = 0.3f;
            float time = 0;
            // LerpAngle clamps time, so a frame that overshoots 1 still stops at endAngle.
            while (time < 1) {
            time += Time.deltaTime / duration;

            leftAngle.z = Mathf.LerpAngle(startAngle, endAngle, time);
            AntennaLeft.localEulerAngles = leftAngle;

            rightAngle.z = -leftAngle.z;
            AntennaRight.localEulerAngles = rightAngle;

            yield return null;
            }

            yield return null;
        }
    }
}
