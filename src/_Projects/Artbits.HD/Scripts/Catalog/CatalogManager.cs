/*
 * Keeps a product catalog available to the app: the catalog is read lazily from a saved XML file
 * in the persistent data folder, falling back to a bundled resource, and a coroutine replaces it
 * with a newer web copy. The coroutine saves that XML and fetches each product icon whose version
 * is higher than the one on disk. Icons are stored as files named by product id and version, and
 * the version on disk is read back from the file name. PlayerPrefs hold the enable flag, the last
 * download time and an impression history string used to rotate which other product is shown next.
 * The cached catalog, the downloading flag and the public callbacks are static state shared by all
 * callers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace com.galbevex.toolkit.catalog
{
    public static class CatalogManager
    {
        private const string kProductIconUrlFormat          = "http://files.catalogserver.example/catalog/icon-{0}-{1}.png";
        private const string kCatalogFolder                 = "catalog";
        private const string kCatalogFileName               = "catalog.xml";
        /// <summary>
        /// Saved icon name, with {0} as the product id and {1} as the icon version, for example id
        /// "abc" and version 3 give "icon-abc-3.png".
        /// </summary>
        private const string kProductIconFileFormat         = "icon-{0}-{1}.png";
        /// <summary>
        /// Matches every saved version of one product's icon, which lets the icon lookups find the
        /// file without knowing its version.
        /// </summary>
        private const string kProductIconFileWildcardFormat = "icon-{0}-*.png";
        private const string kProductIconResourceFormat     = "icon-{0}";
        private const string kPrefKeyEnableCatalog          = "CatalogEnabled";
        private const string kPrefKeyLastDownloadTime       = "CatalogLDT";
        private const string kPrefImpressionHistory         = "CatalogIH";
        private const float  kRecentDurationInSeconds       = 86400.0f; // 24 hours
        public const string  kPrefKeyCatalogUrl             = "CatalogUrl"; // when set, the catalog is downloaded from there

        /// <summary>
        /// Raised once for each product whose new icon downloaded without error in
        /// LoadCatalogFromWeb.
        /// </summary>
        public static System.Action<Product>    OnProductChanged = null;
        public static string                    ImpressionProductId = null;

        /// <summary>
        /// Set for the whole run of LoadCatalogFromWeb so that a second run started meanwhile exits
        /// at once.
        /// </summary>
        private static bool                      isDownloading = false;
        /// <summary>
        /// Cached catalog, filled on first access of Catalog or by a newer web catalog.
        /// </summary>
        private static Catalog                  catalog = null;

        #region Callback Handlers

        /// <summary>
        /// Raised after a newer web catalog has been saved and its icons processed, even if some
        /// icon downloads failed.
        /// </summary>
        public static System.Action OnCatalogChanged = null;

        #endregion

        #region DateTime Encode/Decode

        public static string EncodeDateTime(System.DateTime dateTime)
        {        
            // Ticks are stored as a decimal string so DecodeDateTime can rebuild the exact
            // instant, though not its DateTimeKind.
            return dateTime.Ticks.ToString();
        }

        public static System.DateTime DecodeDateTime(string encodedDateTime)
        {
            long ticks = 0L;
            if (!long.TryParse(encodedDateTime, out ticks))
            {
                // An empty or unparsable stored value decodes as the current time, so
                // HasDownloadedRecently then reads it as a download that just happened.
                return System.DateTime.Now;
            }

            return new System.DateTime(ticks);
        }

        #endregion

        private static string catalogUrl
        {
            get
            {
                // A value stored under kPrefKeyCatalogUrl overrides this default address.
                return PlayerPrefs.GetString(kPrefKeyCatalogUrl, "http://files.catalogserver.example/catalog/google/catalog.xml");
            }
        }

        private static string catalogResourceName
        {
            get
            {
                // Resource name of the catalog XML shipped with the app, read by
                // LoadCatalogFromBundle.
                return "catalog-google";
            }
        }

        #region Properties

        public static Catalog Catalog
        {
            get
            {
                // If neither the saved file nor the bundled resource yields a catalog, the field
                // stays null and loading is retried on every access.
                if (catalog == null)
                {
                    catalog = loadCatalog();
                }
                return catalog;
            }
        }

        public static bool IsCatalogEnabled
        {
            get
            {
                // A missing key defaults to 1, so the catalog counts as enabled until it is
                // explicitly turned off.
                return PlayerPrefs.GetInt(kPrefKeyEnableCatalog, 1) != 0;
            }
            set
            {
                PlayerPrefs.SetInt(kPrefKeyEnableCatalog, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        #endregion

        private static string catalogFolderPath()
        {
            try
            {
                string path = Application.persistentDataPath;
                // Returns null if the persistent path cannot be obtained; callers then fail inside
                // their own try blocks, since Path.Combine throws on null.
                path = System.IO.Path.Combine(path, kCatalogFolder);
                return path;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        private static string catalogFilePath()
        {
            try
            {
                string path = catalogFolderPath();
                path = System.IO.Path.Combine(path, kCatalogFileName);
                return path;
            }
            catch(System.Exception)
            {
                return null;
            }
        }

        private static string catalogProductIconFilePath(string productId, int version)
        {
            try
            {
                string folderPath = catalogFolderPath();
                string fileName = string.Format(kProductIconFileFormat, productId, version);
                string path = System.IO.Path.Combine(folderPath, fileName);

                // Both paths are made absolute and the folder gets a trailing separator, so the
                // prefix test only passes for files inside the folder itself; an id such as "../x"
                // resolves outside it and yields null.
                string fullFolderPath = System.IO.Path.GetFullPath(folderPath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                string fullPath = System.IO.Path.GetFullPath(path);
                if (!fullPath.StartsWith(fullFolderPath, StringComparison.Ordinal))
                {
                    return null;
                }

                return path;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        private static void createCatalogFolderIfNeeded()
        {
            try
            {
                string path = catalogFolderPath();
                if (!File.Exists(path))
                {
                    // Directory.CreateDirectory does nothing when the folder already exists; any
                    // error is swallowed and callers check Directory.Exists afterwards.
                    Directory.CreateDirectory(path);
                }
            }
            catch (System.Exception)
            {
            }
        }

        #region Download Methods

        public static bool IsDownloading
        {
            get { return isDownloading; }
        }

        public static bool HasDownloadedRecently
        {
            get
            {
                if (!PlayerPrefs.HasKey(kPrefKeyLastDownloadTime))
                {
                    return false;
                }

                System.DateTime lastDateTime = DecodeDateTime(PlayerPrefs.GetString(kPrefKeyLastDownloadTime));

                double totalSeconds = (System.DateTime.Now - lastDateTime).TotalSeconds;
                // Elapsed time under 86400 seconds counts as recent; a stored time in the future
                // gives a negative span, which also counts as recent.
                return totalSeconds < kRecentDurationInSeconds;
            }
            set
            {
                if (value)
                {
                    PlayerPrefs.SetString(kPrefKeyLastDownloadTime, EncodeDateTime(System.DateTime.Now));
                    PlayerPrefs.Save();
                }
                else
                {
                    PlayerPrefs.DeleteKey(kPrefKeyLastDownloadTime);
                    PlayerPrefs.Save();
                }
            }
        }

        public static IEnumerator LoadCatalogFromWeb()
        {
            if (isDownloading)
            {
                yield break;
            }
            isDownloading = true;

            // The timestamp is written before the request, so a failed download still counts as
            // recent for the next 24 hours.
            HasDownloadedRecently = true;

            // get existing catalog (load from local if necessary)
            if (Catalog == null)
            {
                catalog = loadCatalog();
            }
            // Stays -1 when no catalog could be loaded, so any web catalog with a positive version
            // replaces it.
            int existingCatalogVersion = -1;
            if (catalog != null)
            {
                existingCatalogVersion = catalog.Version;
            }

            // load catalog
            WWW webRequest = new WWW(catalogUrl);
            // The caller drives this iterator, usually with StartCoroutine; each yield suspends it
            // until the request finishes.
            yield return webRequest;
            if (webRequest.error == null)
            {
                string catalogXml = webRequest.text;
                Catalog webCatalog = new com.galbevex.toolkit.catalog.Catalog(catalogXml);

                // Only a strictly newer, positive version is taken: with version 5 stored, a web
                // catalog at version 5 is ignored and one at 6 is saved.
                if (webCatalog.Version > 0 && webCatalog.Version > existingCatalogVersion)
                {
                    // update catalog
                    catalog = webCatalog;
                    createCatalogFolderIfNeeded();
                    if (System.IO.Directory.Exists(catalogFolderPath()))
                    {
                        string filename = catalogFilePath();

                        if (System.IO.File.Exists(filename))
                        {
                            System.IO.File.Delete(filename);
                        }

                        System.IO.File.WriteAllText(filename, catalogXml, System.Text.Encoding.UTF8);

                        foreach (Product product in catalog.Products)
                        {
                            // Returns 0 when no icon is on disk, so an icon with IconVersion 1 or
                            // higher is downloaded and one at 0 never is.
                            int iconExistingVersion = productIconVersion(product.Id);
                            if (product.IconVersion > iconExistingVersion)
                            {
                                WWW iconWebRequest = new WWW(product.IconUrl);
                                // Icons are fetched one after another, each suspending the
                                // coroutine until it completes.
                                yield return iconWebRequest;

                                if (iconWebRequest.error == null)
                                {
                                    // remove old icon
                                    string oldFilename = catalogProductIconFilePath(product.Id, iconExistingVersion);
                                    if (oldFilename != null && File.Exists(oldFilename))
                                    {
                                        File.Delete(oldFilename);
                                    }

                                    // add new icon
                                    string newFilename = catalogProductIconFilePath(product.Id, product.IconVersion);
                                    // Null when the id would place the file outside the catalog
                                    // folder; the icon is then not written, yet OnProductChanged
                                    // is still raised.
                                    if (newFilename != null)
                                    {
                                        File.WriteAllBytes(newFilename, iconWebRequest.bytes);
                                    }

                                    if (OnProductChanged != null)
                                    {
                                        OnProductChanged(product);
                                    }
                                }
                            }
                        }

                        if (OnCatalogChanged != null)
                        {
                            OnCatalogChanged();
                        }
                    }
                }                    
            }

            isDownloading = false;
        }

        #endregion

        #region Load Methods

        public static Catalog LoadCatalogFromBundle()
        {
            try
            {
                TextAsset textAsset = Resources.Load<TextAsset>(catalogResourceName);
                // Resources.Load yields null for a missing asset, and reading its text then throws
                // into the catch below.
                if (textAsset.text == null)
                {
                    return null;
                }

                string catalogXml = textAsset.text;
                Catalog catalog = new Catalog(catalogXml);

                // A bundled catalog is accepted at version 0, while a saved file needs at least
                // version 1.
                if (catalog.Version < 0)
                {
                    return null;
                }

                return catalog;
            }
            // Resources.Load<TextAsset>(...) has an exception that occurs if it's not found
            catch (System.Exception)
            {
                return null;
            }
        }

        public static Catalog LoadCatalogFromLocal()
        {
            try
            {
                string filename = catalogFilePath();
                if (File.Exists(filename))
                {
                    string catalogXml = File.ReadAllText(filename);
                    Catalog catalog = new Catalog(catalogXml);

                    // The web path only ever saves catalogs with a positive version, so anything
                    // below 1 here is treated as unusable.
                    if (catalog.Version < 1)
                    {
                        return null;
                    }

                    return catalog;
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        private static Catalog loadCatalog()
        {
            // try to load catalog from local device
            Catalog catalog = LoadCatalogFromLocal();
            if (catalog == null)
            {
                // couldn't load from local device, load from bundle
                catalog = LoadCatalogFromBundle();
            }

            return catalog;
        }

        #endregion

        public static Texture LoadProductIconTexture(string id)
        {
            try
            {
                // attempt to load from local folder
                string folderPath = catalogFolderPath();
                if (Directory.Exists(folderPath))
                {
                    string fileNameWildcard = string.Format(kProductIconFileWildcardFormat, id);
                    string[] matchingFiles = Directory.GetFiles(folderPath, fileNameWildcard);
                    // Requires exactly one match; with none or several icon files for the id, the
                    // saved file is skipped and resources are tried.
                    if (matchingFiles.Length == 1)
                    {
                        string fullPath = matchingFiles[0];
                        byte [] iconData = File.ReadAllBytes(fullPath);
                        // The 4x4 size is a placeholder; LoadImage resizes the texture to the
                        // decoded image.
                        Texture2D iconTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);

                        if (iconTexture.LoadImage(iconData))
                        {
                            return iconTexture;
                        }
                    }
                }

                // attempt to load from resources
                string iconResourcePath = string.Format(kProductIconResourceFormat, id);
                // Second choice is a resource named "icon-{id}", and last the "icon-download"
                // resource; null is returned only if that is missing too.
                Texture resultIconTexture = Resources.Load<Texture>(iconResourcePath);
                if (resultIconTexture != null)
                {
                    return resultIconTexture;
                }

                // use failsafe icon
                resultIconTexture = Resources.Load<Texture>("icon-download");
                return resultIconTexture;
            }
            // Resources.Load has an exception on failed to find
            // Directory.GetFiles is not being used in a safe manner
            catch (System.Exception)
            {
                return null;
            }
        }

        private static int productIconVersion(string id)
        {
            try
            {
                // attempt to load from local folder
                string folderPath = catalogFolderPath();
                if (Directory.Exists(folderPath))
                {
                    string fileNameWildcard = string.Format(kProductIconFileWildcardFormat, id);
                    string[] matchingFiles = Directory.GetFiles(folderPath, fileNameWildcard);
                    if (matchingFiles.Length == 1)
                    {
                        string fullPath = matchingFiles[0];
                        // The file name is split on '-' and the part after the second hyphen on
                        // '.', so "icon-abc-3.png" gives "3"; an id containing '-' yields more
                        // than three parts and the result is 0.
                        string[] fileComponents = Path.GetFileName(fullPath).Split('-');
                        if (fileComponents.Length == 3)
                        {
                            string[] extensionComponents = fileComponents[2].Split('.');
                            if (extensionComponents.Length == 2)
                            {
                                string iconVersionString = extensionComponents[0];
                                int iconVersion = -1;
                                if (int.TryParse(iconVersionString, out iconVersion))
                                {
                                    return iconVersion;
                                }
                            }
                        }
                    }
                }

                // 0 means no single readable icon file was found, which makes any positive catalog
                // icon version count as newer.
                return 0;
            }
            // Resources.Load has an exception on failed to find
            // Directory.GetFiles is not being used in a safe manner
            catch (System.Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Picks the product shown least recently and records it. The impression history is a
        /// string of one-character install codes, most recent first; each character is compared
        /// against product InstallCode values.
        /// </summary>
        public static Product NextImpressionProduct(string thisAppId)
        {
            try
            {
                // get catalog
                if (catalog == null)
                {
                    // Goes through the Catalog property so the catalog is loaded from file or
                    // bundle on first use.
                    catalog = Catalog;
                }
                if (catalog == null)
                {
                    return null;
                }

                // get this app installCode
                string thisAppInstallCode = null;
                string validImpressionHistory = ImpressionHistory;
                if (validImpressionHistory == null)
                {
                    // With no stored history every product counts as never shown.
                    validImpressionHistory = string.Empty;
                }
                else
                {
                    // The first character belongs to the product shown last; its Id is stored here
                    // so that product is excluded along with thisAppId. An empty stored string
                    // makes index 0 throw, and the catch returns null.
                    string thisAppFirstInstallCode = validImpressionHistory[0].ToString();
                    foreach (Product product in catalog.Products)
                    {
                        if (product.InstallCode == thisAppFirstInstallCode)
                        {
                            thisAppInstallCode = product.Id;
                            break;
                        }
                    }
                }

                // pick a promoted product other than this one
                List<Product> allValidProducts = new List<Product>();
                foreach (Product product in catalog.Products)
                {
                    if (product.Promotion != PromotionEnum.None && 
                        product.Id != thisAppId &&
                        product.Id != thisAppInstallCode)
                    {
                        allValidProducts.Add(product);
                    }
                }

                // When no promoted product qualifies, every product except the two excluded ones
                // becomes a candidate.
                if (allValidProducts.Count == 0)
                {
                    // pick a product other than this one
                    foreach (Product product in catalog.Products)
                    {
                        if (product.Id != thisAppId &&
                            product.Id != thisAppInstallCode)
                        {
                            allValidProducts.Add(product);
                        }
                    }
                }

                // re-order products based on history
                for (int iHistory = validImpressionHistory.Length - 1; iHistory >= 0; iHistory--)
                {
                    // Walking from the oldest entry to the newest, each product found is moved to
                    // the end, so products never shown stay in front in catalog order. Example:
                    // candidates A, B, C and history "BA" give B, C, A, then C, A, B, and C is
                    // picked.
                    string checkingInstallCode = validImpressionHistory[iHistory].ToString();
                    foreach (Product product in allValidProducts)
                    {
                        if (product.InstallCode == checkingInstallCode)
                        {
                            // The loop breaks right after changing the list, so the enumerator is
                            // never advanced over a modified list.
                            allValidProducts.Remove(product);
                            allValidProducts.Add(product);
                            break;
                        }
                    }
                }

                if (allValidProducts.Count == 0)
                {
                    return null;
                }
                else
                {
                    // pick the product that has not been used the longest and update the history
                    Product selectedProduct = allValidProducts[0];
                    // Moves the chosen code to the front, removing any earlier occurrence:
                    // choosing C with history "BA" gives "CBA".
                    validImpressionHistory = selectedProduct.InstallCode + validImpressionHistory.Replace(selectedProduct.InstallCode, string.Empty);

                    // prune the history of unneeded install codes
                    for (int iHistory = 0; iHistory < validImpressionHistory.Length; iHistory++)
                    {
                        bool containsInstallCode = false;
                        foreach (Product product in catalog.Products)
                        {
                            if (product.InstallCode == validImpressionHistory[iHistory].ToString())
                            {
                                containsInstallCode = true;
                                break;
                            }
                        }

                        if (!containsInstallCode)
                        {
                            // Drops codes that no catalog product uses, and iHistory-- rechecks
                            // the same index after the shift: "CXB" with X unused becomes "CB".
                            validImpressionHistory = validImpressionHistory.Substring(0, iHistory) + validImpressionHistory.Substring(iHistory + 1, validImpressionHistory.Length - (iHistory + 1));
                            iHistory--;
                        }
                    }

                    // The setter saves PlayerPrefs right away, so the rotation survives a restart.
                    ImpressionHistory = validImpressionHistory;
                    return selectedProduct;
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        private static string ImpressionHistory
        {
            get
            {
                if (PlayerPrefs.HasKey(kPrefImpressionHistory))
                {
                    return PlayerPrefs.GetString(kPrefImpressionHistory);
                }
                // Null signals no history yet; NextImpressionProduct then starts from an empty
                // string.
                return null;
            }
            set
            {
                if (value == null)
                {
                    // Assigning null removes the key rather than storing an empty string.
                    PlayerPrefs.DeleteKey(kPrefImpressionHistory);
                }
                else
                {
                    PlayerPrefs.SetString(kPrefImpressionHistory, value);
                }

                PlayerPrefs.Save();
            }
        }
    }
}
