/*
 * Swings a character's two antennae for as long as the object is enabled. Each 0.5 s swing eases
 * the left antenna's z angle from where it is to a random whole angle from 0 to 34 degrees, and
 * the right antenna mirrors it. Wave plays a named animation clip.
 */
using UnityEngine;
using System.Collections;

public class MortyFrontController : MonoBehaviour {
    
    public bool EnableSensing;
    
    public Transform AntennaLeft;
    public Transform AntennaRight;

    public AudioManager AudioManager; // Interface to AudioManager
    
    private void OnEnable() {
        StartCoroutine(_sense());
    }

    private IEnumerator _sense() {
        
        Vector3 leftAngle = AntennaLeft.localEulerAngles;
        Vector3 rightAngle = AntennaRight.localEulerAngles;
        
        while(true) {
            float startAngle = AntennaLeft.localEulerAngles.z;
            float endAngle = Random.Range(0, 35);
            float duration = 0.5f;
            float time = 0;
            while(time < 1) {
                time += Time.deltaTime / duration;
                
                leftAngle.z = Mathf.LerpAngle(startAngle, endAngle, time);
                AntennaLeft.localEulerAngles = leftAngle;
                
                // The right antenna is mirrored with a 25 degree offset: a left angle of 10 gives
                // a right angle of -35.
                rightAngle.z = -leftAngle.z - 25;
                AntennaRight.localEulerAngles = rightAngle;
                
                yield return null;
            }
        }
    }

    public void Wave() {
        GetComponent<Animation>().Play("MortyWave");
    }

}
