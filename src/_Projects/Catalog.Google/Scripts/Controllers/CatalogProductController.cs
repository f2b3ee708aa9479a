/*
 * Drives one product tile. Setting Product fills the tile's two-line title and turns on the one
 * badge that matches the product's promotion. IconTexture reads and writes the icon material's
 * texture, which Display in the header copies to show the same icon.
 */
using UnityEngine;

namespace com.galbevex.toolkit.catalog
{
    public class CatalogProductController : MonoBehaviour
    {
        private const float     kMaxTitleWidth = 350.0f;
    
        public Transform        IconTransform = null;
        public TextMesh         TitleText1 = null;
        public TextMesh         TitleText2 = null;

        public GameObject       BadgeComingSoon = null;
        public GameObject       BadgeOnSale = null;
        public GameObject       BadgeUpdated = null;
        public GameObject       BadgeNew = null;

        private Product         product = null;

        private string          title = null;
        private PromotionEnum   promotion = PromotionEnum.None;

        /// <summary>
        /// The setter reads value.Title and value.Promotion, so it needs a non-null product. A null
        /// title is handled by the Title setter.
        /// </summary>
        public Product Product
        {
            get { return product; }
            set
            {
                product = value;
                Title = product.Title;
                Promotion = product.Promotion;
            }
        }

        public Texture IconTexture
        {
            get
            {
                return IconTransform.renderer.material.mainTexture;
            }
            set
            {
                IconTransform.renderer.material.mainTexture = value;
            }
        }

        /// <summary>
        /// Each badge is tied to one promotion, so at most one shows; None turns all four off.
        /// </summary>
        private PromotionEnum Promotion
        {
            get { return promotion; }
            set
            {
                promotion = value;
                BadgeComingSoon.SetActive(promotion == PromotionEnum.ComingSoon);
                BadgeOnSale.SetActive(promotion == PromotionEnum.OnSale);
                BadgeUpdated.SetActive(promotion == PromotionEnum.Updated);
                BadgeNew.SetActive(promotion == PromotionEnum.New);
            }
        }

        private string Title
        {
            get { return title; }
            set
            {
                title = value;
                // Both lines are cleared first, so a title that fits on one line leaves no old
                // text on the second.
                TitleText1.text = null;
                TitleText1.richText = true;
                TitleText2.text = null;
                TitleText2.richText = true;

                if (title == null) return;

                // Wraps at most once. Words go on TitleText1 until one would push it past 350
                // units; that word and every later one go on TitleText2, which is never measured.
                // With "Big Red Fire Truck", where "Big Red Fire" is too wide, line one gets "Big
                // Red" and line two "Fire Truck". If the first word alone is too wide, line one
                // ends up empty.
                bool fillingSecondLine = false;
                TextMesh textMesh = TitleText1;
                string addedText = string.Empty;
                string[] titleWords = title.Split(new char[] {' '});
                for (int i=0; i<titleWords.Length; i++)
                {
                    string append = addedText.Length > 0 ? " " : string.Empty;
                    string singleText = addedText + append + titleWords[i];
                    textMesh.text = singleText;

                    if (textMesh.renderer.bounds.size.x > kMaxTitleWidth && !fillingSecondLine)
                    {
                        textMesh.richText = true;
                        // Restores the first line without the word that overflowed. That word then
                        // starts the second line without a leading space.
                        textMesh.text = addedText;
                        textMesh = TitleText2;
                        addedText = string.Empty;
                        fillingSecondLine = true;
                    }
                    else
                    {
                        addedText += append;
                    }

                    addedText += titleWords[i];
                    textMesh.text = addedText;
                }
            }
        }
    }
}
