/*
 * Downloads the catalog from the web once at start, unless the catalog is disabled or was
 * downloaded recently, and then calls OnReady. The object survives a scene load while the download
 * runs. It destroys itself after the first level load once downloading has finished, whichever of
 * the two happens last.
 */
using UnityEngine;
using System.Collections;
using System;

namespace com.galbevex.toolkit.catalog
{
	public class CatalogUpdateController : MonoBehaviour
	{
	    public Action OnReady;

	    private bool hasStarted;
        private bool canSelfDestruct;
	    /// <summary>
	    /// Starting true keeps IsReady false, and stops a level load that arrives before Start from
	    /// destroying the object.
	    /// </summary>
	    private bool isDownloading = true;

		private IEnumerator Start()
		{
			hasStarted = true;

			if (!CatalogManager.IsCatalogEnabled)
			{
				isDownloading = false;
				yield break;
			}

			// Kept across scene loads so the download coroutine is not cut off by a scene change.
			DontDestroyOnLoad(gameObject);

		    if (!CatalogManager.HasDownloadedRecently)
		    {
		        yield return StartCoroutine(CatalogManager.LoadCatalogFromWeb());
			}

		    isDownloading = false;

            if (OnReady != null)
		    {
		        OnReady();
		    }

		    // Set when a level loaded during the download. The object removes itself here instead
		    // of in OnLevelWasLoaded.
		    if (canSelfDestruct)
		    {
		        Destroy(gameObject);
		    }
		}

        private void OnLevelWasLoaded(int level)
        {
            canSelfDestruct = true;

            // While the download is still running, destruction is left to the end of Start.
            if (!isDownloading)
            {
                Destroy(gameObject);
            }
        }

	    public bool IsReady
	    {
	        get { return hasStarted && !isDownloading; }
	    }

	    public bool IsDownloading
	    {
	        get { return isDownloading; }
	    }

	    public bool HasStarted
	    {
	        get { return hasStarted; }
	    }
	}
}
