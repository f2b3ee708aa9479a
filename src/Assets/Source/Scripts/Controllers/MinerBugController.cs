/*
 * A ladybug variant with a light sprite and a honk sound. IsLightOn toggles the light's renderer,
 * and HonkAndFlash honks at a random pitch and blinks the light a given number of times, then
 * restores the light's earlier state.
 */
using UnityEngine;
using System.Collections;

public class MinerBugController : LadybugGenericController
{
	public tk2dSprite Light;
	public AudioSource HonkAudio;
	
	private bool isLightOn;
	
	public bool IsLightOn
	{
		get { return isLightOn; }
		set
		{
			isLightOn = value;
			
			if (Light != null) {
				Light.renderer.enabled = isLightOn;
			}
		}
	}
	
	public IEnumerator HonkAndFlash(int count)
	{
		var wasLightOn = isLightOn;
		
		// Each honk takes 0.5 s, so a count of 3 lasts 1.5 s. A count of zero or less changes
		// nothing.
		for (var i = 0; i < count; i++)
		{
			HonkAudio.pitch = Random.Range(0.9f, 1.1f);
			HonkAudio.Play();
			
			IsLightOn = true;
			yield return new WaitForSeconds(0.25f);
			IsLightOn = false;
			yield return new WaitForSeconds(0.25f);
		}
		
		IsLightOn = wasLightOn;
	}
}
