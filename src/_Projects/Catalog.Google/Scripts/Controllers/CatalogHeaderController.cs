/*
 * Shows the focused product's details in the catalog header and handles touches on the header's
 * buttons. Display swaps the shown product in three steps: it slides the details panel off to the
 * left, fills in icon, title, description, badges and video button, then bounces the panel back to
 * its rest position. Each call to Display increments changingIndex, and the animation loops of an
 * older call stop as soon as a newer call starts, so only the latest call animates. Touches go to
 * closing the level, Catalog.OpenProduct, Catalog.PlayVideo or the version label; all are ignored
 * while IsEnabled is false. Start wobbles the close button without end.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.catalog
{
    public class CatalogHeaderController : MonoBehaviour
    {
        public CatalogController    Catalog = null;
        public Transform            DetailsTransform = null;
        public Transform            IconTransform = null;
        public TextMesh             TitleText = null;
        public TextMesh             DescriptionText = null;
        public Collider             MoreButtonCollider = null;
        public Collider             VideoButtonCollider = null;
        public Collider             CloseButtonCollider = null;
        public Collider             LogoCollider = null;
        public CatalogVideoController Video = null;
        public GameObject           BadgeComingSoon = null;
        public GameObject           BadgeOnSale = null;
        public GameObject           BadgeNew = null;
        public GameObject           BadgeUpdated = null;
        public TextMesh             VersionText = null;

        /// <summary>
        /// Assigned only at the end of Display, so Product still returns the previous product while
        /// the panel is animating.
        /// </summary>
        private Product             product = null;
        /// <summary>
        /// Generation counter for Display. A running animation compares its captured value against
        /// this field to find out whether a newer Display call has started.
        /// </summary>
        private int                 changingIndex = 0;
        /// <summary>
        /// Read once in Awake. The video button is only offered when the network reachability is
        /// ReachableViaLocalAreaNetwork.
        /// </summary>
        private bool                allowVideo = false;
        private bool                isEnabled = true;
        /// <summary>
        /// The panel's rest position, captured in Awake. Display's bounce-back targets are offsets
        /// from it.
        /// </summary>
        private Vector3             detailsDefaultPosition = Vector3.zero;

        private void loadLevel(string levelName)
        {
            Application.LoadLevel(levelName);
        }

        private void Awake()
        {
            allowVideo = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;

            detailsDefaultPosition = DetailsTransform.position;
            Video.gameObject.SetActive(false);

            if (CatalogManager.Catalog != null)
            {
                // The version label is only set when a catalog exists at Awake; Version 12 shows
                // "v12".
                VersionText.text = string.Format("v{0}", CatalogManager.Catalog.Version);
            }
        }

        public Product Product
        {
            get
            {
                return product;
            }
        }
        
        private void OnEnable()
        {
            TouchManager.OnTouchStarted += OnTouchStarted;
            TouchManager.OnBackButton += OnBackButton;
        }

        private void OnDisable()
        {
            TouchManager.OnTouchStarted -= OnTouchStarted;
            TouchManager.OnBackButton -= OnBackButton;
        }

        /// <summary>
        /// Rotates the close button to -10 and then to 10 degrees, half a second each way, for as
        /// long as the coroutine runs.
        /// </summary>
        private IEnumerator Start()
        {
            Transform closeButtonTransform = CloseButtonCollider.transform;

            while (true)
            {
                yield return StartCoroutine(FloatEasing.RotateTo(closeButtonTransform, -10.0f, 0.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad, null));
                yield return StartCoroutine(FloatEasing.RotateTo(closeButtonTransform, 10.0f, 0.5f, FloatEasing.EaseTypeEnum.EaseInOutQuad, null));
            }
        }

        /// <summary>
        /// Unlike touches, the back button is handled even while IsEnabled is false.
        /// </summary>
        private void OnBackButton()
        {
            this.audio.Play();
            loadLevel(CatalogController.ReturnLevelName);
        }
        
        private void OnTouchStarted(TouchManagerTouch touch)
        {
            // IsEnabled is cleared by CatalogController while a video or the kid lock is showing.
            if (!isEnabled) return;

            // Checked in order, and each hit returns, so one touch triggers at most one button.
            if (TouchManager.HitsCollider(touch, CloseButtonCollider))
            {
                if (CatalogController.ReturnLevelName != null)
                {
                    this.audio.Play();
                    loadLevel(CatalogController.ReturnLevelName);
                }
                return;
            }
            
            if (TouchManager.HitsCollider(touch, MoreButtonCollider))
            {
                this.audio.Play();
                StartCoroutine(Catalog.OpenProduct());
                return;
            }

            if (TouchManager.HitsCollider(touch, VideoButtonCollider))
            {
                this.audio.Play();
                StartCoroutine(playVideo());
                return;
            }

            if (TouchManager.HitsCollider(touch, LogoCollider))
            {
                // Touching the logo toggles the version label's visibility.
                VersionText.renderer.enabled = !VersionText.renderer.enabled;
                return;
            }
        }

        /// <summary>
        /// Measures wall-clock time across playback with realtimeSinceStartup. If playback ran over
        /// 10 seconds, it pulses the More button three times (to 1.1 and then 0.9, 0.25 s each) and
        /// then returns it to scale 1, 1.75 s in all.
        /// </summary>
        private IEnumerator playVideo()
        {
            float elapsedPlayTime = 0.0f;
            float elapsedStartTime = Time.realtimeSinceStartup;

            // The video grows from a point 100 units in front of the video button, on the negative
            // z side.
            Vector3 originationPosition = VideoButtonCollider.transform.position + new Vector3(0.0f, 0.0f, -100.0f);
            yield return StartCoroutine (this.Catalog.PlayVideo(originationPosition, product.VideoUrl));

            elapsedPlayTime = Time.realtimeSinceStartup - elapsedStartTime;

            if (elapsedPlayTime > 10.0f)
            {
                // give buy hint
                for (int count=0; count<3; count++)
                {
                    yield return StartCoroutine(Vector3Easing.ScaleTo(MoreButtonCollider.transform, new Vector3(1.1f, 1.1f, 1.1f), 0.25f, Vector3Easing.EaseTypeEnum.EaseInOutQuad, null));
                    yield return StartCoroutine(Vector3Easing.ScaleTo(MoreButtonCollider.transform, new Vector3(0.9f, 0.9f, 0.9f), 0.25f, Vector3Easing.EaseTypeEnum.EaseInOutQuad, null));
                }
                yield return StartCoroutine(Vector3Easing.ScaleTo(MoreButtonCollider.transform, Vector3.one, 0.25f, Vector3Easing.EaseTypeEnum.EaseInOutQuad, null));
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
            }
        }

        /// <summary>
        /// Stops at once for a null controller or for a product whose Id matches the one shown. Any
        /// later call bumps changingIndex, which ends this call's remaining loops early. The
        /// interrupted call still writes its product's details and assigns product.
        /// </summary>
        public IEnumerator Display(CatalogProductController productController, bool instantly)
        {
            if (productController == null) yield break;
            if (product != null && product.Id == productController.Product.Id) yield break;

            ++changingIndex;
            int currentIndex = changingIndex;

            Vector3 startPosition = DetailsTransform.position;
            Vector3 endPosition = startPosition;
            // The slide-out target is x = -2048, off the left edge; y and z are kept.
            endPosition.x = -2048.0f;

            if (!instantly && currentIndex == changingIndex)
            {
                float time = 0.0f;
                while(time < 1.0f && currentIndex == changingIndex)
                {
                    // Adding deltaTime / 0.25 each frame makes this phase last 0.25 s. Clamp01
                    // makes the last step land exactly on 1.
                    time = Mathf.Clamp01(time + (Time.deltaTime / 0.25f));
                    DetailsTransform.position = Vector3Easing.easeInQuad(startPosition, endPosition, time);
                    yield return null;
                }
            }

            IconTransform.renderer.material.mainTexture = productController.IconTexture;
            TitleText.text = productController.Product.Title;
            WrapText(DescriptionText, 1050.0f, productController.Product.Description);
            BadgeComingSoon.SetActive(productController.Product.Promotion == PromotionEnum.ComingSoon);
            BadgeOnSale.SetActive(productController.Product.Promotion == PromotionEnum.OnSale);
            BadgeNew.SetActive(productController.Product.Promotion == PromotionEnum.New);
            BadgeUpdated.SetActive(productController.Product.Promotion == PromotionEnum.Updated);
            // The video button appears only when the product has a video URL and the network
            // allowed video at Awake.
            VideoButtonCollider.gameObject.SetActive(productController.Product.VideoUrl != null && allowVideo);

            // The bounce-back has three steps: ease out to 30 right of rest over 0.25 s, swing to
            // 15 left over 0.1 s, then settle at rest over 0.05 s.
            if (!instantly && currentIndex == changingIndex)
            {
                Vector3 extendEndPosition = detailsDefaultPosition + new Vector3(30.0f, 0.0f, 0.0f);

                float time = 0.0f;
                while(time < 1.0f && currentIndex == changingIndex)
                {
                    time = Mathf.Clamp01(time + (Time.deltaTime / 0.25f));
                    DetailsTransform.position = Vector3Easing.easeOutQuad(endPosition, extendEndPosition, time);
                    yield return null;
                }

                extendEndPosition = detailsDefaultPosition + new Vector3(-15.0f, 0.0f, 0.0f);
                // Each step starts from where the panel actually is, so a phase cut short does not
                // make it jump.
                Vector3 previousPosition = DetailsTransform.position;

                time = 0.0f;
                while(time < 1.0f && currentIndex == changingIndex)
                {
                    time = Mathf.Clamp01(time + (Time.deltaTime / 0.1f));
                    DetailsTransform.position = Vector3Easing.easeInOutQuad(previousPosition, extendEndPosition, time);
                    yield return null;
                }

                previousPosition = DetailsTransform.position;

                time = 0.0f;
                while(time < 1.0f && currentIndex == changingIndex)
                {
                    time = Mathf.Clamp01(time + (Time.deltaTime / 0.05f));
                    DetailsTransform.position = Vector3Easing.easeInOutQuad(previousPosition, detailsDefaultPosition, time);
                    yield return null;
                }
            }

            product = productController.Product;
        }

        /// <summary>
        /// Wraps greedily by measuring rendered width on the TextMesh itself. Each word is tried
        /// after a space; if the text then gets wider than maxWidth, a newline goes before the word
        /// instead. With words "a b c", where "a b" fits and "a b c" does not, the result is "a
        /// b\nc". A word too wide on its own keeps the measured width above maxWidth, so every
        /// later word starts a new line.
        /// </summary>
        public static void WrapText(TextMesh textMesh, float maxWidth, string text)
        {
            StringBuilder sb = new StringBuilder();
            string[] words = text.Split(new char[] {' '});
            for (int i=0; i<words.Length; i++)
            {
                string append = i > 0 ? " " : string.Empty;
                string addedText = sb.ToString() + append + words[i];
                // The TextMesh holds trial text during the loop and only gets the final wrapped
                // string at the end.
                textMesh.text = addedText;

                if (textMesh.renderer.bounds.size.x > maxWidth)
                {
                    sb.Append("\n");
                }
                else
                {
                    sb.Append(append);
                }

                sb.Append(words[i]);
            }

            textMesh.text = sb.ToString();
        }
    }
}
