/*
 * Drives an orthographic camera laid out for a 2048 by 1536 design area. Initialization sizes the
 * view so that 2048 world units span the screen width and centers it on the design area. The Zoom
 * setter divides that base orthographic size by the zoom factor and keeps the cached view width
 * and height in step. An optional rectangle set by Constrain limits where the view may go and
 * raises the minimum zoom so the view fits inside it; SetPosition, the Zoom setter and the move
 * coroutines all pass positions through that limit. The coroutines animate position or zoom one
 * frame at a time and are run with StartCoroutine.
 */
using System.Collections;
using UnityEngine;

namespace com.galbevex.toolkit.common
{
	public class CameraController : MonoBehaviour
	{
		public const int kDesignScreenX = 2048;
		public const int kDesignScreenY = 1536;
		private const int kDefaultZ = -2800;
		
		/// <summary>
		/// Ratio of the fitted view height at zoom 1 to kDesignScreenY, for example 0.75 on a 16:9
		/// screen and 1 on a 4:3 one.
		/// </summary>
		private float aspectScaleY = 1f;
		/// <summary>
		/// Screen width over height, cached by InitializeCamera; zero means not yet initialized and
		/// is what InitializeCamera checks.
		/// </summary>
		private float aspectRatio;

		// zoom
		private float zoom;
		/// <summary>
		/// Orthographic size at zoom 1, the base that the Zoom setter divides by.
		/// </summary>
		private float zoom1DefaultOrthographicSize;
		
		// adjusted screen sized based on zoom value
		private float screenWidth = kDesignScreenX;
		private float screenHeight = kDesignScreenY;
		
		// zoom limits
		private float zoomMax = 2.0f;
		/// <summary>
		/// Lower zoom bound; Constrain replaces it, and InitializeCamera does not reset it the way
		/// it resets zoomMax.
		/// </summary>
		private float zoomMin = .5f;
		
		// constraints
		private bool constrain;
		private Vector3 constrainBottomLeft;
		/// <summary>
		/// Bounds read by both ConstrainPosition overloads; SetPosition and the moves apply them
		/// only while constrain is true.
		/// </summary>
		private Vector3 constrainTopRight;

		protected void Awake()
		{
			InitializeCamera();
		}

		private void OnEnable()
		{
			InitializeCamera();
		}

		public void InitializeCamera()
		{
			// The touch pool is filled on every call, before the early return, so it is ready even
			// when the camera is already set up.
			TouchManager.InitializeCache();
			
			// Awake and OnEnable both call this, and after the first run a nonzero aspectRatio
			// skips the setup, so a screen size change only takes effect through
			// ReinitializeCamera, which zeroes it first.
			if (aspectRatio != 0) return;
			
			aspectRatio = (float)Screen.width / Screen.height;

			// This is the visible height that makes the width exactly kDesignScreenX; for 16:9 it
			// is 2048 / 1.778 = 1152, so orthographicSize becomes 576 and aspectScaleY becomes
			// 1152 / 1536 = 0.75.
			var targetHeight = kDesignScreenX / aspectRatio;
			zoom1DefaultOrthographicSize = targetHeight * 0.5f;
			camera.orthographicSize = zoom1DefaultOrthographicSize;
			camera.farClipPlane = 5600f;
			camera.nearClipPlane = .3f;

			aspectScaleY = targetHeight / kDesignScreenY;

			// Centers the view on the middle of the design area at x 1024 and y 768, at the fixed
			// depth kDefaultZ.
			var v = transform.position;
			v.x = 1024f;
			v.y = 768f;
			v.z = kDefaultZ;
			transform.position = v;

			screenHeight = zoom1DefaultOrthographicSize * 2f;
			screenWidth = screenHeight * aspectRatio;

			zoom = 1.0f;
			zoomMax = 2.0f;
		}

		// forces the camera to recalculate the screen size
		public void ReinitializeCamera()
		{
			aspectRatio = 0;
			InitializeCamera();
		}

