/*
 * Drives a physics boulder that carries a walking bug: FixedUpdate pushes the rigidbody with a
 * constant force in the xy plane toward the chase target, or toward a retreat point while a
 * retreat runs. Chase arms the pushing, SetTarget picks the target and IsPaused halts it. The
 * track coroutine raises OnStationary when the boulder stays put. The retreat coroutine takes over
 * the steering target until its duration ends; with zero duration it parks the boulder and leaves
 * it paused.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AdventureBoulderRideBoulderController : AdventureBoulderController
{
    public const float kDefaultTrackForce = 1500f;

    /// <summary>
    /// Raised by track() after the boulder has moved no more than about 7 units for at least 5
    /// seconds of unpaused sampling.
    /// </summary>
    public event Action<AdventureBoulderRideBoulderController> OnStationary;

    protected Transform bugTransform;
    protected WalkingBugController bugController;
    
    protected bool isPaused;
    protected bool isChasing;
    protected Transform chasingTarget;
    protected bool isRetreating;
    protected Vector3 retreatPosition = Vector3.zero;
    protected float trackForce = kDefaultTrackForce; 
	
	protected void Awake()
	{
	    base.Awake();
	    
        // Needs a child named BugPivot; Update resets its world rotation to zero every frame while
        // the parent body rotates.
        bugTransform = transformRef.FindChild("BugPivot");
        bugController = bugTransform.GetComponentInChildren<WalkingBugController>();
	}

    void Start()
    {
        if (bugController != null)
        {
            bugController.AutoFaceRate = 180f;
            bugController.AutoFace();
            bugController.AutoWalk();
        } 
    }

    public float TrackForce
    {
        get { return trackForce; }
        set { trackForce = value; }
    }

    public bool IsPaused
    {
        get { return isPaused;}
        set 
        {
            isPaused = value;
        }        
    }

    public void Chase()
    {
        isChasing = true;
    }

    public void SetTarget(Transform target)
    {
        chasingTarget = target;
    }
	
	public void FixedUpdate()
	{
        // Nothing is pushed until Chase has been called, nor while IsPaused is true; a zero
        // direction normalizes to zero, so no force is added at the target point.
        if (isChasing && !isPaused)
        {
            // Steers to retreatPosition, which starts at the origin, whenever no target is set or
            // a retreat is running.
            Vector3 vector = retreatPosition;
            if (chasingTarget != null && !isRetreating)
            {
                vector = chasingTarget.position;
            }
    
            Vector3 direction = vector - transformRef.position;
            direction.z = 0f;
            direction.Normalize();
            Vector3 force = direction * trackForce;
            rigidbodyRef.AddForce(force);
        }
	}
	
	private void Update()
	{
        bugTransform.eulerAngles = Vector3.zero;
	}
	
	public void TrackStationary()
	{
	    StartCoroutine(track());
	}
	
	private IEnumerator track()
	{
	    Vector3 positionLast = Vector3.zero;
	    float positionTime = 0f;
	    while (true)
	    {
	        // Samples twice a second; the anchor position and time move only after the boulder
	        // travels more than about 7.07 units (squared distance 50) from the last anchor.
	        yield return new WaitForSeconds(0.5f);
	        if (!isPaused)
	        {
	            Vector3 position = transform.position;
	            if ((positionLast - position).sqrMagnitude > 50f)
	            {
	                positionLast = position;
	                positionTime = Time.timeSinceLevelLoad;
	            }
	            
	            float elapsed = Time.timeSinceLevelLoad - positionTime;
	            // Resetting the anchor to the origin makes the next sample re-anchor and restart
	            // the clock, unless the boulder is near the origin, so the event repeats at most
	            // about every 5 seconds while it stays still.
	            if (elapsed >= 5f)
	            {
	                if (OnStationary != null)
	                {
	                    OnStationary(this);
	                }
	                
	                positionLast = Vector3.zero;
	            }    
	        }
	    }
	}
	
	public void Retreat(Vector3 position, float duration)
	{
	    StartCoroutine(retreat(position, duration));
	}
	
	private IEnumerator retreat(Vector3 position, float duration)
	{
	    // A second call while a retreat runs is ignored, so the first target and duration stay in
	    // force.
	    if (isRetreating)
	    {
	        yield break;
	    }
	    
	    isRetreating = true;
        retreatPosition = position;
	    
        float time = 0f;
        // Zero duration loops until the boulder arrives; otherwise time adds each frame's
        // deltaTime even while paused.
        while (time < duration || duration == 0f)
        {
            time += Time.deltaTime;
            if (!isPaused)
            {
                Vector3 offset = transform.position - position;
                offset.z = 0f;
                // Within 10 units in xy (squared 100) the boulder is stopped and paused; with zero
                // duration the coroutine ends here, still marked retreating.
                if (offset.sqrMagnitude < 100f)
                {
                    transform.rigidbody.velocity = Vector3.zero;
                    isPaused = true;
                    if (duration == 0f)
                    {
                        yield break;
                    }
                }

            }
            
            yield return null;
        }    
        
	    // After a timed retreat the boulder resumes chasing its target.
	    isPaused = false;
	    isRetreating = false;
	}
}
