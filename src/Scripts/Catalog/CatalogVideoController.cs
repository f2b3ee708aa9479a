/*
 * Sizes a video player and close button from the main camera, slides a bottom panel in and out,
 * and plays a video full screen. panelShow and panelHide share panelShowIndex: each call
 * increments it, so a newer animation stops an older one mid-way, and only the most recent hide
 * deactivates the panel. Awake must run first, because it fetches the CameraController that both
 * animations read.
 */
using System.Collections;
using UnityEngine;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.catalog
{
    public class CatalogVideoController : MonoBehaviour
    {
        private const float kVideoStartTimeout = 5f;
        private const float kVideoPlayTimeout = 180f;
     
		public CatalogController Catalog;
		public Transform Player;

        public Collider PlayButtonCollider;
        public Collider CloseButtonCollider;
        public Transform Loading;

        public Transform Panel;
        public Collider MoreButtonCollider;

		private CameraController cameraController;
		private bool isPlaying;
        private int panelShowIndex;
        private bool isEnabled = true;

        private void Awake()
        {
			cameraController = Camera.main.GetComponent<CameraController>();
			cameraController.InitializeCamera();

            Panel.gameObject.SetActive(false);

            // Sets y to half the camera height minus 63. For example, Height 1536 gives y = 705,
            // with x fixed at 949 and z at -10.
            Vector3 closeButtonPosition = new Vector3(949f, cameraController.Height * 0.5f - 63f, -10f);
            CloseButtonCollider.transform.localPosition = closeButtonPosition;

            // The aspect ratio comes from the scale set in the scene, so the player fills the
            // camera height and keeps its proportions. For example, a 16x9 scale with Height 1080
            // becomes 1920x1080.
            float playerAspect = Player.localScale.x / Player.localScale.y;

            float playerHeight = cameraController.Height;
            float playerWidth = playerHeight * playerAspect;

            Player.localScale = new Vector3(playerWidth, playerHeight, 1f);
        }

        public IEnumerator panelShow()
        {
            // A hidden panel is first placed 93 units below BottomCenter. It then rises 186 units
            // to its end position, 93 units above BottomCenter.
            if (!Panel.gameObject.activeInHierarchy)
            {
                Panel.gameObject.SetActive(true);

                Vector3 position = cameraController.BottomCenter;
                position.y -= 93f;
                position.z = Panel.transform.position.z;

                Panel.position = position;
            }

            // The fresh index lets any later panelShow or panelHide call end this loop, because
            // the while condition fails once panelShowIndex changes.
            panelShowIndex++;
            int currentIndex = panelShowIndex;

            Vector3 endPosition = cameraController.BottomCenter;
            endPosition.y += 93f;
            endPosition.z = Panel.transform.position.z;

            Vector3 startPosition = Panel.position;

            float time = 0f;

            while (time < 1f && currentIndex == panelShowIndex)
            {
                // Dividing by 0.5 makes the slide last about half a second. Clamp01 holds time at
                // exactly 1 on the last step, so the panel lands on endPosition.
                time = Mathf.Clamp01(time + Time.deltaTime/0.5f);
                Panel.position = Vector3Easing.easeOutQuad(startPosition, endPosition, time);

                yield return null;
            }
        }

        public IEnumerator panelHide()
        {
            panelShowIndex++;
            int currentIndex = panelShowIndex;

            Vector3 startPosition = Panel.position;
            Vector3 endPosition = cameraController.BottomCenter;
            // Unlike the show target, the hide target's y is absolute (-186) and not an offset
            // from BottomCenter.
            endPosition.y = -186f;
            endPosition.z = Panel.position.z;

            float time = 0f;

            while (time < 1f && currentIndex == panelShowIndex)
            {
                time = Mathf.Clamp01(time + Time.deltaTime / 0.5f);
                Panel.position = Vector3Easing.easeInQuad(startPosition, endPosition, time);

                yield return null;
            }

            // If panelShow started while this slide was running, the panel stays active.
            if (currentIndex == panelShowIndex)
            {
                Panel.gameObject.SetActive(false);
            }
        }

	    public IEnumerator Play(Vector3 originationPosition, string videoUrl)
		{
			originationPosition.z = transform.position.z;

			isPlaying = true;

			// isPlaying stays true across the three end-of-frame waits that follow the movie call.
			Handheld.PlayFullScreenMovie(videoUrl);
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			isPlaying = false;
		}
    }
}