		public float AspectScaleY
		{
			get { return aspectScaleY; }
		}

		public float ZoomMax
		{
			get { return zoomMax; }
		}

		public float ZoomMin
		{
			get { return zoomMin; }
		}

		public Vector3 Center
		{
			get { return transform.position; }
		}

		/// <summary>
		/// The edge and corner properties map screen pixels to world space through this camera, so
		/// they follow its current position, zoom and rotation.
		/// </summary>
		public Vector3 BottomLeft
		{
			get
			{
				var v = new Vector3(0f, 0f);
				return camera.ScreenToWorldPoint(v);
			}
		}

		public Vector3 BottomCenter
		{
			get
			{
				var v = new Vector3(Screen.width / 2.0f, 0f);
				return camera.ScreenToWorldPoint(v);
			}
		}

		public Vector3 BottomRight
		{
			get
			{
				var v = new Vector3(Screen.width, 0f);
				return camera.ScreenToWorldPoint(v);
			}
		}

		public Vector3 TopLeft
		{
			get
			{
				var v = new Vector3(0f, Screen.height);
				return camera.ScreenToWorldPoint(v);
			}
		}

		public Vector3 TopCenter
		{
			get
			{
				var v = new Vector3(Screen.width / 2.0f, Screen.height);
				return camera.ScreenToWorldPoint(v);
			}
		}

		public Vector3 TopRight
		{
			get
			{
				var v = new Vector3(Screen.width + 1, Screen.height);
				return camera.ScreenToWorldPoint(v);
			}
		}

		public Vector3 LeftCenter
		{
			get
			{
				var v = new Vector3(0f, Screen.height / 2f);
				return camera.ScreenToWorldPoint(v);
			}
		}

		public Vector3 RightCenter
		{
			get
			{
				var v = new Vector3(Screen.width, Screen.height / 2f);
				return camera.ScreenToWorldPoint(v);
			}
		}

		public float AspectRatio
		{
			get { return aspectRatio; }
		}

		public float Width
		{
			get { return screenWidth; }
		}

		public float Height
		{
			get { return screenHeight; }
		}

		public void EnsureVisible(Vector3 point)
		{
			// Moves only vertically, and through Translate rather than SetPosition, so the
			// constraint rectangle is not applied; the bottom edge is read after any upward shift,
			// so the second check sees the moved view.
			var topLeft = TopLeft;
			if (point.y > topLeft.y)
			{
				transform.camera.transform.Translate(0, point.y - topLeft.y, 0);
			}

			var bottomLeft = BottomLeft;
			if (point.y < bottomLeft.y)
			{
				transform.camera.transform.Translate(0, point.y - bottomLeft.y, 0);
			}
		}

		// constraints

		public void StopConstraining()
		{
			constrain = false;
		}

		/// <summary>
		/// Stores the bounds and sets zoomMin to the zoom at which the view fits inside them, using
		/// the current Width and Height; at zoom 1 on 4:3 (2048 by 1536) with bounds of 4096 by
		/// 2048, x0 is 0.5 and y0 is 0.75, so zoomMin becomes 0.75. The current zoom is not changed
		/// here.
		/// </summary>
		public void Constrain(Vector3 bottomLeft, Vector3 topRight)
		{
			constrain = true;
			constrainBottomLeft = bottomLeft;
			constrainTopRight = topRight;

			var x = topRight.x - bottomLeft.x;
			var x0 = Width / x;

			var y = topRight.y - bottomLeft.y;
			var y0 = Height / y;

			zoomMin = x0 > y0 ? x0 : y0;
		}

