/*
 * Lets the player drag a selector along a row of lock plates to choose a level, limited to levels
 * up to MaxLevel. Touches come from TouchManager events, registered only while enabled. A drag
 * follows one touch id and sets level to the nearest plate. When the level changes it raises
 * OnChanged and plays a tick, and the selector snaps to the plate on release. Level n uses
 * LockPlates[n-1]. MaxLevel shows plates over the levels above it and places the end caps and lock
 * across them.
 */
using UnityEngine;
using System.Collections;

public class AdventureDialogSliderController : MonoBehaviour 
{
	const LevelEnum kMinLevel = LevelEnum.WoodLevel;
	const LevelEnum kMaxLevel = LevelEnum.GoldLevel;

	public Collider Selector;
	public GameObject Lock;
	public GameObject[] EndCaps;
	public GameObject[] LockPlates;
	
	public AudioSource FXTick;
	/// <summary>
	/// Highest level the player may pick; plates above it are shown as locked.
	/// </summary>
	private LevelEnum maxLevel;

	private bool dragIsActive = false;
	private LevelEnum level = LevelEnum.WoodLevel;
	/// <summary>
	/// Id of the touch driving the drag; all other touches are ignored.
	/// </summary>
	private int dragTouchId = -1;

	bool isEnabled = true;

	public event System.Action OnChanged;
	
	void Awake()
	{
		if (!Localization.IsEnglish)
		{
			// hack for foreign markets to get compare text localized correctly
			Localization.LocalizeGameObject(null, transform, "EasyText", Color.clear, new Vector2(7, 7), 155);
			Localization.LocalizeGameObject(null, transform, "HardText", Color.clear, new Vector2(7, 7), 155);
		}

		// Zero means the field is still unset. Going through the setters also positions the plates
		// and the selector.
		if (maxLevel == 0) MaxLevel = LevelEnum.WoodLevel;
		if (level == 0) Level = LevelEnum.WoodLevel;
	}

	public bool IsEnabled
	{
		get { return isEnabled; }
		set
		{
			// Turning the slider off mid-drag ends the drag and snaps the selector to a plate.
			if (isEnabled == value) return;
			isEnabled = value;

			if (!isEnabled)
			{
				if (dragIsActive)
				{
					StartCoroutine(snapSlider());
					dragIsActive = false;
				}
			}
		}
	}

	void OnEnable()
	{
		TouchManager.OnTouchStarted += OnTouchStarted;
		TouchManager.OnTouchMoved += OnTouchMoved;
		TouchManager.OnTouchEnded += OnTouchEnded;
	}

	void OnDisable()
	{
		TouchManager.OnTouchStarted -= OnTouchStarted;
		TouchManager.OnTouchMoved -= OnTouchMoved;
		TouchManager.OnTouchEnded -= OnTouchEnded;
	}

	void OnTouchStarted(TouchManagerTouch touch)
	{
		if (!isEnabled) return;
		if (dragIsActive) return;
		
		if (TouchManager.HitsCollider(touch, Selector))
		{
			dragIsActive = true;
			dragTouchId = touch.id;
		}
	}
	
	void OnTouchMoved(TouchManagerTouch touch)
	{
		if (!dragIsActive || touch.id != dragTouchId) return;
		
		// The drag range runs from the first plate to the plate for maxLevel, so locked plates
		// can't be reached.
		Vector3 minSliderPosition = LockPlates[0].transform.position;
		Vector3 maxSliderPosition = LockPlates[(int)maxLevel-1].transform.position;
		Vector3 newPosition = Selector.transform.position;
		// Only x follows the finger, taken from the touch's last position.
		newPosition.x = Mathf.Clamp(touch.lastPosition.x, minSliderPosition.x, maxSliderPosition.x);
		Selector.transform.position = newPosition;
		
		int c = closestIndexForSelector();
		if (c != (int)level)
		{
			level = (LevelEnum)c;
			
			if (OnChanged != null) OnChanged();
			FXTick.Play();
		}

	}
	
	void OnTouchEnded(TouchManagerTouch touch)
	{
		if (!dragIsActive || touch.id != dragTouchId) return	;
		dragIsActive = false;
		
		StartCoroutine(snapSlider());
	}
	
	
	/// <summary>
	/// Returns the one-based index of the nearest plate, or -1 when there are no plates. A tie
	/// keeps the earlier plate.
	/// </summary>
	private int closestIndexForSelector()
	{
		int bestIndex = -1;
		float bestDistance = 0;
		for (int i = 0; i < LockPlates.Length; i++)
		{
			float distance = (Selector.transform.position - LockPlates[i].transform.position).magnitude;
			if (distance < bestDistance || bestIndex < 0)
			{
				bestIndex = i+1;
				bestDistance = distance;
			}
		}
		
		return bestIndex;
	}

	/// <summary>
	/// Slides the selector to the nearest plate's x over 0.1 s.
	/// </summary>
	IEnumerator snapSlider()
	{
		int closestIndex = closestIndexForSelector();
		
		Vector3 position = Selector.transform.position;
		position.x = LockPlates[closestIndex-1].transform.position.x;
		
		yield return StartCoroutine(Vector3Easing.MoveTo(Selector.transform, position, 0.1f, Vector3Easing.EaseTypeEnum.Linear));
	}
	
	public Vector3 PositionForLevel(LevelEnum level)
	{
		Vector3 position = Selector.transform.position;
		position.x = LockPlates[(int)level-1].transform.position.x;
		return position;
	}

	public LevelEnum Level 
	{ 
		set 
		{
			// The value is clamped first to WoodLevel–GoldLevel, then down to maxLevel. The
			// selector moves only when Selector is assigned, and this setter never raises
			// OnChanged.
			if ((int)value < (int)LevelEnum.WoodLevel) value = LevelEnum.WoodLevel;
			if ((int)value > (int)LevelEnum.GoldLevel) value = LevelEnum.GoldLevel;
				
			if (value == level) return;
			level = value; 
			
			if (level > maxLevel) level = maxLevel;
			
			if (Selector == null) return;
			Vector3 selectorPosition = Selector.transform.position;
			selectorPosition.x = LockPlates[(int)level-1].transform.position.x;
			Selector.transform.position = selectorPosition;
		} 

		get { return level; }
	}
	
	public LevelEnum MaxLevel
	{
		set 
		{ 
			maxLevel = value; 
			if (LockPlates == null) return;
			
			for (int i = 0; i < LockPlates.Length; i++)
			{
				// A plate is shown when its level is above maxLevel, covering the levels that are
				// locked.
				LockPlates[i].SetActive(i+1 > (int)maxLevel);
			}
			
			if (maxLevel < LevelEnum.GoldLevel)
			{
				// End caps bracket the locked plates, and the lock sits midway between them.
				EndCaps[0].transform.position = LockPlates[(int)maxLevel].transform.position + new Vector3(-91, 0, -1);
				EndCaps[1].transform.position = LockPlates[LockPlates.Length-1].transform.position + new Vector3(91, 0, -1);
				Lock.transform.position = ( EndCaps[0].transform.position + EndCaps[1].transform.position ) * 0.5f;
				
				EndCaps[0].SetActive(true);
				EndCaps[1].SetActive(true);
				Lock.SetActive(true);
			}
			else
			{
				EndCaps[0].SetActive(false);
				EndCaps[1].SetActive(false);
				Lock.SetActive(false);
			}
			
			// Lowering the maximum also pulls the current level down to it.
			if (level > maxLevel) Level = maxLevel;
		}
		
		get { return maxLevel; }
	}
}
