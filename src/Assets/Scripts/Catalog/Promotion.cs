/*
 * Converts a promotion name string to a PromotionEnum value, and converts a PromotionEnum value to
 * its banner text.
 */
using UnityEngine;

namespace com.galbevex.toolkit.catalog
{
    public static class PromotionEnumExtensions
    {
        public static PromotionEnum PromotionFor(string promotionName)
        {
            if (promotionName == null)
                return PromotionEnum.None;

            // Lowercasing makes the match case-insensitive, so "OnSale" and "ONSALE" both give
            // OnSale. ToLower follows the current culture's rules.
            promotionName = promotionName.ToLower();

            if (promotionName == "comingsoon")
                return PromotionEnum.ComingSoon;
            if (promotionName == "updated")
                return PromotionEnum.Updated;
            if( promotionName == "onsale")
                return PromotionEnum.OnSale;
            if (promotionName == "new")
                return PromotionEnum.New;

            // Any other name, including an empty string, gives None.
            return PromotionEnum.None;
        }

        public static string Text(this PromotionEnum promotion)
        {
            switch (promotion)
            {
                case PromotionEnum.ComingSoon:
                    return "COMING SOON!";
                case PromotionEnum.New:
                    return "NEW APP!";
                case PromotionEnum.OnSale:
                    return "ON SALE!";
                case PromotionEnum.Updated:
                    return "NEW UPDATE!";
                // None, and any value without a case, has no banner text, so callers get null.
                default:
                    return null;
            }
        }
    }
}
