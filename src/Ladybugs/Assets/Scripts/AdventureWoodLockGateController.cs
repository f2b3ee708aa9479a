using UnityEngine;
using System.Collections;

/// <summary>
/// Adventure wood lock gate controller. Wood gate requiring a key to open.
/// </summary>
public class AdventureWoodLockGateController : AdventureWoodGateController
{
	/// <summary>
	/// The explosion particle.
	/// </summary>
	public GameObject ExplosionParticle;

	/// <summary>
	/// The lock base.
	/// </summary>
	private Transform lockBase;

	/// <summary>
	/// The lock latch.
	/// </summary>
	private Transform lockLatch;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		lockBase = transform.FindChild("Lock/Base");
		lockLatch = transform.FindChild("Lock");

		SetLocalZ(lockLatch, -40);
		SetLocalZ(ExplosionParticle.transform, -41);
	}

	/// <summary>
	/// Determines whether this instance can open.
	/// </summary>
	/// <returns><c>true</c> if this instance can open; otherwise, <c>false</c>.</returns>
	protected override bool canOpen()
	{
		return propertyBag.HasItem("Key");
	}

	/// <summary>
	/// Open the specified gate instantly.
	/// </summary>
	/// <param name="instantly">If set to <c>true</c> instantly.</param>
	protected override IEnumerator open(bool instantly)
	{
		Vector3 lockPosition = lockLatch.position + new Vector3(0, 0, -100);
		GameObject keyObject = propertyBag.ItembyName("Key");
		yield return StartCoroutine(propertyBag.ReturnItem("Key", lockPosition, transform.parent));
		
		audioManager.Play("lock-opening");
		yield return StartCoroutine(Vector3Easing.MoveByLocal(
			lockBase, 
			new Vector3(-10, -20, 0), 
			0.25f, 
			Vector3Easing.EaseTypeEnum.EaseInOutQuad, null));
		yield return new WaitForSeconds(0.25f);
		
		ExplosionParticle.SetActive(true);
		if(keyObject != null) {
			Destroy(keyObject);
		}
		yield return StartCoroutine(Vector3Easing.ScaleTo(
			lockLatch, 
			new Vector3(0, 0, 0), 
			0.25f, 
			Vector3Easing.EaseTypeEnum.Linear, null));
		
		yield return StartCoroutine(base.open(instantly));
	}
}
