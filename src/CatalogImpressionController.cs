/*
 * Slides a promotional tab in from the right edge of the screen to advertise a catalog product,
 * and loads the Catalog level when the shown tab is touched. Readiness comes either at once in
 * Awake, when no CatalogUpdate is assigned, or later through its OnReady event. Either path starts
 * the show coroutine when AutoShow is set. Showing is throttled by a timestamp kept in
 * PlayerPrefs, and isShown gates both touches and Hide.
 */
using UnityEngine;
using System;
using System.Collections;
using com.galbevex.toolkit.catalog;

public class CatalogImpressionController : MonoBehaviour
{
    private const string THIS_APP_ID = "BugMazing";
	public const string kCatalogImpressionLastShownKey = "CatalogILS";
	/// <summary>
	/// Twelve hours in seconds (12 * 60 * 60 = 43200); on first run the stored timestamp is pushed
	/// this far into the future.
	/// </summary>
	public const float kDelayForFirstImpressionInSeconds = 12 * 60 * 60;
		           
	public CatalogUpdateController CatalogUpdate;
    public tk2dSprite TabSprite;
    public Transform IconTransform;
    public TextMesh Text;
    public bool AutoShow = true; 	
	private bool isReady = false;
	private bool isEnabled = true;
	private bool isShown = false;
	CameraController cameraController = null;
 
	void loadLevel(string levelName) 
	{
		LoaderController.Loader.LoadLevel(levelName);
	}

	void Awake()
	{
		if (!CatalogManager.IsCatalogEnabled)
		{
			Destroy(gameObject);
			return;
		}

		// With no update controller there is nothing to wait for, so the tab counts as ready
		// immediately.
		if ((CatalogUpdate == null) && !isReady)
		{
            isReady = true;
        }
	}
	
	void Start()
	{
		if (AutoShow)
		{
			StartCoroutine(showIfReady());
		}
	}
	
	public bool IsEnabled
	{
		get { return isEnabled; }
		set { isEnabled = value; }
	}
		
	void OnEnable()
	{
		if (CatalogUpdate != null)
		{
			if (CatalogUpdate.IsReady)
			{
				isReady = true;
			}
			else
			{
				// Not ready yet, so readiness and the auto show move to OnCatalogReady; OnDisable
				// removes this handler again.
				CatalogUpdate.OnReady += OnCatalogReady;
			}
		}
		TouchManager.OnTouchStarted += OnTouchStarted;	
	}
	
	void OnDisable()
	{
		if (CatalogUpdate != null)
		{
			CatalogUpdate.OnReady -= OnCatalogReady;
		}
		TouchManager.OnTouchStarted -= OnTouchStarted;	
	}
	
	void OnTouchStarted(TouchManagerTouch touch)
	{
		// Touches open the catalog only while the tab is both shown and enabled, and only when
		// they hit the tab's collider.
		if (!isShown) return;
		if (!isEnabled) return;
				
		if (TouchManager.HitsCollider(touch, TabSprite.collider))
		{
			loadLevel("Catalog");
			return;
		}		
	}

	void OnCatalogReady()
	{
		isReady = true;
		
		if (AutoShow)
		{
			StartCoroutine(showIfReady());
		}
	}
	
	public bool IsReady
	{
		get { return isReady; }
	}

	IEnumerator showIfReady()
	{
		if (!isReady) yield break;
		if (isShown) yield break;
		
		if (cameraController == null)
		{
			cameraController = Camera.main.GetComponent<CameraController>();
		}
			
		bool shouldShow = false;			
		// On first run a time twelve hours ahead is recorded and nothing shows, so the earliest
		// show is 12 hours plus FrequencyImpression seconds after first launch.
		if (!PlayerPrefs.HasKey(kCatalogImpressionLastShownKey))
		{
			DateTime lastTimeShownInFuture = DateTime.Now.AddSeconds(kDelayForFirstImpressionInSeconds);
            PlayerPrefs.SetString(kCatalogImpressionLastShownKey, CatalogManager.EncodeDateTime(lastTimeShownInFuture));
            PlayerPrefs.Save();
        }
		else
		{
			DateTime timeLastShown = CatalogManager.DecodeDateTime(PlayerPrefs.GetString(kCatalogImpressionLastShownKey));
			TimeSpan elapsedTime = DateTime.Now - timeLastShown;
			TimeSpan requiredElapsedTime = new TimeSpan(0, 0, CatalogManager.Catalog.FrequencyImpression);
			// Example: with FrequencyImpression 3600 and the last show 90 minutes ago, elapsed
			// time exceeds one hour and the tab shows.
			if (elapsedTime > requiredElapsedTime)
			{
				shouldShow = true;
			}
		}
		
		if (!shouldShow) yield break;
		
		// The timestamp is refreshed before a product is looked up, so the wait restarts even if
		// no product is found.
		PlayerPrefs.SetString(kCatalogImpressionLastShownKey, CatalogManager.EncodeDateTime(DateTime.Now));
        PlayerPrefs.Save();
				
        Vector3 showPosition = cameraController.TopRight;
		showPosition.z = transform.position.z;
		
		Vector3 hidePosition = showPosition;
		// The tab starts 300 units right of its shown position and eases left to it over half a
		// second.
		hidePosition.x += 300f;
		
		TabSprite.transform.position = hidePosition;
		TabSprite.gameObject.SetActive(true);
		
		
		Product product = CatalogManager.NextImpressionProduct(THIS_APP_ID);
		// With no product the tab stays active at the off-screen position and isShown stays false,
		// so touches and Hide do nothing.
		if (product != null)
		{
			isShown = true;
			
			IconTransform.renderer.material.mainTexture = CatalogManager.LoadProductIconTexture(product.Id);
			
			CatalogManager.ImpressionProductId = product.Id;
			
			String promotionText = product.Promotion.Text();
			if (promotionText == null)
			{
				promotionText = "MORE APPS!";
			}	
	
			Localization.LocalizeTextMesh("(catalog)",
										  Text,
									      promotionText,
									      Color.clear,
									      new Vector2(3f, 3f), 165f);
									     
			yield return StartCoroutine(Vector3Easing.MoveTo(TabSprite.transform,
														    showPosition,
												  	  		0.5f,
													  		Vector3Easing.EaseTypeEnum.EaseOutQuad));
		}
	}

	public IEnumerator Show()
	{
		yield return StartCoroutine(showIfReady());
	}
	
	public IEnumerator Hide()
	{
		if (!isShown) yield break;
		
		if (cameraController == null)
		{
			cameraController = Camera.main.GetComponent<CameraController>();
		}

		// Cleared before the slide-out, so touches stop opening the catalog during the animation.
		isShown = false;

        Vector3 showPosition = cameraController.TopRight;
		showPosition.z = transform.position.z;
		
		Vector3 hidePosition = showPosition;
		hidePosition.x += 300f;
									     
		yield return StartCoroutine(Vector3Easing.MoveTo(TabSprite.transform,
														 hidePosition,
												  		 0.5f,
													  	 Vector3Easing.EaseTypeEnum.EaseOutQuad));
		TabSprite.gameObject.SetActive(false);									     
	}
}
