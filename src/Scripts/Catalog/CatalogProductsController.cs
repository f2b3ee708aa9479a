/*
 * Lays out catalog product tiles in a grid under this transform and lets the player drag the grid
 * vertically or tap a tile. Add creates tiles without placing them. Arrange places them, and when
 * the grid would run past the camera's bottom edge it switches to a narrower four-column layout
 * with a scroll range from positionMin to positionMax. Dragging the grid does not move it
 * directly; it sets ScrollBar.ScrollPercent, while this class's own ScrollPercent is what moves
 * the grid. A drag here and a drag of the scroll bar dot exclude each other through their
 * IsDragging checks.
 */
using UnityEngine;
using System.Collections.Generic;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.catalog
{
    public class CatalogProductsController : MonoBehaviour
    {
        private const int kColumnCountScrolling = 4;
        private const int kColumnCountNonScrolling = 5;
        private const float kSpacingY = 425f;

        private bool isEnabled = true;
        private List<CatalogProductController> productList = new List<CatalogProductController>();

        public Collider ProductsCollider;
        public CatalogScrollBarController ScrollBar;
        public CatalogHeaderController Header;

        public GameObject ProductPrefab;

        private bool canScroll;
        private float scrollPercent;

        private Vector3 positionMin = Vector3.zero;
        private Vector3 positionMax = Vector3.zero;

        private CameraController cameraController;

        private bool isDragging;
        private int dragTouchId;
        private Vector3 dragStartPosition = Vector3.zero;

        private void Awake()
        {
            cameraController = Camera.main.GetComponent<CameraController>();
            cameraController.InitializeCamera();

            // The starting position is the top end of the scroll range; both ends stay equal until
            // Arrange sets positionMax.
            positionMin = transform.position;
            positionMax = transform.position;
        }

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

        /// <summary>
        /// Disabling also ends any drag in progress, so the later release of that touch is ignored.
        /// </summary>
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

        public bool CanScroll
        {
            get { return canScroll; }
        }

        public float ScrollPercent
        {
            get { return scrollPercent; }
            set
            {
                // Clamped to 0..1: 0 puts the grid at positionMin, showing the first row, and 1
                // lifts it by the full scroll distance.
                scrollPercent = Mathf.Clamp01(value);

                transform.position = Vector3.Lerp(positionMin, positionMax, scrollPercent);
            }
        }

        /// <summary>
        /// Only destroys the tiles and empties the list; the scroll range keeps its last arranged
        /// values until Arrange runs again.
        /// </summary>
        public void Clear()
        {
            foreach (CatalogProductController product in productList)
            {
                Destroy(product.gameObject);
            }

            productList.Clear();
        }

        /// <summary>
        /// Tiles are only parented here; call Arrange after adding them so they get grid positions.
        /// </summary>
        public CatalogProductController Add(Product product)
        {
            Texture iconTexture = CatalogManager.LoadProductIconTexture(product.Id);

            GameObject productObject = Instantiate(ProductPrefab) as GameObject;
            productObject.name = ProductPrefab.name;
            productObject.SetActive(true);
            productObject.transform.parent = transform;

            CatalogProductController productController = productObject.GetComponent<CatalogProductController>();
            productController.IconTexture = iconTexture;
            productController.Product = product;

            productList.Add(productController);

            return productController;
        }

        public void Arrange()
        {
            arrange(false);
        }

        /// <summary>
        /// Width runs from this object's x to the camera's right edge, minus 200 when scrolling.
        /// With 1500 units and five columns, each column is 300 wide, the first tile sits at x 150,
        /// and tile 7 (column 2, row 1) lands at (750, -637.5).
        /// </summary>
        public void arrange(bool forceScroll)
        {
            canScroll = forceScroll;

            float width = cameraController.TopRight.x - transform.position.x;

            if (canScroll)
            {
                width = width - 200;
            }

            int columnCount = (canScroll) ? kColumnCountScrolling : kColumnCountNonScrolling;
            int lastRow = 0;

            float horizontalSpacingPerProduct = width/columnCount;

            Vector3 position = new Vector3(horizontalSpacingPerProduct*0.5f, -212.5f, 0f);

            for (int i = 0; i < productList.Count; i++)
            {
                int column = i%columnCount;
                int row = i/columnCount;
                lastRow = row;

                Vector3 productPosition = position + new Vector3(column*horizontalSpacingPerProduct, row*-kSpacingY, 0f);
                productList[i].transform.localPosition = productPosition;
            }

            // This is the bottom of the last row, measured from positionMin: lastRow rows of 425
            // plus 488.75 below it.
            Vector3 maxPosition = (positionMin + new Vector3(0f, lastRow * -kSpacingY - 488.75f));

            if (!forceScroll)
            {
                // The recursive call passes forceScroll true, which skips this check, so it
                // happens at most once.
                if (maxPosition.y < cameraController.BottomRight.y)
                {
                    arrange(true);
                    return;
                }
            }

            positionMax = positionMin;

            // E.g. with positionMin.y 0 and lastRow 3, maxPosition.y is -1763.75; with the
            // camera's bottom edge at -1000 the distance is 763.75, so positionMax.y becomes
            // 763.75.
            float scrollDistance = Mathf.Abs(cameraController.BottomRight.y - maxPosition.y);

            if (canScroll)
            {
                positionMax = positionMin + new Vector3(0f, scrollDistance, 0f);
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

            // Touches on the scroll bar dot are left to the scroll bar.
            if (TouchManager.HitsCollider(touch, ScrollBar.DotSprite.collider))
            {
                return;
            }

            if (ScrollBar.IsDragging)
            {
                return;
            }

            bool isCollidingWithProducts = TouchManager.HitsCollider(touch, ProductsCollider);

            if (isCollidingWithProducts)
            {
                isDragging = true;
                dragTouchId = touch.id;

                // The grid's position when the touch starts is the base that OnTouchMoved offsets.
                dragStartPosition = transform.position;
            }
        }

        private void OnTouchMoved(TouchManagerTouch touch)
        {
            if (isDragging && dragTouchId == touch.id && canScroll)
            {
                // The offset is measured from where the touch started. With a range of 0 to
                // 763.75, a 200-unit upward drag gives y 200 and a percent of about 0.26.
                Vector3 dragDelta = touch.lastPosition - touch.startPosition;

                Vector3 position = dragStartPosition;
                position.y = Mathf.Clamp(position.y + dragDelta.y, positionMin.y, positionMax.y);

                ScrollBar.ScrollPercent = Mathf.InverseLerp(positionMin.y, positionMax.y, position.y);
            }
        }

        private void OnTouchEnded(TouchManagerTouch touch)
        {
            if (isDragging && dragTouchId == touch.id)
            {
                float distance = (touch.lastPosition - touch.startPosition).magnitude;

                // Movement under 100 units counts as a tap, and a tile that is already in the
                // header is not shown again.
                if (distance < 100f)
                {
                    bool isCollidingWithProducts = TouchManager.HitsCollider(touch, ProductsCollider);

                    if (isCollidingWithProducts)
                    {
                        foreach (CatalogProductController product in productList)
                        {
                            if (TouchManager.HitsCollider(touch, product.collider) && product.Product.Id != Header.Product.Id)
                            {
                                audio.Play();
                                StartCoroutine(Header.Display(product, false));
                            }
                        }
                    }
                }

                // The drag ends on this touch's release, whether it was a tap or a drag.
                isDragging = false;
            }
        }

        /// <summary>
        /// Only tiles with a matching Id get the reloaded icon; if the load returns null, the
        /// current icon stays.
        /// </summary>
        public void UpdateIcon(Product product)
        {
            foreach (CatalogProductController productController in productList)
            {
                if (productController.Product.Id == product.Id)
                {
                    Texture iconTexture = CatalogManager.LoadProductIconTexture(product.Id);

                    if (iconTexture != null)
                    {
                        productController.IconTexture = iconTexture;
                    }
                }
            }
        }
    }
}
