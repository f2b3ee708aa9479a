/*
 * Walking cricket with two behaviours: antennae that twitch while IsSensing is set, and JumpTo, a
 * coroutine that leaps straight to a point with a sound, an animation and a scale pulse. Sensing
 * is a flag plus a coroutine that exits when the flag clears. Jumping uses isJumping so only one
 * jump runs at a time. An AudioManager found in the scene at Awake supplies the sounds.
 */
using UnityEngine;
using System.Collections;

public class CricketController : WalkingBugController
{
	private const string kSenseActionName = "Sense";
	
    private const float kMinJumpDistance = 100;
    private const float kMaxJumpDistance = 9999;
    
	public bool EnableSensing;
	
    public GameObject AntennaLeft;
    public GameObject AntennaRight;
	
	private AudioManager audioManager;
	
	private bool isSensing;
    private bool isJumping;
	
	public void Awake()
	{
        // This can be null if no AudioManager exists, in which case JumpTo plays no sound.
        this.audioManager = FindObjectOfType(typeof(AudioManager)) as AudioManager;

        this.walkAnimationName = null;
		this.walkSpeedFactor = 5f;
		
		base.Awake();
		
		// Setting the opposite value first forces the setter to run and start sensing when it is
		// enabled.
		this.isSensing = !this.EnableSensing;
		this.IsSensing = this.EnableSensing;
	}
	
	private void OnEnable()
	{
		base.OnEnable();
		
		// Restarts the sensing coroutine, which Unity stops on disable.
		if (this.isSensing)
		{
			this.isSensing = false;
			this.IsSensing = true;
		}
	}
	
	public bool IsSensing
	{
		get
		{
			return this.isSensing;
		}
		set
		{
			if (this.isSensing == value)
				return;
			this.isSensing = value;
			if (this.isSensing)
				StartCoroutine(_sense());
		}
	}
	
	public void Sense()
	{
		this.IsSensing = true;
	}
	
	public void StopSensing()
	{
		this.IsSensing = false;
	}
	
	private IEnumerator _sense()
	{
		Transform leftAntenna = AntennaLeft.transform;
		Transform rightAntenna = AntennaRight.transform;
		
		Vector3 leftAngle = leftAntenna.localEulerAngles;
		Vector3 rightAngle = rightAntenna.localEulerAngles;
		
		while(isSensing)
		{
			float startAngle = leftAntenna.localEulerAngles.z;
			// Integer overload: whole-degree targets from 20 to 44, reached over 0.3 s. The right
			// antenna takes the negated angle.
			float endAngle = UnityEngine.Random.Range(20, 45);
			float duration = 0.3f;
			
			float time = 0;
			while(time < 1 && isSensing)
			{
				time += Time.deltaTime / duration;
				
				leftAngle.z = Mathf.LerpAngle(startAngle, endAngle, time);
				leftAntenna.localEulerAngles = leftAngle;
				
				rightAngle.z = -leftAngle.z;
				rightAntenna.localEulerAngles = rightAngle;
				
				yield return null;
			}
		}
	}
	
    public IEnumerator JumpTo(Vector3 position)
    {
	    if (this.isJumping)
		    yield break;
            
        // Find the destination position, proper position
        Vector3 startPosition = this.transform.position;
        Vector3 endPosition = position;
        endPosition.z = startPosition.z;
        
        Vector3 delta = endPosition - startPosition;
        float distance = delta.magnitude;
        float jumpDistance = distance;
        
        // Jumps shorter than 100 units are ignored. Longer ones are capped at 9999, and the end
        // point is moved back along the same direction.
        if (jumpDistance < kMinJumpDistance)
            yield break;
            
        if (jumpDistance > kMaxJumpDistance)
            jumpDistance = kMaxJumpDistance;
            
        if (jumpDistance < kMinJumpDistance)
            yield break;
            
        endPosition = startPosition + (delta / distance) * jumpDistance;
            
        // Get ready for jumping
        this.isJumping = true;
        
        float duration = 0.5f;
        // The travel angle minus 90 is the z rotation the bug turns to over 0.1 s.
        float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg - 90;
        StartCoroutine(FloatEasing.RotateTo(this.transform, angle, 0.1f, null));
        
        // Play the audio and animation
        if (this.audioManager != null)
        {
            // Longer jumps lower the pitch slightly. A 500-unit jump gives 1 - 0.05 × 0.05 ≈
            // 0.9975, and the 9999 cap gives 0.95.
            float percentOfJump = jumpDistance / kMaxJumpDistance;
	        float pitch = 1 - (percentOfJump * 0.05f);
            audioManager.Play("CricketJump", pitch);
        }
        animation.Play("CricketJump");
        
        Vector3 bugScale = this.transform.localScale;
        float time = 0;
        while (time < 1 && this.isJumping)
        {
            time = Mathf.Clamp01(time + Time.deltaTime / duration);
            
            this.transform.position = Vector3.Lerp(startPosition, endPosition, time);
            
            // A triangle curve that is 0 at both ends and 1 at mid-jump, so the bug grows to 1.5
            // times its scale halfway. For example, at time 0.25 it is 1.25 times its scale.
            float scaleCurve = 1 - Mathf.Abs(time-0.5f)*2;
            this.transform.localScale = bugScale * (1 + (scaleCurve * 0.5f));

			if (this.isJumping)
            	yield return null;
        }
		
        // Restores the exact starting scale.
        this.transform.localScale = bugScale;
		
        this.isJumping = false;
    }
    
    public void PlaySplat()
    {
        // Random pitch between 0.8 and 1.
        float pitch = UnityEngine.Random.Range(0.8f, 1f);
        audioManager.Play("CricketSplat", pitch);
    }
}
