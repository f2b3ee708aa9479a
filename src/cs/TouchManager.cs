/*
 * Tracks touches reported by an input source that calls touchMoved for each position and
 * touchEnded when a touch lifts; the first touchMoved for an unknown id starts that touch. Active
 * touches live in touchDictionary keyed by id and are taken from, and returned to, a pool of up to
 * 15 reused objects. A drag record ties a game object to a touch, and on each move it gets a
 * suggested position that keeps the object's initial offset from the touch. Ordinary events are
 * skipped while Time.timeScale is 0, and the unpausable ones always fire.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.galbevex.toolkit.common
{
	public class TouchManagerTouch
	{
		public int id = -1;

		public Vector3 startPosition;
		public Vector3 lastPosition;
		public Vector3 startPositionScreen;
		public Vector3 lastPositionScreen;
	}

	public class TouchManagerDrag
	{
		public GameObject dragObject;
		
		public int touchId = -1;
		/// <summary>
		/// Object position minus the touch's start position, with z matched; it is added to each
		/// new touch position to give suggestedPosition.
		/// </summary>
		public Vector3 dragOffset = Vector3.zero;
		public Vector3 originalPosition = Vector3.zero;
		/// <summary>
		/// Where the object would sit for the current touch; the manager only computes this, and
		/// OnDragMoved listeners decide whether to move the object.
		/// </summary>
		public Vector3 suggestedPosition = Vector3.zero;

		public event Action<TouchManagerTouch, TouchManagerDrag> OnDragMoved;
		public event Action<TouchManagerTouch, TouchManagerDrag> OnDragDropped;

		public void TriggerOnDragMoved(TouchManagerTouch touch, TouchManagerDrag drag)
		{
			if (OnDragMoved != null) OnDragMoved(touch, drag);
		}

		public void TriggerOnDragDropped(TouchManagerTouch touch, TouchManagerDrag drag)
		{
			if (OnDragDropped != null) OnDragDropped(touch, drag);
		}
	}

	public static class TouchManager
	{
		private const int kTouchCacheMax = 15;
		private const float kMaxDistance = 3000f;

		public static Dictionary<int, TouchManagerTouch> touchDictionary = new Dictionary<int, TouchManagerTouch>();
		public static Dictionary<int, TouchManagerDrag> dragDictionary = new Dictionary<int, TouchManagerDrag>();

		/// <summary>
		/// Stack of reusable touch objects; touchCacheLength is how many are on it, popped when a
		/// touch starts and pushed when it ends.
		/// </summary>
		private static TouchManagerTouch[] touchCacheArray = new TouchManagerTouch[kTouchCacheMax];
		private static int touchCacheLength = 0;
		
		public static event Action OnBackButton;
		public static event Action<TouchManagerTouch> OnTouchStarted;
		public static event Action<TouchManagerTouch> OnTouchMoved;
		public static event Action<TouchManagerTouch> OnTouchEnded;
		
		// these will receive touches during pause
		public static event Action<TouchManagerTouch> OnUnpausableTouchStarted;
		public static event Action<TouchManagerTouch> OnUnpausableTouchMoved;
		public static event Action<TouchManagerTouch> OnUnpausableTouchEnded;
		
		public static void InitializeCache()
		{
			// Fills only the empty slots up to kTouchCacheMax, so calls made after the pool is
			// full add nothing.
			while (touchCacheLength < kTouchCacheMax)
			{
				touchCacheArray[touchCacheLength++] = new TouchManagerTouch();
			}
		}

		public static void Clear()
		{
			dragDictionary.Clear();
			touchDictionary.Clear();
		}
		
		public static int TouchCount()
		{
			return touchDictionary.Count;
		}
		
		public static TouchManagerTouch touchForId(int id)
		{
			return touchDictionary[id];
		}
		
		private static TouchManagerTouch _touchStarted(int id, Vector3 position, Vector3 positionScreen)
		{
			TouchManagerTouch touch = null;

			// When the pool is empty a new object is allocated; pooled objects still hold old
			// values, but every field is overwritten just below.
			if (touchCacheLength > 0)
			{
				touch = touchCacheArray[--touchCacheLength];
			}
			else
			{
				touch = new TouchManagerTouch();
			}
			
			touch.id = id;
			touch.startPosition = position;
			touch.lastPosition = position;
			touch.startPositionScreen = positionScreen;
			touch.lastPositionScreen = positionScreen;

			touchDictionary[id] = touch;
			
			// A Time.timeScale of 0 is treated as paused, and then only the unpausable handlers
			// see the touch.
			if (OnTouchStarted != null && Time.timeScale != 0)
			{
				OnTouchStarted(touch);
			}
			
			if (OnUnpausableTouchStarted != null)
			{
				OnUnpausableTouchStarted(touch);
			}

			return touch;
		}
		
		public static void touchMoved(int id, Vector3 position, Vector3 positionScreen)
		{
			// An unknown id starts the touch instead, and that call raises no move events.
			if (!touchDictionary.ContainsKey(id)) 
			{
				_touchStarted(id, position, positionScreen);
				return;
			}
			
			var touch = touchDictionary[id];

			// Only x and y are compared, so a report that changes nothing but z raises no events.
			if (touch.lastPosition.x != position.x || touch.lastPosition.y != position.y)
			{
				touch.lastPosition = position;
				touch.lastPositionScreen = positionScreen;
				
				if (dragDictionary.ContainsKey(id))
				{
					var drag = dragDictionary[id];
					var p = position;
					p += drag.dragOffset;
					// The object's own depth is kept, so a drag moves it only in x and y.
					p.z = drag.dragObject.transform.position.z;
					drag.suggestedPosition = p;
					drag.TriggerOnDragMoved(touch, drag);
				}

				if (OnTouchMoved != null && Time.timeScale != 0)
				{
					OnTouchMoved(touch);
				}
				
				if (OnUnpausableTouchMoved != null)
				{
					OnUnpausableTouchMoved(touch);
				}
			}
		}

		public static void touchEnded(int id)
		{
			TouchManagerTouch touch = null;

			if (touchDictionary.ContainsKey(id))
			{
				touch = touchDictionary[id];
			}
			
			// Ids that are not active are ignored.
			if (touch == null) return;

			// The drop fires before the end events, and both dictionaries are cleared only after
			// all handlers have run, so handlers can still find the touch and isTouchDragging
			// still returns true.
			if (dragDictionary.ContainsKey(id))
			{
				var drag = dragDictionary[id];
				drag.TriggerOnDragDropped(touch, drag);
			}

			if (OnTouchEnded != null || OnUnpausableTouchEnded != null)
			{
				if (touch != null)
				{
					if (OnTouchEnded != null && Time.timeScale != 0)
					{
						OnTouchEnded(touch);
					}
					
					if (OnUnpausableTouchEnded != null)
					{
						OnUnpausableTouchEnded(touch);
					}
				}
			}
			
			touchDictionary.Remove(id);
			dragDictionary.Remove(id);
			
			// Once the pool is full, further ended touches are not kept.
			if (touchCacheLength < kTouchCacheMax)
			{
				touchCacheArray[touchCacheLength++] = touch;
			}
		}
		
		public static TouchManagerDrag drag(int touchId, GameObject dragObject)
		{
			// touchId must be an active touch, because the dictionary indexer throws
			// KeyNotFoundException otherwise. Calling this again for the same touch reuses its
			// record, rebinds it to the new object and recomputes the offset from the touch's
			// start position.
			var touch = touchDictionary[touchId];
			if (touch == null) return null;

			TouchManagerDrag drag = null;

			if (!dragDictionary.ContainsKey(touchId))
			{
				drag = new TouchManagerDrag();
				drag.touchId = touchId;
				dragDictionary[touchId] = drag;
			}
			else
			{
				drag = dragDictionary[touchId];
			}
			
			drag.dragObject = dragObject;
			drag.originalPosition = dragObject.transform.position;
			drag.suggestedPosition = drag.originalPosition;
			var p = touch.startPosition;
			p.z = dragObject.transform.position.z;
			drag.dragOffset = dragObject.transform.position - p;

			return drag;
		}

		public static void dragCancel(GameObject dragObject)
		{
			// Returning right after Remove ends the enumeration before it could continue over the
			// changed dictionary, which would throw; only the first matching drag is removed.
			foreach (var v in dragDictionary)
			{
				var drag = v.Value;
				if (drag.dragObject == dragObject)
				{
					dragDictionary.Remove(v.Key);
					return;
				}
			}
		}

		public static void dragCancelAll()
		{
			dragDictionary.Clear();
		}

		public static bool isDragging(GameObject dragObject)
		{
			foreach (var v in dragDictionary)
			{
				var drag = v.Value;
				if (drag != null && drag.dragObject == dragObject)
				{
					return true;
				}
			}
			return false;
		}

		public static bool isTouchDragging(TouchManagerTouch touch)
		{
			return dragDictionary.ContainsKey(touch.id);
		}

		public static void onBackButton()
		{
			if (OnBackButton != null)
			{
				OnBackButton();
			}
		}
		
		public static bool IsPointOnCollider(Camera camera, Vector3 position, Collider collider)
		{
			if (collider == null) return false;
			
			// Here position is in screen pixels and the ray comes from the given camera, limited
			// to kMaxDistance.
			var ray = camera.ScreenPointToRay(position);
			RaycastHit hit;
			return collider.Raycast(ray, out hit, kMaxDistance);
		}
		
		public static bool IsPointOnCollider(Vector3 position, Collider collider)
		{
			if (collider == null) return false;
			
			// This overload takes a world position and projects it to the screen through
			// Camera.main first.
			var t = Camera.main.WorldToScreenPoint(position);
			var ray = Camera.main.ScreenPointToRay(t);
			RaycastHit hit;
			return collider.Raycast(ray, out hit, kMaxDistance);
		}

		public static bool HitsCollider(TouchManagerTouch touch, Collider collider)
		{
			if (collider == null) return false;
			
			var t = Camera.main.WorldToScreenPoint(touch.lastPosition);
			var ray = Camera.main.ScreenPointToRay(t);
			RaycastHit hit;
			return collider.Raycast(ray, out hit, kMaxDistance);
		}
		
		public static bool HitsCollider(TouchManagerTouch touch, Collider collider, Camera c)
		{
			if (collider == null) return false;
			
			// The touch position is projected to the screen through Camera.main, but the ray is
			// cast from c.
			var t = Camera.main.WorldToScreenPoint(touch.lastPosition);
			var ray = c.ScreenPointToRay(t);
			RaycastHit hit;
			return collider.Raycast(ray, out hit, kMaxDistance);
		}
	}
}
