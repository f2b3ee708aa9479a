/*
 * Wiggles two antenna objects in opposite directions around the angles they had at Awake, with one
 * half-second swing after another, while sensing is on. The IsSensing setter only starts the
 * _sense coroutine. Clearing the flag lets the loop exit on its next check, and the antennae stay
 * where they stopped.
 */
using UnityEngine;
using System.Collections;

public class MortySideController : MonoBehaviour {
    
    public bool EnableSensing;

    public GameObject AntennaFar;
    public GameObject AntennaNear;
    
    
    private bool isSensing;
    private float antennaFarDefaultAngle;
    private float antennaNearDefaultAngle;

    public void Awake() {
                
        // Setting isSensing first makes the setter see no change, so nothing starts here.
        // OnEnable, which follows Awake, starts sensing after the default angles below have been
        // captured.
        isSensing = EnableSensing;
        IsSensing = EnableSensing;
        
        antennaFarDefaultAngle = AntennaFar.transform.localEulerAngles.z;
        antennaNearDefaultAngle = AntennaNear.transform.localEulerAngles.z;
    }
    

    /// <summary>
    /// Deactivating the GameObject stops its coroutines, so a true flag is cleared and set again to
    /// force a fresh start.
    /// </summary>
    private void OnEnable() {
        if (isSensing) {
            isSensing = false;
            IsSensing = true;
        }
        
    }

    public bool IsSensing {
        
        get {
            return isSensing;
        }
        
        set {
            
            if (isSensing == value) {
                return;
            }
            
            isSensing = value;
            
            if (isSensing) {
                StartCoroutine(_sense());
            }
        }
    }

    public void Sense() {
        IsSensing = true;
    }

    public void StopSensing() {
        IsSensing = false;
    }

    private IEnumerator _sense() {
        
        Transform farAntenna = AntennaFar.transform;
        Transform nearAntenna = AntennaNear.transform;
        
        Vector3 farAngle = farAntenna.localEulerAngles;
        Vector3 nearAngle = nearAntenna.localEulerAngles;
        
        while (isSensing) {
            // This is the integer overload, giving a whole degree from -25 to 24. The far antenna
            // adds it and the near one subtracts it.
            float randomAngle = Random.Range(-25, 25);
            
            float startFarAngle = farAntenna.localEulerAngles.z;
            float endFarAngle = antennaFarDefaultAngle + randomAngle;
            
            float startNearAngle = nearAntenna.localEulerAngles.z;
            float endNearAngle = antennaNearDefaultAngle - randomAngle;
            
            float duration = 0.5f;
            float time = 0;
            while (time < 1 && isSensing) {
                time += Time.deltaTime / duration;
                
                // LerpAngle clamps time and takes the short way around 360, so a start read back
                // as 350 moving toward -20 turns 10 degrees.
                farAngle.z = Mathf.LerpAngle(startFarAngle, endFarAngle, time);
                farAntenna.localEulerAngles = farAngle;
                
                nearAngle.z = Mathf.LerpAngle(startNearAngle, endNearAngle, time);
                nearAntenna.localEulerAngles = nearAngle;
                
                yield return null;
            }
            
            
        }
    }
}
