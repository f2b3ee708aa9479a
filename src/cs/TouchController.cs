/*
 * Passes each frame's touches to TouchManager and reports the Escape key, which Unity also raises
 * for the Android back button, through onBackButton.
 */
using UnityEngine;

namespace com.galbevex.toolkit.common
{
	public class TouchController : MonoBehaviour
	{
		private void Awake()
		{
			TouchManager.InitializeCache();

			TouchManager.Clear();
		}

		private void Update()
		{
			foreach (var v in Input.touches)
			{
				switch (v.phase)
				{
				// A new touch is reported the same way as a move, with both its world and screen
				// positions.
				case TouchPhase.Began:
				case TouchPhase.Moved:
					var position = Camera.main.ScreenToWorldPoint(v.position);
					TouchManager.touchMoved(v.fingerId, position, v.position);
					break;
				case TouchPhase.Stationary:
					
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					TouchManager.touchEnded(v.fingerId);
					break;
				}
			}

			if (Input.GetKeyDown(KeyCode.Escape))
			{
				TouchManager.onBackButton();
			}
		}
	}
}
