/*
 * Plays this object's clip at random times while enabled: after a first wait of 0 to MaxDelay
 * seconds, each one-shot gets a random pitch from MinPitch to MaxPitch and is followed by a wait
 * of MinDelay to MaxDelay.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnvironmentalSoundController : MonoBehaviour {
	
	bool isActive = false;
	public float MinDelay = 5.0f;
	public float MaxDelay = 30.0f;
	public float MinPitch = 0.9f;
	public float MaxPitch = 1.1f;
	
	void OnEnable() {
		StartCoroutine(play());
	}
	
	IEnumerator play() {
		isActive = true;
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.0f, MaxDelay));
		while (isActive) {
			if (isActive) {
				audio.pitch = UnityEngine.Random.Range(MinPitch, MaxPitch);
				audio.PlayOneShot(audio.clip);
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(MinDelay, MaxDelay));
		}
	}
	
	/// <summary>
	/// The loop ends after its current wait; the next OnEnable sets the flag again.
	/// </summary>
	public void Stop() {
		isActive = false;
	}
}
