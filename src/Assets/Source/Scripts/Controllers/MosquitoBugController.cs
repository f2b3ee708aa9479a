/*
 * A flying mosquito that picks its alternate sprite half the time in Awake and plays prepare and
 * attack animations. Launch plays the attack animation, waits, and then eases to a target.
 */
using UnityEngine;
using System.Collections;

public class MosquitoBugController : FlyingBugController
{
	public AudioSource PuffAudio;
	
	public void Awake()
	{
		base.Awake();
		
		if (Random.value < 0.5f) {
			GetComponent<tk2dSprite>().SetSprite("mosquito-real2");
		}
	}
	
	public void PrepareForAttack()
	{
		animation.Play("MosquitoPrepare");
	}

	public void Attack()
	{
		animation.Play("MosquitoAttack");
	}
	
	public IEnumerator Launch(Vector3 position, float launchDelay, float flyDuration)
	{
		Attack();
		
		yield return new WaitForSeconds(launchDelay);
		
		// Yielding on the move means Launch completes only when the mosquito arrives, so callers
		// can chain after it.
		yield return StartCoroutine(Vector3Easing.MoveTo(
			transform, position, flyDuration, 
			Vector3Easing.EaseTypeEnum.EaseInQuad));
	}
}
