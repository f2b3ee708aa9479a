/*
 * Runs the catalog screen. Awake localizes the header and product labels, fits the camera to a
 * 2048x1536 area, places and sizes the scroll bar beside the product list, and then builds the
 * list from CatalogManager.Catalog. While the controller is enabled, it follows scroll-bar and
 * catalog events: a catalog change rebuilds the whole list, and a product change refreshes one
 * icon. Video playback and product opening run as coroutines that switch off header, product and
 * scroll-bar input while they run. isKidLocked lets OpenProduct keep input off even if a video
 * finishes while the kid lock is showing.
 */
using UnityEngine;
using System.Collections;
using com.galbevex.toolkit.common;
using com.galbevex.toolkit.kidlock;

namespace com.galbevex.toolkit.catalog
{
    public class CatalogController : MonoBehaviour
    {
        /// <summary>
        /// Used two ways: as the inset from the screen's top-right corner, and as the gap left at
        /// each end of the scroll bar.
        /// </summary>
        public const float kScrollBarMargin = 100.0f;

        /// <summary>
        /// Static, so the value outlives scene loads. The header loads the level named here on its
        /// close button and on the back button.
        /// </summary>
        public static string ReturnLevelName = "Main";

        public CatalogHeaderController  Header = null;
        public CatalogVideoController   Video = null;
        public Transform                ProductsTransform = null;
        public CatalogProductsController Products = null;
        public CatalogScrollBarController ScrollBar = null;
        public KidLockController        KidLock = null;

        private CameraController        cameraController = null;
        private bool                    isKidLocked = false;

        private void Awake()
        {
            Localization.LocalizeGameObject("(catalog)", "Header/Title", new Vector2(6.0f, 6.0f), 1700);
            Localization.LocalizeGameObjectAsIs("Header/ProductDetails/ProductTitle", string.Empty, Color.clear, new Vector2(6.0f, 6.0f), 450);
            Localization.LocalizeGameObjectAsIs("Header/ProductDetails/ProductDescription", string.Empty, Color.clear, new Vector2(3.0f, 3.0f), 450);
            Localization.LocalizeGameObject("(catalog)", "Header/ProductDetails/MoreButton/Text", new Vector2(5.0f, 5.0f), 450);
            Localization.LocalizeGameObject("(catalog)", "Header/ProductDetails/VideoButton/Text", new Vector2(5.0f, 5.0f), 450);

            Localization.LocalizeGameObject("(catalog)", "Header/ProductDetails/BadgeComingSoon/Text1", new Vector2(6.0f, 6.0f), 260);
            Localization.LocalizeGameObject("(catalog)", "Header/ProductDetails/BadgeComingSoon/Text2", new Vector2(6.0f, 6.0f), 260);
            Localization.LocalizeGameObject("(catalog)", "Header/ProductDetails/BadgeOnSale/Text1", new Vector2(7.0f, 7.0f), 150);
            Localization.LocalizeGameObject("(catalog)", "Header/ProductDetails/BadgeOnSale/Text2", new Vector2(7.0f, 7.0f), 220);
            Localization.LocalizeGameObject("(catalog)", "Header/ProductDetails/BadgeOnSale/Text3", new Vector2(4.0f, 4.0f), 290);
            Localization.LocalizeGameObject("(catalog)", "Header/ProductDetails/BadgeNew/Text1", new Vector2(6.0f, 6.0f), 220);
            Localization.LocalizeGameObject("(catalog)", "Header/ProductDetails/BadgeNew/Text2", new Vector2(6.0f, 6.0f), 220);
            Localization.LocalizeGameObject("(catalog)", "Header/ProductDetails/BadgeUpdated/Text", new Vector2(6.0f, 6.0f), 260);

            Localization.LocalizeGameObjectAsIs("(catalog)", "Catalog/Products/Product/Text1", "X", Color.clear, new Vector2(4.0f, 4.0f), 165);
            Localization.LocalizeGameObjectAsIs("(catalog)", "Catalog/Products/Product/Text2", "X", Color.clear, new Vector2(4.0f, 4.0f), 165);
            Localization.LocalizeGameObject("(catalog)", "Catalog/Products/Product/BadgeOnSale/Text", new Vector2(3.0f, 3.0f), 165);
            Localization.LocalizeGameObject("(catalog)", "Catalog/Products/Product/BadgeNew/Text", new Vector2(3.0f, 3.0f), 80);

            // The camera is initialized and constrained before the scroll bar is placed, because
            // the placement below reads cameraController.TopRight and BottomRight.
            cameraController = Camera.main.GetComponent<CameraController>();
            cameraController.InitializeCamera();
            cameraController.Constrain(Vector3.zero, new Vector3(2048f, 1536f, 0f));
            cameraController.SetPosition(cameraController.ConstrainTopRight);

            // The top of the bar sits at the product list's height at the right screen edge, inset
            // by the margin on both axes. With TopRight.x 2048 and product y 1200, it lands at x
            // 1948, y 1100.
            Vector3 scrollBarPosition = new Vector3(cameraController.TopRight.x, ProductsTransform.position.y, this.transform.position.z) + new Vector3(-kScrollBarMargin, -kScrollBarMargin, 0.0f);
            // Spans from the product row down to the screen bottom, less a margin at each end.
            // With product y 1200 and bottom y 0, the length is 1200 - 0 - 200 = 1000, so the bar
            // ends 100 above the bottom.
            float scrollBarLength = ProductsTransform.position.y - cameraController.BottomRight.y - (kScrollBarMargin * 2.0f);
            ScrollBar.transform.position = scrollBarPosition;
            ScrollBar.Length = scrollBarLength;

            this.loadCatalog();
        }