		public Vector3 ConstrainPosition(Vector3 position)
		{
			// Shifts the center so the half-width view lies inside the bounds; with a width of
			// 2048 and a left bound of 0, x 500 becomes 1024. If the view is wider than the
			// bounds, the left edge wins because the right check sits in the else.
			if (position.x - (screenWidth * 0.5f) < constrainBottomLeft.x)
			{
				position.x = constrainBottomLeft.x + (screenWidth * 0.5f);
			}
			else if (position.x + (screenWidth * 0.5f) > constrainTopRight.x)
			{
				position.x = constrainTopRight.x - (screenWidth * 0.5f);
			}

			if (position.y - (screenHeight * 0.5f) < constrainBottomLeft.y)
			{
				position.y = constrainBottomLeft.y + (screenHeight * 0.5f);
			}
			else if (position.y + (screenHeight * 0.5f) > constrainTopRight.y)
			{
				position.y = constrainTopRight.y - (screenHeight * 0.5f);
			}
			return position;
		}

		/// <summary>
		/// Applies the same clamp, but for the view size that the given zoom would produce after
		/// clamping to the zoom limits, without touching the camera.
		/// </summary>
		public Vector3 ConstrainPosition(Vector3 position, float zoom)
		{
			zoom = Mathf.Clamp(zoom, zoomMin, zoomMax);
			var zOrtho = zoom1DefaultOrthographicSize * (1 / zoom);
			var height = zOrtho * 2f;
			var width = height * aspectRatio;

			if (position.x - (width * 0.5f) < constrainBottomLeft.x)
			{
				position.x = constrainBottomLeft.x + (width * 0.5f);
			}
			else if (position.x + (width * 0.5f) > constrainTopRight.x)
			{
				position.x = constrainTopRight.x - (width * 0.5f);
			}

			if (position.y - (height * 0.5f) < constrainBottomLeft.y)
			{
				position.y = constrainBottomLeft.y + (height * 0.5f);
			}
			else if (position.y + (height * 0.5f) > constrainTopRight.y)
			{
				position.y = constrainTopRight.y - (height * 0.5f);
			}
			return position;
		}

		public Vector3 ConstrainBottomLeft
		{
			get { return constrainBottomLeft; }
		}

		public Vector3 ConstrainTopRight
		{
			get { return constrainTopRight; }
		}

		public virtual void SetPosition(Vector3 position)
		{
			if (constrain) position = ConstrainPosition(position);
			// Depth is always kept from the current transform, so only x and y of the argument
			// matter.
			position.z = transform.position.z;
			transform.position = position;
		}

		// move coroutines

		public virtual IEnumerator MoveToWithRealtime(Vector3 toPosition, float duration, Vector3Easing.EaseTypeEnum easingType)
		{
			var easingDelegate = Vector3Easing.EasingFor(easingType);
			// Progress comes from realtimeSinceStartup, so this move keeps running while
			// Time.timeScale is 0, unlike the deltaTime-based moves.
			var fromPosition = Camera.main.transform.position;
			
			if (constrain) toPosition = ConstrainPosition(toPosition);

			var startTime = Time.realtimeSinceStartup;

			var time = 0f;
			while (time < 1f)
			{
				// Elapsed time over duration is clamped to 1, so the last frame is set at exactly
				// t = 1 and the loop ends after it.
				time = Mathf.Clamp01((Time.realtimeSinceStartup - startTime) / duration);
				SetPosition(easingDelegate(fromPosition, toPosition, time));
				yield return null;
			}
		}

		/// <summary>
		/// The target is not clamped up front here, but SetPosition still applies the constraint on
		/// every frame while constrain is true.
		/// </summary>
		public virtual IEnumerator MoveToWithoutConstraint(Vector3 toPosition, float duration, Vector3Easing.EaseTypeEnum easingType)
		{
			var easingDelegate = Vector3Easing.EasingFor(easingType);
			var fromPosition = Camera.main.transform.position;
		
			var time = 0f;
			
			while (time < 1.0f)
			{
				time = Mathf.Clamp01(time + ( Time.deltaTime / duration ));
				SetPosition(easingDelegate(fromPosition, toPosition, time));
				yield return null;
			}
		}
		
