/*
 * Pause dialog that, when shown, first puts the map's pin on the game's current tile. It hides the
 * random button and the level slider.
 */
using UnityEngine;

public class AdventureDialogPauseController : AdventureDialogController
{
	AdventureGameController gameController;
	
	public void Awake()
	{
		base.Awake();

		gameController = FindObjectOfType(typeof(AdventureGameController)) as AdventureGameController;
		
		// inactivate
		if (RandomButton != null) RandomButton.gameObject.SetActive(false);
		if (Slider != null) Slider.gameObject.SetActive(false);
	}
	
	public override void Show()
	{
		Map.ShowPin(gameController.TileCurrentIndex);

		base.Show();
	}
}
