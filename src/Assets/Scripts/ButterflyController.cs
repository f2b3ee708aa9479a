/*
 * Drives a butterfly's wing animation. While it is flying, it plays the ButterflyFly clip once,
 * waits a random pause and repeats. Fly switches the clip to a continuous loop at a given speed.
 * The flyingIndex counter is shared by every path: each change of state increments it, and a
 * running flyPlay coroutine ends once its captured value no longer matches.
 */
using UnityEngine;
using System.Collections;

public class ButterflyController : FlyingBugController
{
    private int flyingIndex;
	private bool isFlying;
	
	private void Awake()
	{
		base.Awake();
        
        this.IsFlying = true;
	}
	
	private void OnEnable()
	{
		base.OnEnable();
		
		if (this.isFlying)
		{
			this.isFlying = false;
			// Clearing the flag first lets the setter get past its equality check, so it
			// increments the counter and starts a fresh flyPlay.
			this.IsFlying = true;
		}
	}
	
	private void OnDisable()
	{
		base.OnDisable();
		this.isFlying = false;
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
            
			this.flyingIndex++;
            
			if (value)
				StartCoroutine(this.flyPlay());
			else
				this.flyStop();
		}
	}
	
	private IEnumerator flyPlay()
	{
		this.isFlying = true;
        
        int currentIndex = this.flyingIndex;
        
        this.animation.Stop("ButterflyFly");
		this.animation["ButterflyFly"].speed = 1;
		this.animation["ButterflyFly"].wrapMode = WrapMode.Once;
        
        // Example: flyPlay captures 3, and a later Fly or flyStop call makes the counter 4, so
        // this loop exits after its current wait.
        while(currentIndex == this.flyingIndex)
        {
            float duration = UnityEngine.Random.Range(0f, 0.75f);
            while(duration > 0)
            {
                duration -= Time.deltaTime;
                yield return null;
            }
            
            if(currentIndex == this.flyingIndex)
            {
                this.animation.Play("ButterflyFly");
                while (this.animation.IsPlaying("ButterflyFly") && this.isFlying)
                    yield return null;
            }
        }
	}
	
	public void FlyFast()
	{
		this.Fly(1);
	}
	
	public void Fly(float speed)
	{
		this.isFlying = true;
		
		this.flyingIndex++;
        
        this.animation.Stop("ButterflyFly");
		this.animation["ButterflyFly"].speed = speed;
		this.animation["ButterflyFly"].wrapMode = WrapMode.Loop;
		this.animation.Play("ButterflyFly");
	}

	private void flyStop()
	{
		if (!this.isFlying)
			return;

        this.flyingIndex++;
		this.isFlying = false;
        
        this.animation.Stop("ButterflyFly");
    }
}
