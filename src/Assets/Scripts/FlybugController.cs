/*
 * Fly whose wings flap while IsFlying is set. The setter starts the fly coroutine, which sets the
 * flag itself and loops each frame until the flag clears, then resets both wings.
 */
using UnityEngine;
using System.Collections;

public class FlybugController : FlyingBugController
{
	public bool DefaultIsFlying;
	
	public Transform wingLeft;
	public Transform wingRight;
	
	private bool isFlying;
	private int flapIndex;
	private int flapDirection = 1;
	
	protected void Awake()
	{
		facingAngle = -90;
		
		base.Awake();
		
		this.isFlying = this.DefaultIsFlying;
	}
	
	protected void OnEnable()
	{
		base.OnEnable();
		
		// Cleared so the setter runs and restarts flapping after a disable.
		if (this.isFlying)
		{
			this.isFlying = false;
			this.IsFlying = true;
		}
	}
	
	private IEnumerator fly()
	{
		if (this.isFlying)
			yield break;
		this.isFlying = true;
		
		this.flapIndex = 0;
		this.flapDirection = 1;

		Vector3 leftEulerAngles = this.wingLeft.eulerAngles;
		Vector3 rightEulerAngles = this.wingRight.eulerAngles;
		while (this.isFlying)
		{
			if (Time.timeScale != 0)
			{
				// flapIndex bounces 0, 1, 2, 3, 4, 3 and so on, so the wings open 0–25 degrees: 5
				// per step plus up to 5 random. The left wing gets the negative angle and the
				// right the positive.
				float flapOffset = this.flapIndex * 5 + UnityEngine.Random.value * 5;

				leftEulerAngles.z = -flapOffset;
				this.wingLeft.localEulerAngles = leftEulerAngles;
				
				rightEulerAngles.z = flapOffset;
				this.wingRight.localEulerAngles = rightEulerAngles;
				
				this.flapIndex += this.flapDirection;
			
				if (this.flapIndex <= 0)
					this.flapDirection = 1;

				if (this.flapIndex >= 4)
					this.flapDirection = -1;
			}
				
			if (this.isFlying)
				yield return null;
		}
		
		// Runs once the flag clears, returning both wings to rest.
		this.wingLeft.localEulerAngles = Vector3.zero;
		this.wingRight.localEulerAngles = Vector3.zero;
	}
	
	public override bool IsFlying
	{
		get
		{
			return this.isFlying;
		}
		set
		{
			if (this.isFlying == value)
				return;
			
			if (value)
				StartCoroutine(this.fly());
			else
				this.isFlying = false;
		}
	}
}