        private void OnEnable()
        {
            // Each subscription is undone in OnDisable, so the static CatalogManager events stop
            // calling this controller once it is disabled.
            ScrollBar.OnScrollChanged += this.ScrollChanged;
            CatalogManager.OnCatalogChanged += this.catalogChanged;
            CatalogManager.OnProductChanged += this.productChanged;
        }

        private void OnDisable()
        {
            ScrollBar.OnScrollChanged -= this.ScrollChanged;
            CatalogManager.OnCatalogChanged -= this.catalogChanged;
            CatalogManager.OnProductChanged -= this.productChanged;
        }

        /// <summary>
        /// Returns the text between the first '&gt;' and the next '&lt;'; "&lt;id&gt;42&lt;/id&gt;"
        /// gives "42". Without a '&gt;' the search starts at index 0. Without a later '&lt;',
        /// Substring gets a length of -1 and throws ArgumentOutOfRangeException.
        /// </summary>
        private string parseXmlValue(string text)
        {
            string value = text;
            int elementStart = value.IndexOf('>');
            value = value.Substring(elementStart + 1);

            int elementEnd = value.IndexOf('<');
            value = value.Substring(0, elementEnd);

            return value;
        }

        private int parseXmlInt(string text)
        {
            string value = parseXmlValue(text);
            int intValue = -1;
            int.TryParse(value, out intValue);
            return intValue;
        }

        private void loadCatalog()
        {
            GameObject catalogProductObject = GameObject.Find("Catalog/Products/Product");
            catalogProductObject.SetActive(false);

            // Input stays off while the list is cleared and rebuilt. It is switched back on at the
            // end even when there is no catalog.
            ScrollBar.IsEnabled = false;
            Products.IsEnabled = false;
            Products.Clear();

            Catalog catalog = CatalogManager.Catalog;
            if (catalog != null)
            {
                // The first product gets focus unless one matches ImpressionProductId. With ids 3,
                // 7, 9 and an impression id of 7, focus goes 3 then 7 and stays on 7; with no
                // match it stays on 3. If several match, the last one wins.
                CatalogProductController productFocusController = null;
                foreach (Product p in catalog.Products)
                {
                    CatalogProductController productController = Products.Add(p);

                    if (productFocusController == null || p.Id == CatalogManager.ImpressionProductId)
                    {
                        productFocusController = productController;
                    }
                }

                Products.Arrange();
                // The scroll bar is only shown when the arranged list is long enough to scroll.
                ScrollBar.gameObject.SetActive(Products.CanScroll);
                // Passes instantly = true so the header swaps details without sliding. Display
                // does nothing if the focused product has the same Id as the one already shown.
                StartCoroutine(Header.Display(productFocusController, true));
            }

            ScrollBar.IsEnabled = true;
            Products.IsEnabled = true;
        }

        private void ScrollChanged(float percent)
        {
            Products.ScrollPercent = percent;
        }

        private void catalogChanged()
        {
            this.loadCatalog();
        }

        private void productChanged(Product product)
        {
            Products.UpdateIcon(product);
        }

        /// <summary>
        /// Turns off all three input sources until Video.Play finishes. They are only turned back
        /// on if the kid lock isn't showing, so OpenProduct stays in control of them.
        /// </summary>
        public IEnumerator PlayVideo(Vector3 originationPosition, string videoUrl)
        {
            Header.IsEnabled = false;
            Products.IsEnabled = false;
            ScrollBar.IsEnabled = false;
            
            yield return StartCoroutine(Video.Play(originationPosition, videoUrl));

            if (!isKidLocked)
            {
                Products.IsEnabled = true;
                Header.IsEnabled = true;
                ScrollBar.IsEnabled = true;
            }
        }

        /// <summary>
        /// Puts the kid lock in front of the product link. The URL of the header's current product
        /// is opened only if the lock reports unlocked after Show finishes; a missing product or
        /// URL opens nothing.
        /// </summary>
        public IEnumerator OpenProduct()
        {
            Header.IsEnabled = false;
            Products.IsEnabled = false;
            ScrollBar.IsEnabled = false;

            // The flag is raised for the whole time Show runs, so a video that ends during this
            // window leaves input off.
            isKidLocked = true;
            yield return StartCoroutine(KidLock.Show(false));
            isKidLocked = false;

            Header.IsEnabled = true;
            Products.IsEnabled = true;
            ScrollBar.IsEnabled = true;

            if (KidLock.IsUnlocked)
            {
                if (Header.Product != null && Header.Product.Url != null)
                {
                    Application.OpenURL(Header.Product.Url);
                }
            }
        }
    }
}
