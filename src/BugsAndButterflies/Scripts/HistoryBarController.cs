/*
 * Lays out a row of history entries from the camera's top-left corner, each entry placed to the
 * right of the one before. Values, whether text or a colour, and spacers share one items list and
 * one running nextLocalPosition cursor. Each new entry pops in through its own Show coroutine.
 * When SpacerInterval is non-zero, a spacer is inserted after each group of that many values. The
 * clearing methods shrink entries from newest to oldest and move the cursor back.
 */
using UnityEngine;
using System.Collections.Generic;

public class HistoryBarController : MonoBehaviour
{
	public GameObject ValuePrefab;
	public GameObject SpacerPrefab;

	private const float kItemSpacing = 50.0f + 8.0f;
	private const float kSpacerSpacing = 50.0f;

	private int spacerInterval = 0;

	private CameraController cameraController;

	private Vector3 nextLocalPosition = Vector3.zero;
	private List<HistoryBarItemController> items = new List<HistoryBarItemController>();

	private void Awake()
	{
		// The camera is initialized here, before TopLeft is read, and must be this object's
		// parent.
		cameraController = transform.parent.GetComponent<CameraController>();
		cameraController.InitializeCamera();

		Vector3 position = cameraController.TopLeft + new Vector3(kSpacerSpacing, -kSpacerSpacing, 0.0f);
		// The bar sits 450 units in front of the camera's z, 50 units right of and below the
		// top-left corner.
		position.z = cameraController.transform.position.z + 450.0f;
		transform.position = position;
	}

	/// <summary>
	/// Searches the scene on each access and does not cache the result.
	/// </summary>
	public static HistoryBarController Bar
	{
		get
		{
			return FindObjectOfType<HistoryBarController>();
		}
	}

	/// <summary>
	/// 0 turns spacers off.
	/// </summary>
	public int SpacerInterval
	{
		set
		{
			if (spacerInterval != value)
			{
				spacerInterval = value;
			}
		}
		get
		{
			return spacerInterval;
		}
	}

	public void AddText(string text, float delayDuration)
	{
		GameObject Item = Instantiate(ValuePrefab) as GameObject;
		Item.SetActive(true);
		Item.transform.parent = transform;
		Item.transform.localPosition = nextLocalPosition;
		Item.transform.localScale = Vector3.zero;

		HistoryBarValueController itemController = Item.GetComponent<HistoryBarValueController>();
		itemController.Text = text;

		StartCoroutine(itemController.Show(delayDuration));

		nextLocalPosition.x += kItemSpacing;
		// Each entry steps 1 unit lower in z so later entries layer consistently.
		nextLocalPosition.z -= 1.0f;

		items.Add(itemController);

		addSpacerIfNeeded(delayDuration);
	}

	public Transform AddColor(Color color, float delayDuration)
	{
		GameObject Item = Instantiate(ValuePrefab) as GameObject;
		Item.SetActive(true);
		Item.transform.parent = transform;
		Item.transform.localPosition = nextLocalPosition;
		Item.transform.localScale = Vector3.zero;

		HistoryBarValueController itemController = Item.GetComponent<HistoryBarValueController>();
		itemController.Color = color;
		StartCoroutine(itemController.Show(delayDuration));

		nextLocalPosition.x += kItemSpacing;
		nextLocalPosition.z -= 1.0f;

		items.Add(itemController);

		addSpacerIfNeeded(delayDuration);

		return Item.transform;
	}

	private void addSpacerIfNeeded(float delayDuration)
	{
		if (spacerInterval != 0)
		{
			// Spacers count in items, so each group fills n+1 slots. With an interval of 3, the
			// values sit at indices 0 to 2, the count reaches 3 and 3 % 4 == 3, so a spacer goes
			// in at index 3; the next one follows at count 7.
			if (items.Count % (spacerInterval + 1) == spacerInterval)
			{
				AddSpacer(delayDuration);
			}
		}
	}

	public void AddSpacer(float delayDuration)
	{
		// Pulls back the 58-unit value step and uses 50-unit steps instead. Values at x 0, 58 and
		// 116 leave the cursor at 174, so the spacer lands at 166 and the next value at 216.
		nextLocalPosition.x -= kItemSpacing;
		nextLocalPosition.x += kSpacerSpacing;

		GameObject Item = Instantiate(SpacerPrefab) as GameObject;
		Item.SetActive(true);
		Item.transform.parent = transform;
		Item.transform.localPosition = nextLocalPosition;
		Item.transform.localScale = Vector3.zero;

		HistoryBarSpacerController itemController = Item.GetComponent<HistoryBarSpacerController>();
		StartCoroutine(itemController.Show(delayDuration));

		nextLocalPosition.x += kSpacerSpacing;
		nextLocalPosition.z -= 1.0f;

		items.Add(itemController);
	}

	public void Clear()
	{
		float delay = 0.0f;
		// Removes entries from newest to oldest, each starting 0.05 seconds after the one before.
		// They leave the list at once while their shrink animations keep running.
		for (int i = items.Count - 1; i >= 0; i--)
		{
			StartCoroutine(items[i].Remove(delay));
			delay += 0.05f;
			items.RemoveAt(i);
		}
		nextLocalPosition = Vector3.zero;
	}

	public void ClearAllButFirstGroup()
	{
		float delay = 0.0f;
		Vector3 lastPosition = nextLocalPosition;
		// Keeps indices 0 to spacerInterval, the first group and its spacer. The cursor ends at
		// the lowest removed entry's position; if nothing is removed, it stays where it was.
		for (int i = items.Count - 1; i > spacerInterval; i--)
		{
			lastPosition = items[i].transform.localPosition;
			StartCoroutine(items[i].Remove(delay));
			delay += 0.05f;
			items.RemoveAt(i);
		}
		nextLocalPosition = lastPosition;
	}
}