		public virtual IEnumerator MoveTo(Vector3 toPosition, float duration, Vector3Easing.EaseTypeEnum easingType)
		{
			var easingDelegate = Vector3Easing.EasingFor(easingType);
			var fromPosition = Camera.main.transform.position;
			
			// Clamping the target first makes the eased path end at a position that SetPosition
			// will accept.
			if (constrain) toPosition = ConstrainPosition(toPosition);

			var time = 0f;
			while (time < 1f)
			{
				// Accumulates Time.deltaTime, so this move halts while Time.timeScale is 0.
				time = Mathf.Clamp01(time + (Time.deltaTime / duration));
				SetPosition(easingDelegate(fromPosition, toPosition, time));
				yield return null;
			}
		}

		public virtual IEnumerator MoveTo(Vector3 toPosition, float duration)
		{
			return MoveTo(toPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad);
		}

		public virtual IEnumerator MoveTo(Vector3 toPosition, 
			float distancePerSecond, 
			Vector3Easing.EaseTypeEnum easingType,
			float delayDuration, 
			bool automaticallyReturn)
		{
			var startPosition = transform.position;
			
			if (constrain) toPosition = ConstrainPosition(toPosition);

			// Duration is the x-y distance over the speed; an offset of (300, 400) at 250 units
			// per second gives 500 / 250 = 2 seconds, and the return trip uses the same duration.
			var offset = toPosition - startPosition;
			offset.z = 0;
			var distance = offset.magnitude;
			var duration = distance / distancePerSecond;
			
			yield return StartCoroutine(MoveTo(toPosition, duration, easingType));
			
			if (delayDuration > 0f)
			{
				yield return new WaitForSeconds(delayDuration);
			}

			if (automaticallyReturn)
			{
				// Returns to the position held before the first move, and this target is clamped
				// again inside MoveTo.
				yield return StartCoroutine(MoveTo(startPosition, duration, easingType));
			}
		}

		public virtual IEnumerator MovePath(Vector3[] path, float duration, FloatEasing.EaseTypeEnum easingType)
		{
			var easingDelegate = FloatEasing.EasingFor(easingType);
		
			var time = 0f;
			
			while (time < 1.0f)
			{
				time = Mathf.Clamp01(time + ( Time.deltaTime / duration ));
				// The easing shapes the 0 to 1 progress along the whole path, not each segment of
				// it.
				var adjustedTime = easingDelegate(0f, 1f, time);
				SetPosition(Vector3Easing.InterpolatePath(path, adjustedTime));
				yield return null;
			}
		}

		public virtual IEnumerator ZoomTo(float toZoom, float duration, FloatEasing.EaseTypeEnum easingType)
		{
			var easingDelegate = FloatEasing.EasingFor(easingType);
			var fromZoom = Zoom;
		
			var time = 0f;
			
			while (time < 1.0f)
			{
				time = Mathf.Clamp01(time + ( Time.deltaTime / duration ));
				// Goes through the Zoom setter, so every step is clamped to the zoom limits and
				// reapplies the constraint.
				Zoom = easingDelegate(fromZoom, toZoom, time);
				yield return null;
			}
		}

		public virtual void SetRotation(float z)
		{
			Camera.main.transform.eulerAngles = new Vector3(0, 0, z);
		}

		// zoom
		
		public float Zoom
		{
			get { return zoom; }
			set
			{
				// The equality test runs before clamping, so a value equal to the current zoom
				// returns early even if the limits have since changed.
				if (zoom == value) return;
			
				if (value > zoomMax) value = zoomMax;
				if (value < zoomMin) value = zoomMin;
			
				zoom = value;
				
				// Orthographic size is inversely proportional to zoom; a base of 576 at zoom 2
				// gives 288, which halves the visible width and height.
				var zOrtho = zoom1DefaultOrthographicSize * (1 / zoom);
				camera.orthographicSize = zOrtho;
				
				screenHeight = zOrtho * 2f;
				screenWidth = screenHeight * aspectRatio;

				// Reclamps the current position, because a lower zoom shows more of the world and
				// can push the view past the bounds.
				if (constrain) SetPosition(transform.camera.transform.position);
			}
		}
	}
}
