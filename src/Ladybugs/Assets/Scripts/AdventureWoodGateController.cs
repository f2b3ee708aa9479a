using UnityEngine;
using System.Collections;

/// <summary>
/// Adventure wood gate controller.
/// </summary>
public class AdventureWoodGateController : AdventureGateController
{
	/// <summary>
	/// The game controller.
	/// </summary>
	protected AdventureGameController gameController;

	/// <summary>
	/// The door upper.
	/// </summary>
	protected Transform doorUpper;
	
	/// <summary>
	/// The door lower.
	/// </summary>
	protected Transform doorLower;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		gameController = FindObjectOfType(typeof(AdventureGameController)) as AdventureGameController;
		Transform postUpper = transform.FindChild("PostUpper");
		Transform postLower = transform.FindChild("PostLower");
		doorUpper = transform.FindChild("DoorUpper");
		doorLower = transform.FindChild("DoorLower");
		
		SetLocalZ(postUpper, -42);
		SetLocalZ(doorUpper, -41);
		SetLocalZ(doorLower, -39);
		SetLocalZ(postLower, -42);		
	}

	/// <summary>
	/// Determines whether this gate instance can open. Should always be no since this is a normal open/close door.
	/// </summary>
	/// <returns><c>true</c> if this instance can open; otherwise, <c>false</c>.</returns>
	protected override bool canOpen()
	{
		return false;
	}

	/// <summary>
	/// Open the specified instantly.
	/// </summary>
	/// <param name="instantly">If set to <c>true</c> instantly.</param>
	protected override IEnumerator open(bool instantly)
	{
		if(instantly) {
			doorUpper.localEulerAngles = new Vector3(0, 0, 105);
			doorLower.localEulerAngles = new Vector3(0, 0, -105);
			yield return StartCoroutine(base.open(instantly));
		} else {
			audioManager.Play("gate-opening");

			yield return new WaitForSeconds(0.5f);
			
			StartCoroutine(FloatEasing.RotateToLocal(doorUpper, 105, 2f, FloatEasing.EaseTypeEnum.EaseInOutQuad, null));
			yield return StartCoroutine(FloatEasing.RotateToLocal(doorLower, -105, 2f, FloatEasing.EaseTypeEnum.EaseInOutQuad, null));
			yield return StartCoroutine(base.open(instantly));
		}
	}

	/// <summary>
	/// Close the specified gate instantly.
	/// </summary>
	/// <param name="instantly">If set to <c>true</c> instantly.</param>
	protected override IEnumerator close(bool instantly)
	{
		if(barrier != null) {
			barrier.enabled = true;
		}
		if(instantly) {
			doorUpper.localEulerAngles = new Vector3(0, 0, 0);
			doorLower.localEulerAngles = new Vector3(0, 0, 0);
			yield return StartCoroutine(base.close(instantly));
		} else {
			audioManager.Play("gate-opening");

			yield return new WaitForSeconds(0.5f);
			
			StartCoroutine(FloatEasing.RotateToLocal(doorUpper, 0, 2f, FloatEasing.EaseTypeEnum.EaseInOutQuad, null));
			yield return StartCoroutine(FloatEasing.RotateToLocal(doorLower, 0, 2f, FloatEasing.EaseTypeEnum.EaseInOutQuad, null));
			yield return StartCoroutine(base.close(instantly));
		}
	}
}
