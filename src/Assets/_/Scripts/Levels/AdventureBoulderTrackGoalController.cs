/*
 * Finishes the goal once, when the first boulder enters its trigger: raises OnCompleted, disables
 * the sign, freezes the boulder and eases it onto the goal, then honks the miner and lights the
 * sprite.
 */
using System;
using UnityEngine;

public class AdventureBoulderTrackGoalController : AdventureBoulderTrackTrackController
{
	public tk2dSprite LightSprite;
	public AdventureSignController Sign;
	public MinerBugController Miner;

	[HideInInspector]
	public Action OnCompleted;

	bool isCompleted = false;

	void OnTriggerEnter(Collider other)
	{
		if (isCompleted)
			return;

		AdventureBoulderController boulderController = other.GetComponent<AdventureBoulderController>();
		if (boulderController != null)
		{
			// Set before the callback runs, so any later trigger entry, even from another boulder,
			// returns at the top.
			isCompleted = true;

			if (OnCompleted != null)
			{
				OnCompleted();
			}

			Sign.IsEnabled = false;

			boulderController.rigidbody.isKinematic = true;
			boulderController.transform.FindChild("Barrier").collider.enabled = true;

			Vector3 boulderPosition = boulderController.transform.position;
			Vector3 goalPosition = transform.position;
			// Keep the boulder's depth so the ease moves only x and y.
			goalPosition.z = boulderPosition.z;
			StartCoroutine(Vector3Easing.MoveTo(boulderController.transform, goalPosition, 0.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));

			StartCoroutine(Miner.HonkAndFlash(4));

			LightSprite.renderer.enabled = true;
		}
	}
}
