/*
 * History-bar entry that shows either a text label or a colour swatch; setting one of them toggles
 * the label on or off.
 */
using UnityEngine;

public class HistoryBarValueController : HistoryBarItemController
{
	private string text;
	private Color color = Color.white;

	public TextMesh Label;
	
	public tk2dSprite BackgroundSprite;
	public tk2dSprite CenterSprite;

	private void Awake()
	{
		// Outside English, the label is passed through Localization once, here at creation.
		if (!Localization.IsEnglish)
		{
			Localization.LocalizeTextMesh(Label, "X", Color.clear, new Vector2(4.0f, 4.0f));
		}
	}

	public Color Color
	{
		set
		{
			color = value;
			FloatEasing.SetColorTK2D(CenterSprite.transform, color, false);
			// A colour entry hides the label; setting Text later shows it again.
			Label.gameObject.SetActive(false);
		}
		get
		{
			return color;
		}
	}

	public string Text
	{
		set
		{
			text = value;
			Label.text = text;
			Label.gameObject.SetActive(true);
		}
		get
		{
			return text;
		}
	}
}
