/*
 * Segmented caterpillar that crawls in fixed 45-unit steps. The head turns toward a target by at
 * most 25 degrees and moves forward, and each following segment slides into the place of, and
 * turns to the angle of, the segment ahead of it. Awake collects the head, body and tail
 * transforms into one array ordered head to tail. CrawlTowards animates one step over a short
 * duration. isCrawling prevents overlapping steps and is cleared in OnDisable.
 */
using UnityEngine;
using System.Collections;

public class CaterpillarController : BugController
{
	private const int kBodySegmentCount = 10;
	
    private const float kMaxAngleTurn = 25;
    private const float kMovementDistance = 45;
    private const float kMovementDuration = 0.15f;
    
    public GameObject Head;
    
    private bool isCrawling;
	
	private Transform[] bodyTransforms;
	private float[] bodyDistanceToNextSegments;
	
    
    
    public void Awake()
    {
        this.facingAngle = 180;
        
		// Index 0 is Head, indexes 1 to 8 are the children Body0 to Body7, and index 9 is Tail.
		this.bodyTransforms = new Transform[kBodySegmentCount];
		this.bodyTransforms[0] = this.Head.transform;
		
		for(int i=0; i<kBodySegmentCount-2; i++)
			this.bodyTransforms[i+1] = this.transform.FindChild("Body" + i);
		
		this.bodyTransforms[9] = this.transform.FindChild("Tail");
		
		this.bodyDistanceToNextSegments = new float[this.bodyTransforms.Length];
		this.bodyDistanceToNextSegments[this.bodyTransforms.Length-1] = 0;
		
		for(int i=0; i<this.bodyDistanceToNextSegments.Length-1; i++)
		    this.bodyDistanceToNextSegments[i] = (this.bodyTransforms[i].position - this.bodyTransforms[i+1].position).magnitude;
		    
		// The head-to-first-segment gap is replaced by the next gap, and the tail entry stays 0.
		this.bodyDistanceToNextSegments[0] = this.bodyDistanceToNextSegments[1];
        
        base.Awake();
    }

    private void OnDisable()
    {
        base.OnDisable();
        // A coroutine stopped mid-step by disabling would otherwise leave the flag set and block
        // every later crawl.
        this.isCrawling = false;
    }

    private Vector3 ProjectPoint(Vector3 position, float angle, float distance)
	{
		Vector3 projection = position;
        
		projection.x += Mathf.Cos(Mathf.Deg2Rad * angle) * distance;
		projection.y += Mathf.Sin(Mathf.Deg2Rad * angle) * distance;
        
		return projection;
	}
	
	/// <summary>
	/// Returns the direction from pointB back to pointA in degrees, in the range [0, 360). For
	/// example, A at the origin and B at (10, 0) gives 0 + 180 = 180.
	/// </summary>
	private float AngleBetween(Vector3 pointA, Vector3 pointB)
	{
		Vector3 delta = pointB - pointA;
		float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg + 180;
		while (angle < 0)
			angle += 360;
		while (angle >= 360)
			angle -= 360;
		
		return angle;
	}

	public IEnumerator CrawlTowards(Vector3 towardsPosition)
    {
        yield return StartCoroutine(this.CrawlTowards(towardsPosition, kMovementDuration));
    }
    
    public IEnumerator CrawlTowards(Vector3 towardsPosition, float duration)
    {
        if (this.isCrawling)
            yield break;
        
        // Get the starting positions, i.e. where we are currently at
		Vector3[] bodyStartPositions = new Vector3[this.bodyTransforms.Length];
		for(int i=0; i<bodyStartPositions.Length; i++)
            bodyStartPositions[i] = this.bodyTransforms[i].position;
            
        // Figure out the proper angle offset
        Vector3 startPosition = this.transform.position;
		Vector3 offset = towardsPosition - startPosition;
		offset.z = 0;
		float distance = offset.magnitude;
		// Targets nearer than one step are ignored, before the flag is set.
		if (distance < kMovementDistance)
			yield break;
		
		// Now find the angle of our body and clamp the turn amount
		float angle = this.AngleBetween(startPosition, towardsPosition);
		float previousAngle = this.AngleBetween(this.bodyTransforms[1].position, this.bodyTransforms[0].position);
		
		float turnAmount = Mathf.DeltaAngle(previousAngle, angle);

		if (turnAmount < -kMaxAngleTurn)
			turnAmount = -kMaxAngleTurn;
		if (turnAmount > kMaxAngleTurn)
			turnAmount = kMaxAngleTurn;

		float turnAngle = previousAngle + turnAmount;
		
		Vector3 endPosition = startPosition;
		// Adding 180 turns the backward angle into the forward direction of travel.
		endPosition.x += Mathf.Cos(Mathf.Deg2Rad * (turnAngle+180)) * kMovementDistance;
		endPosition.y += Mathf.Sin(Mathf.Deg2Rad * (turnAngle+180)) * kMovementDistance;
        
		this.isCrawling = true;
		
		// Get all the angles and positions for the movement
		float[] bodyFromAngles = new float[this.bodyTransforms.Length];
		float[] bodyToAngles = new float[this.bodyTransforms.Length];
		
		bodyFromAngles[0] = previousAngle;
		bodyToAngles[0] = turnAngle;
		
		for(int i=1; i<bodyToAngles.Length; i++)
		{
			bodyFromAngles[i] = this.bodyTransforms[i].eulerAngles.z;
			// Each segment turns to point from the segment ahead back to itself, matching the
			// head's backward angle.
			bodyToAngles[i] = this.AngleBetween(bodyStartPositions[i], bodyStartPositions[i-1]);
		}
		
		// Get all the target positions for the movement
		Vector3[] bodyEndPositions = new Vector3[bodyStartPositions.Length];
		bodyEndPositions[0] = endPosition;
		
		for(int i=1; i<bodyEndPositions.Length; i++)
		{
			// Each segment ends where the one ahead of it started, keeping its own z, so the body
			// follows the head's path.
			bodyEndPositions[i] = bodyStartPositions[i-1];
			bodyEndPositions[i].z = bodyStartPositions[i].z;
		}
		
		float time = 0;
		while(time < 1)
		{
			// Clamped so the final frame reaches the exact end positions and angles.
			time = Mathf.Clamp01(time + Time.deltaTime / duration);
			
			// Set the head position/rotation
			this.transform.position = Vector3.Lerp(startPosition, endPosition, time);
			this.transform.eulerAngles = new Vector3(0, 0, Mathf.LerpAngle(previousAngle, turnAngle, time));
			
			// Set the other body positions/rotations
			for(int i=1; i<this.bodyTransforms.Length; i++)
			    this.bodyTransforms[i].eulerAngles = new Vector3(0, 0, Mathf.LerpAngle(bodyFromAngles[i], bodyToAngles[i], time));

            for(int i=1; i<this.bodyTransforms.Length; i++)
                this.bodyTransforms[i].position = Vector3.Lerp(bodyStartPositions[i], bodyEndPositions[i], time);
			
			yield return null;
		}
		
		this.isCrawling = false;
    }
}
