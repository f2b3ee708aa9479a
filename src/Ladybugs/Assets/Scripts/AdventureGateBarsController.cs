using UnityEngine;
using System.Collections;

/// <summary>
/// An adventure barred gate controller.
/// </summary>
public class AdventureGateBarsController : AdventureGateController
{
	private const int kBarCount = 3;
	/// <summary>
	/// Bar transforms.
	/// </summary>
	private Transform[] barTransforms;


	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="AdventureGateBarsController"/> requires key.
	/// </summary>
	/// <value><c>true</c> if requires key; otherwise, <c>false</c>.</value>
	public bool RequiresKey = true;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		barTransforms = new Transform[kBarCount];
		for(int i = 0; i < kBarCount; i++) {
			Transform barTransform = transform.FindChild("Bars/Bar" + i);
			Transform bar = barTransform.FindChild("Bar");
			barTransforms[i] = bar;
		}
	}

	/// <summary>
	/// Determines whether this gate can open.
	/// </summary>
	/// <returns><c>true</c> if this gate can open; otherwise, <c>false</c>.</returns>
	protected override bool canOpen()
	{
		if(RequiresKey) {
			return propertyBag.HasItem("Key");
		}

		return false;
	}

	/// <summary>
	/// Open the specified gate instantly.
	/// </summary>
	/// <param name="instantly">If set to <c>true</c> instantly.</param>
	protected override IEnumerator open(bool instantly)
	{
		Vector3 lockPosition = transform.position + new Vector3(0, 0, -41);
		GameObject keyObject = null;
		if(RequiresKey) {
			keyObject = propertyBag.ItembyName("Key");
			yield return StartCoroutine(propertyBag.ReturnItem("Key", lockPosition));
		}
		audioManager.Play("lock-opening");
		yield return new WaitForSeconds(0.25f);
		if(keyObject != null) {
			Destroy(keyObject);
		}

		// animate opening
		audioManager.Play("bars-opening");
		foreach(Transform barTransform in barTransforms) {
			StartCoroutine(Vector3Easing.ScaleTo(
				barTransform, 
				new Vector3(0.5f, 0f, 1f),
				0.5f, 
				Vector3Easing.EaseTypeEnum.EaseInQuad, 
				null));
		}

		yield return new WaitForSeconds(0.5f);

		yield return StartCoroutine(base.open(instantly));
	}
}
