/*
 * Builds the catalog from its XML text with a line scanner rather than an XML parser. Each trimmed
 * line is matched by its opening tag, so every element must sit on a line of its own. The version
 * and impression frequency are read wherever they appear. Product fields only count between
 * <product> and </product>: the opening tag starts a fresh Product and the closing tag adds it to
 * Products. The private helpers pull a value out of a single line.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

namespace com.galbevex.toolkit.catalog
{
    // The maker's catalog, read from its XML text, one element a line:
    //   <catalog>
    //     <version>3</version>
    //     <frequencyImpression>86400</frequencyImpression>
    //     <product>
    //       <id>BugMazing</id>
    //       <installCode>a</installCode>
    //       <title language="en">Bug Mazing</title>
    //       <description language="en">...</description>
    //       ... installUrl, iconUrl, iconVersion, videoUrl, url, promotion, price
    //     </product>
    //   </catalog>
    public class Catalog
    {
        /// <summary>
        /// Stays -1 when the text has no version line.
        /// </summary>
        public int Version = -1;
        public int FrequencyImpression = 0;  // seconds between impressions
        public List<Product> Products = new List<Product>();

        public Catalog(string xml)
        {
            Product product = null;

            // Trim also strips the carriage return that CRLF line endings leave before each '\n'.
            foreach (string rawLine in xml.Split('\n'))
            {
                string line = rawLine.Trim();

                if (line.StartsWith("<version>"))
                    Version = parseXmlInt(line);
                else if (line.StartsWith("<frequencyImpression>"))
                    FrequencyImpression = parseXmlInt(line);
                else if (line.StartsWith("<product>"))
                    product = new Product();
                else if (line.StartsWith("</product>") && product != null)
                {
                    Products.Add(product);
                    // Lines after this and before the next <product> are ignored. A product that
                    // is never closed is never added, and a second <product> replaces an unclosed
                    // one.
                    product = null;
                }
                else if (product == null)
                    continue;
                else if (line.StartsWith("<id>"))
                    product.Id = parseXmlValue(line);
                else if (line.StartsWith("<installCode>"))
                    product.InstallCode = parseXmlValue(line);
                else if (line.StartsWith("<installUrl>"))
                    product.InstallUrl = parseXmlValue(line);
                else if (line.StartsWith("<iconUrl>"))
                    product.IconUrl = parseXmlValue(line);
                else if (line.StartsWith("<iconVersion>"))
                    product.IconVersion = parseXmlInt(line);
                else if (line.StartsWith("<videoUrl>"))
                    product.VideoUrl = parseXmlValue(line);
                else if (line.StartsWith("<url>"))
                    product.Url = parseXmlValue(line);
                else if (line.StartsWith("<promotion>"))
                    product.Promotion = PromotionEnumExtensions.PromotionFor(parseXmlValue(line));
                else if (line.StartsWith("<price>"))
                    float.TryParse(parseXmlValue(line), NumberStyles.Float, CultureInfo.InvariantCulture, out product.Price);
                else if (line.StartsWith("<title "))
                    product.TitleLocalizations[parseXmlLanguage(line)] = parseXmlValue(line);
                else if (line.StartsWith("<description "))
                    product.DescriptionLocalizations[parseXmlLanguage(line)] = parseXmlValue(line);
            }
        }

        /// <summary>
        /// Takes the text between the first '&gt;' and the next '&lt;'. For
        /// "&lt;id&gt;BugMazing&lt;/id&gt;", '&gt;' is at 3, leaving "BugMazing&lt;/id&gt;"; '&lt;'
        /// is then at 9, giving "BugMazing".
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
            // TryParse writes 0 on failure, so a missing or non-numeric value yields 0, not this
            // -1.
            int intValue = -1;
            int.TryParse(value, out intValue);
            return intValue;
        }

        // <title language="en">...</title> -> "en"
        private string parseXmlLanguage(string text)
        {
            // Reads the value of the first quoted attribute, whatever its name.
            int languageStart = text.IndexOf('"') + 1;
            return text.Substring(languageStart, text.IndexOf('"', languageStart) - languageStart);
        }
    }
}
