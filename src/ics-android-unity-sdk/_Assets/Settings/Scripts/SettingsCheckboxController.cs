/*
 * A toggle that shows its "Check" child only while checked. It flips when a touch hits its own
 * collider, plays the main camera's sound and notifies the optional delegate. Touches are ignored
 * while IsEnabled is false. With CanUncheck false, a checked box stays checked. Awake resets the
 * box to unchecked only if IsChecked was never assigned, so an earlier value survives.
 */
using UnityEngine;
using System;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.settings
{
	public class SettingsCheckboxController : MonoBehaviour 
	{
		private bool isChecked;
		private GameObject check;
		private bool isEnabled = true;
		private bool canUncheck = true;
		private bool wasAssigned;

		private SettingsCheckboxControllerDelegate eventDelegate;
		
		private void Awake(){
			check = transform.FindChild("Check").gameObject;
			if (!wasAssigned){
				IsChecked = false;
			}
		}

		// settings
		public SettingsCheckboxControllerDelegate Delegate{
			get {
				return eventDelegate;
			}
			set {
				eventDelegate = value;
			}
		}

		// event subscription
		private void OnEnable(){
			TouchManager.OnTouchStarted += OnTouchStarted;
		}

		private void OnDisable(){
			TouchManager.OnTouchStarted -= OnTouchStarted;
		}

		// settings
		public bool CanUncheck{
			get {
				return canUncheck;
			}
			set {
				canUncheck = value;
			}
		}

		public bool IsChecked{
			get {
				return isChecked;
			}
			set {
				wasAssigned = true;
				isChecked = value;
				// IsChecked can be set before Awake caches the child, so the lookup is repeated
				// here.
				if (check == null){
					check = transform.FindChild("Check").gameObject;
				}
				check.SetActive(isChecked);
			}
		}

		public bool IsEnabled{
			get {
				return isEnabled;
			}
			set {
				isEnabled = value;
			}
		}
		
		private void OnTouchStarted(TouchManagerTouch touch){
			if (!isEnabled){
				return;
			}
			if (TouchManager.HitsCollider(touch, collider)){
				if (!isChecked || canUncheck){
					IsChecked = isChecked? false : true;
					Camera.main.audio.Play();
					if (eventDelegate != null){
						eventDelegate.CheckboxChanged(this);
					}
				}
			}
		}
	}
}
