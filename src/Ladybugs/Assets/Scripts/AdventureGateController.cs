using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Adventure gate controller. Manages updating animation once gate is open.
/// </summary>
public class AdventureGateController : MonoBehaviour
{
	public event Action OnApproached = null;

	public event Action<AdventureSignController> OnSignApproached = null;

	public event Action OnOpened = null;

	public event Action OnClosed = null;

	/// <summary>
	/// Gets a value indicating whether this instance is open.
	/// </summary>
	/// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
	public bool IsOpen { get { return isOpen; } }	

	/// <summary>
	/// The audio manager.
	/// </summary>
	protected AudioManager audioManager;
	
	/// <summary>
	/// The is open.
	/// </summary>
	protected bool isOpen = false;

	/// <summary>
	/// The is opening.
	/// </summary>
	protected bool isOpening = false;

	/// <summary>
	/// The is closing.
	/// </summary>
	protected bool isClosing = false;
	
	/// <summary>
	/// Barrier.
	/// </summary>
	protected Collider barrier;
	
	/// <summary>
	/// The property bag.
	/// </summary>
	protected AdventurePropertyBagController propertyBag;
	
	/// <summary>
	/// The sign controller.
	/// </summary>
	protected AdventureSignController signController;
	
	/// <summary>
	/// Gets the sign.
	/// </summary>
	/// <value>The sign.</value>
	public AdventureSignController Sign { get { return signController; } }
	
	/// <summary>
	/// Remove the sign.
	/// </summary>
	public void SignRemove() {
		if(signController != null) {
			Destroy(signController.gameObject);
			signController = null;
		}
	}
	
	/// <summary>
	/// Shows the sign.
	/// </summary>
	public void SignShow() {
		if(signController != null) {
			signController.Show();
		}
	}
	
	/// <summary>
	/// Gets or sets the sign display item.
	/// </summary>
	/// <value>The sign display item.</value>
	public GameObject SignDisplayItem {
		get { 
			if(signController != null) {
				return signController.DisplayItem;
			}
			return null;
		}
		set {
			if(signController != null) {
				signController.DisplayItem = value;
			}
		}
	}
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected virtual void Awake()
	{
		barrier = transform.FindChild("Barrier").collider;
		audioManager = gameObject.GetComponentInChildren(typeof(AudioManager)) as AudioManager;
		propertyBag = FindObjectOfType(typeof(AdventurePropertyBagController)) as AdventurePropertyBagController;
		signController = gameObject.GetComponentInChildren(typeof(AdventureSignController)) as AdventureSignController;

		if(signController != null) {
			signController.OnSignApproached += onSignApproached;
		}
	}
	
	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	/// <param name="other">Other.</param>
	IEnumerator OnTriggerEnter(Collider other)
	{
		if(isOpen || isOpening) {
			yield break;
		}
		if(other.name != "Bug") {
			yield break;
		}
		
		// Found player. Raise event and check to open gate.
		ActorController actorController = other.GetComponent<ActorController>();
		if(actorController == null) {
			yield break;
		}

		if(OnApproached != null) {
			OnApproached();
		}
		
		if(canOpen()) {
			isOpening = true;
			yield return StartCoroutine(open(false));
			isOpening = false;
		}
	}

	/// <summary>
	/// Raises the OnSignApproached event.
	/// </summary>
	/// <param name="signController">Sign controller.</param>
	void onSignApproached(AdventureSignController signController) {
		if(isOpen || isOpening) {
			return;
		}

		if(OnSignApproached != null) {
			OnSignApproached(signController);
		}
	}

	/// <summary>
	/// Open this door (slow)
	/// </summary>
	public IEnumerator Open(bool instantly)
	{		
		if(isOpen || isOpening) {
			yield break;
		}
		isOpening = true;
		yield return StartCoroutine(open(instantly));
		isOpening = false;
	}
	
	/// <summary>
	/// Close this door (slow)
	/// </summary>
	public IEnumerator Close(bool instantly)
	{		
		if(isOpen == false || isClosing) {
			yield break;
		}
		isClosing = true;
		yield return StartCoroutine(close(instantly));
		isClosing = false;
	}

	/// <summary>
	/// Determines whether this gate can open.
	/// </summary>
	/// <returns><c>true</c> if this gate can open; otherwise, <c>false</c>.</returns>
	protected virtual bool canOpen()
	{
		// Default to always open
		return true;
	}

	/// <summary>
	/// Open the specified gate instantly.
	/// </summary>
	/// <param name="instantly">If set to <c>true</c> instantly.</param>
	protected virtual IEnumerator open(bool instantly)
	{
		isOpen = true;
		if(barrier != null) {
			barrier.enabled = false;
		}
		if(OnOpened != null) {
			OnOpened();
		}
		
		// Hide the sign if its there
		if(signController != null) {
			signController.IsEnabled = false;
		}
		yield break;
	}
	
	/// <summary>
	/// Close the specified gate instantly.
	/// </summary>
	/// <param name="instantly">If set to <c>true</c> instantly.</param>
	protected virtual IEnumerator close(bool instantly)
	{			
		isOpen = false;
		if(barrier != null) {
			barrier.enabled = true;
		}
		if(OnClosed != null) {
			OnClosed();
		}
		yield break;
	}

	/// <summary>
	/// Sets the local Z.
	/// </summary>
	/// <param name="t">T.</param>
	/// <param name="z">The z coordinate.</param>
	protected void SetLocalZ(Transform t, float z)
	{
		Vector3 p = t.localPosition;
		p.z = z;
		t.localPosition = p;
	}
	
	/// <summary>
	/// Sets the Z.
	/// </summary>
	/// <param name="t">T.</param>
	/// <param name="z">The z coordinate.</param>
	protected void SetZ(Transform t, float z)
	{
		Vector3 p = t.position;
		p.z = z;
		t.position = p;
	}
}
