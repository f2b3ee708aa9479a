/*
 * Holds one catalog entry's identifiers, links, promotion tag and per-language title and
 * description text. Title and Description read Localization.LanguageCode on every access, then try
 * the default language, and finally return null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.galbevex.toolkit.catalog
{
    public class Product
    {
        private const string kDefaultLanguage = "en";

        public string Id;

        public string InstallCode;
        public string InstallUrl;
        public string IconUrl;
        public string VideoUrl;
        public string Url;

        /// <summary>
        /// Starts at -1 until a value is assigned.
        /// </summary>
        public int IconVersion = -1;

        public PromotionEnum Promotion;

        /// <summary>
        /// Keyed by language code. The default string comparer makes lookups case-sensitive.
        /// </summary>
        public Dictionary<string, string> TitleLocalizations = new Dictionary<string, string>();
        public Dictionary<string, string> DescriptionLocalizations = new Dictionary<string, string>();

        public string Title
        {
            get
            {
                string languageCode = Localization.LanguageCode;

                if (TitleLocalizations.ContainsKey(languageCode))
                {
                    return TitleLocalizations[languageCode];
                }

                // The languageCode check avoids a second lookup when the current language is
                // already the default. For example, with "fr" set and only an "en" entry, the
                // English text is returned.
                if (languageCode != kDefaultLanguage && TitleLocalizations.ContainsKey(kDefaultLanguage))
                {
                    return TitleLocalizations[kDefaultLanguage];
                }

                // Callers must handle null when neither the current nor the default language has
                // an entry.
                return null;
            }
        }

        public string Description
        {
            get
            {
                string languageCode = Localization.LanguageCode;

                // Same lookup and fallback as Title, applied to DescriptionLocalizations.
                if (DescriptionLocalizations.ContainsKey(languageCode))
                {
                    return DescriptionLocalizations[languageCode];
                }

                if (languageCode != kDefaultLanguage && DescriptionLocalizations.ContainsKey(kDefaultLanguage))
                {
                    return DescriptionLocalizations[kDefaultLanguage];
                }

                return null;
            }
        }

        public float Price = -1f;
    }
}
