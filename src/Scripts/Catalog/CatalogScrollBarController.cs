/*
 * Drives a vertical scroll bar whose dot moves from local y 0 down to -length as the scroll
 * percent goes from 0 to 1. Dragging the dot sets ScrollPercent, which moves the dot and passes
 * the new value to OnScrollChanged listeners; the products grid also sets ScrollPercent while it
 * is being dragged. A touch starts a dot drag only if the products grid isn't already dragging.
 */
using UnityEngine;
using System;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.catalog
{
	public class CatalogScrollBarController : MonoBehaviour
	{
        public tk2dSprite TopSprite;
        public tk2dSprite BottomSprite;
        public tk2dSprite DotSprite;
        public Transform BarTransform;
        public CatalogProductsController Products;

        /// <summary>
        /// Called with each new percent; it may be null, and the ScrollPercent setter checks for
        /// that.
        /// </summary>
        [HideInInspector]
        public Action<float> OnScrollChanged;

        private float length = 700f;
        private float percent;

        private bool isEnabled = true;
        private bool isDragging;
        private int dragTouchId;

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

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;

                if (!isEnabled)
                {
                    isDragging = false;   
                }
            }
        }

        public bool IsDragging
        {
            get { return isDragging; }
        }

        private void updateDotPosition()
        {
            Vector3 newDotPosition = new Vector3(0f, -length * percent, DotSprite.transform.localPosition.z);
            DotSprite.transform.localPosition = newDotPosition;
        }

        /// <summary>
        /// The value is stored as given, without clamping; the dot drag and the products grid both
        /// pass values in 0..1.
        /// </summary>
        public float ScrollPercent
        {
            get { return percent; }
            set
            {
                percent = value;
                updateDotPosition();

                if (OnScrollChanged != null)
                {
                    OnScrollChanged(percent);
                }
            }
        }

        /// <summary>
        /// Resizing moves the bottom cap to -length, stretches the bar to length on y and shifts it
        /// left by half its x scale, then moves the dot to match the unchanged percent. Setting the
        /// same value again does nothing.
        /// </summary>
        public float Length
        {
            get { return length; }
            set
            {
                if (length == value)
                    return;

                length = value;

                Vector3 newPosition = new Vector3(0f, -length, 0f);

                BottomSprite.transform.localPosition = newPosition;
                BarTransform.localScale = new Vector3(BarTransform.localScale.x, length, 1f);
                BarTransform.localPosition = newPosition + new Vector3(-BarTransform.localScale.x * 0.5f, 0f, 0f);

                updateDotPosition();
            }
        }

        private void OnTouchStarted(TouchManagerTouch touch)
        {
            if (isDragging)
            {
                return;
            }

            if (!isEnabled)
            {
                return;
            }

            if (Products.IsDragging)
            {
                return;
            }

            bool isCollidingWithDot = TouchManager.HitsCollider(touch, DotSprite.collider);

            if (isCollidingWithDot)
            {
                isDragging = true;
                dragTouchId = touch.id;
            }
        }

        private void OnTouchMoved(TouchManagerTouch touch)
        {
            if (isDragging && dragTouchId == touch.id)
            {
                // E.g. with length 700 and the touch at local y -175, InverseLerp gives 0.75, so
                // the percent is 0.25 and the dot sits at -175, under the finger.
                float y = transform.InverseTransformPoint(touch.lastPosition).y;
                // Touches beyond either end of the track pin the percent to 0 or 1.
                y = Mathf.Clamp(y, -length, 0f);

                ScrollPercent = 1f - Mathf.InverseLerp(-length, 0f, y);
            }
        }

        private void OnTouchEnded(TouchManagerTouch touch)
        {
            if (isDragging && dragTouchId == touch.id)
            {
                isDragging = false;
            }
        }
	}
}
