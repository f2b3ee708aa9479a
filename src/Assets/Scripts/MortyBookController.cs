/*
 * Animates a character only while its renderer is visible. One coroutine swings the antennas
 * continuously, and another periodically plays a sound and a wave animation. Visibility and
 * enable/disable callbacks all go through configure. It starts both coroutines when visible;
 * otherwise it clears their flags so each loop ends at its next check.
 */
using UnityEngine;
using System.Collections;

public class MortyBookController : MonoBehaviour
{
	public bool EnableSensing;
	
	public Transform AntennaLeft;
	public Transform AntennaRight;
	
	public AudioManager AudioManager;
	
	private bool isSensing;
    private bool isIdling;
	
    private bool isVisible;
    
	public void Awake()
	{
	}
    
	private void OnEnable()
	{
		configure();
	}
    
	private void OnDisable()
	{
		configure();
	}
    
	private void OnBecameInvisible()
	{
		this.isVisible = false;
		configure();
	}
    
    private void OnBecameVisible()
	{
		this.isVisible = true;
		configure();
	}
    
    private void configure()
    {
        if(this.isVisible)
        {
            StartCoroutine(_sense());
            StartCoroutine(_idle());
        }
        else
        {
            this.isSensing = false;
            this.isIdling = false;
        }
    }
	
	private IEnumerator _idle()
	{
        // The flag keeps a second idle loop from starting when configure runs again while one is
        // active.
        if(this.isIdling)
            yield break;
            
        this.isIdling = true;
        int iteration = 0;
		while(this.isIdling)
		{
            iteration++;
            
            // Wait before playing the animation
            float duration = UnityEngine.Random.Range(5, 15);
            if(iteration > 1)
                duration = UnityEngine.Random.Range(30, 90);
            float time = 0;
            while(time < duration && isIdling)
            {
                time += Time.deltaTime;
                
                if(isIdling)
                    yield return null;
            }
            
            // Play the animation and sound
            if(isIdling)
            {
                this.AudioManager.Play("Yodal");
            }
            
            if(isIdling)
            {
                this.animation.Play("MortyWave");
            }
            
            if(isIdling)
                yield return null;
		}
	}
	
	private IEnumerator _sense()
	{
        if(this.isSensing)
            yield break;
            
        this.isSensing = true;
        
		Vector3 leftAngle = this.AntennaLeft.localEulerAngles;
		Vector3 rightAngle = this.AntennaRight.localEulerAngles;
		
		while(this.isSensing)
		{
			float startAngle = this.AntennaLeft.localEulerAngles.z;
			// This is an integer range, so the left antenna targets 0 to 34 degrees, and each
			// swing starts from its current angle.
			float endAngle = UnityEngine.Random.Range(0, 35);
			float duration = 0.5f;
			
			float time = 0;
			while(time < 1 && this.isSensing)
			{
				// Dividing by duration maps 0.5 seconds onto a time of 0 to 1; at 0.1 seconds per
				// frame the swing takes five frames.
				time += Time.deltaTime / duration;
				
			    leftAngle.z = Mathf.LerpAngle(startAngle, endAngle, time);
			    this.AntennaLeft.localEulerAngles = leftAngle;
			    
			    // The right antenna mirrors the left with a 25 degree offset, so left 20 gives
			    // right -45.
			    rightAngle.z = -leftAngle.z - 25;
			    this.AntennaRight.localEulerAngles = rightAngle;
				
				if(this.isSensing)
				    yield return null;
			}
		}
	}
}
