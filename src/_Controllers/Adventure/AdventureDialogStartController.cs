/*
 * Start dialog with a random button and a level slider. Both a random press and a level change
 * build a fresh adventure for the current activity and slider level, then animate the map to it.
 * Continue stores the adventure in BugMazing.Adventure and turns input off. After showing, the
 * dialog may play a hand hint that swipes from the current level to the next.
 */
using UnityEngine;
using System.Collections;

public class AdventureDialogStartController : AdventureDialogController
{
	public TutorialHandController Hand;

	bool cancelHand = false;
	
	public void Awake()
	{
		// show our buttons
		RandomButton.gameObject.SetActive(true);
		Slider.gameObject.SetActive(true);

		Slider.OnChanged += OnLevelChanged;

		base.Awake();
	}

	protected override void onRandom()
	{
		recreate();
	}

	void OnLevelChanged()
	{
		recreate();
		// Moving the slider by hand cancels the rest of the hand hint.
		cancelHand = true;
	}

	void recreate()
	{
		Adventure created = AdventureFactory.CreateAdventure(activity, Slider.Level);
		UpdateWithNew(created);
		
		FXWhooshing.Play();
	}

	protected override void onContinue()
	{
		StartCoroutine(_onContinue());
		cancelHand = true;
	}

	IEnumerator _onContinue()
	{
		// set adventure being continued with setting
		BugMazing.Adventure = adventure;
		
		// disable input
		IsEnabled = false;
		
		callOnContinue();
		
		yield break;
	}

	protected override IEnumerator show()
	{
        Hand.gameObject.SetActive(false);
		yield return StartCoroutine(base.show());
		
		// The hint runs only when the level sits one below the maximum and the maximum is below 4.
		if ((int)Slider.Level == ((int)Slider.MaxLevel)-1 && (int)Slider.MaxLevel < 4)
		{
			Vector3 currentLevelPosition = Slider.PositionForLevel(Slider.Level);
			currentLevelPosition.z -= 50;
			Vector3 nextLevelPosition = Slider.PositionForLevel(Slider.Level + 1);
			nextLevelPosition.z -= 50;
			
			if (!cancelHand) yield return new WaitForSeconds(0.5f);
			
			if (!cancelHand) yield return StartCoroutine(Hand.Show(currentLevelPosition + new Vector3(-60, 50, 0)));
			// press down
			if (!cancelHand) yield return new WaitForSeconds(0.25f);
			if (!cancelHand) yield return StartCoroutine(Hand.Lower());
			
			// swipe to next level
			if (!cancelHand) yield return new WaitForSeconds(0.05f);
			if (!cancelHand) yield return StartCoroutine(Vector3Easing.MoveTo(Hand.transform, nextLevelPosition, 0.35f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
			
			// release up
			if (!cancelHand) yield return StartCoroutine(Hand.Raise());
			if (!cancelHand) yield return new WaitForSeconds(0.25f);
			// Hide still runs after a cancel, as long as the hand is showing.
			if (Hand.gameObject.activeInHierarchy) yield return StartCoroutine(Hand.Hide());
		}
		
	}

}
