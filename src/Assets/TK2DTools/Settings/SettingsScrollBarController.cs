/*
 * A touch-driven vertical scroll bar: a drag that starts on the dot sprite moves the dot along the
 * bar and reports a 0–1 fraction through OnScrollChanged. Touch handlers are subscribed in
 * OnEnable and removed in OnDisable, and only one touch id drives a drag at a time.
 */
using UnityEngine;
using System;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.settings
{
	public class SettingsScrollBarController : MonoBehaviour
	{
	
		private void OnEnable()
		{
			TouchManager.OnTouchStarted += OnTouchStarted;
			TouchManager.OnTouchMoved += OnTouchMoved;
			TouchManager.OnTouchEnded += OnTouchEnded;
		}
		private void OnDisable()
		{
			TouchManager.OnTouchStarted -= OnTouchStarted;
			TouchManager.OnTouchMoved -= OnTouchMoved;
			TouchManager.OnTouchEnded -= OnTouchEnded;
		}
		
		public tk2dSprite TopSprite;
		public tk2dSprite BottomSprite;
		public tk2dSprite DotSprite;
		public Transform BarTransform;

		private bool isEnabled = true;
		
		public	bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				isEnabled = value;
				// Turning the bar off also cancels any drag in progress, so later move events are
				// ignored.
				if (!isEnabled)
					isDragging = false;
			}
		}
		
		public	bool IsDragging
		{
			get
			{
				return isDragging;
			}
		}
		
		float percent;
		bool isDragging;
		int dragTouchId;
		
		/// <summary>
		/// The bar runs in local space from y=0 (top) down to y=-length.
		/// </summary>
		private float length = 700f;
		
		private void updateDotPosition()
		{
			// Percent 0 puts the dot at the top and 1 at the bottom; with length 700, 0.5 gives
			// y=-350. The dot keeps its existing z.
			Vector3 position = new Vector3(0, -length * percent, DotSprite.transform.localPosition.z);
			DotSprite.transform.localPosition = position;
		}
		
		public float ScrollPercent
		{
			get
			{
				return percent;
			}
			set
			{
				// Not clamped here; only the drag path clamps to 0–1.
				percent = value;
				updateDotPosition();
				if (OnScrollChanged != null)
					OnScrollChanged(percent);
			}
		}
	
		public float Length
		{
			get
			{
				return length;
			}
			set
			{
				// An unchanged length returns early without re-laying out the sprites.
				if (length == value)
					return;
				
				length = value;
				
				Vector3 position = new Vector3(0, -length, 0);
				BottomSprite.transform.localPosition = position;
				
				// The bar is stretched in y to the length and shifted left by half its width.
				BarTransform.localScale = new Vector3(BarTransform.localScale.x, length, 1);
				BarTransform.localPosition = position + new Vector3(-BarTransform.localScale.x * 0.5f, 0, 0);

				updateDotPosition();
			}
		}

		void OnTouchStarted(TouchManagerTouch touch)
		{
			// A second touch cannot take over a drag that is already active.
			if (isDragging)
				return;
			
			if (!isEnabled)
				return;
			
			if (TouchManager.HitsCollider(touch, DotSprite.collider))
			{
				isDragging = true;
				dragTouchId = touch.id;
			}
		}
		
		
		void OnTouchMoved(TouchManagerTouch touch)
		{
			if (isDragging && dragTouchId == touch.id)
			{
				float localY = transform.InverseTransformPoint(touch.lastPosition).y;
				localY = Mathf.Clamp(localY, -length, 0);
				// Example with length 700: localY -175 gives InverseLerp 0.75, so percent 0.25.
				float newPercent = 1.0f - Mathf.InverseLerp(-length, 0, localY);
				
				ScrollPercent = newPercent;
			}
		}
		
		void OnTouchEnded(TouchManagerTouch touch)
		{
			if (isDragging && dragTouchId == touch.id)
			{
				isDragging = false;
			}
		}
		
		// output
		
		[HideInInspector]
		public	Action<float>	OnScrollChanged;
	}	  
}   
