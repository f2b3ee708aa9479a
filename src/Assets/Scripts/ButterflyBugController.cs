using UnityEngine;
using System.Collections;
using System;

public class ButterflyBugController : FlyingBugController {
	
	private int flyingIndex;
	
	/// <summary>
	/// Reference to the flying property, which starts off as false in the editor.
	/// </summary>
	private bool isFlying;
	
	/// <summary>
	/// Initialize references to local assets (animation)
	/// </summary>
	private void Awake() {
		base.Awake();
		
		this.IsFlying = true;
	}
	
	/// <summary>
	/// Makes sure the bug is fying after the first time.
	/// </summary>
	private void OnEnable() {
		base.OnEnable ();
		if (this.isFlying) {
			this.isFlying = false;
			this.IsFlying = true;
		}
		
	}
	
	/// <summary>
	/// Clears the flying state when disabled.
	/// </summary>
	private void OnDisable() {
		
		base.OnDisable();
		
		this.isFlying = false;
	}
	
	/// <summary>
	/// Tell the bug to fly back and forth
	/// </summary>
	public override bool IsFlying {
		
		get {
			return this.isFlying;
		}
		
		set {
			if (this.isFlying == value) return;
			
			this.flyingIndex++;
			if (value) {				
				this.StartCoroutine(this.flyPlay());
			} else {
				this.flyStop();
			}
		}
	}
	
	/// <summary>
	/// Make the bug fly back and forth with a random flutter wait.
	/// </summary>
	private IEnumerator flyPlay() {
		
		this.isFlying = true;
		int currentIndex = this.flyingIndex;
		
		this.animation.Stop("ButterflyFly");
		this.animation["ButterflyFly"].speed = 1;
		this.animation["ButterflyFly"].wrapMode = WrapMode.Once;
		
		// OPTIMIZATION - CheckSync intead of yield while (!isNotFlying) { yield return null; }
		while (currentIndex == this.flyingIndex) {

			float duration = UnityEngine.Random.Range(0f, 0.75f);		
			while (duration > 0.0f) {
				duration -= Time.deltaTime;
				yield return null;
			}
			
			if (currentIndex == this.flyingIndex) {
				this.animation.Play("ButterflyFly");
				while (this.animation.IsPlaying("ButterflyFly") && this.isFlying) {
					yield return null;
				}
			}

		}
	}
	
	/// <summary>
	/// Makes the bug fly in a fast animated pattern
	/// </summary>
	public void FlyFast() {
		this.Fly(1.5f);
	}
	
	/// <summary>
	/// Makes the bug fly in a slowly animated pattern
	/// </summary>
	public void FlySlow() {
		this.Fly(0.5f);
	}
	
	/// <summary>
	/// Makes the bug fly in a looping pattern at the given speed
	/// </summary>
	public void Fly(float speed) {
		
		this.isFlying = true;
		this.flyingIndex++;
		
		this.animation.Stop ("ButterflyFly");		
		this.animation["ButterflyFly"].speed = speed;
		this.animation["ButterflyFly"].wrapMode = WrapMode.Loop;
		this.animation.Play("ButterflyFly");
	}
	
	/// <summary>
	/// Cancel the bug from flying.
	/// </summary>
	private void flyStop() {
		
		if (!this.isFlying) {
			return;
		}
		
		this.flyingIndex++;
		this.isFlying = false;
		this.animation.Stop("ButterflyFly");
	}
	
}
