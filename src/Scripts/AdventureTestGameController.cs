/*
 * Test controller that plays the single tile already in the scene instead of a tile sequence. The
 * first Advance builds that tile with fixed east-entry and north-exit sides, puts the bug on its
 * entry cell, shows the UI and starts it; later calls only finish the tile.
 */
using UnityEngine;
using System.Collections;

public class AdventureTestGameController : AdventureGameController
{
	private bool hasStarted;

	// Protected Methods
	private AdventureTileController testTile
	{
		get
		{
			AdventureTileController tile = FindObjectOfType<AdventureTileController>();
			tile.GameController = this;

			tile.EntrySide = TileSideEnum.EastSide;
			tile.ExitSide = TileSideEnum.NorthSide;
			tile.EntryPosition = tile.RandomPositionForSide(tile.EntrySide);
			tile.Build();

			return tile;
		}
	}

	private AdventureTransitionController entryTransition
	{
		get
		{
			AdventureTransitionController transition = FindObjectOfType<AdventureTransitionController>();
			transition.GameController = this;

			return transition;
		}
	}

	protected override IEnumerator Start()
	{
		this.IsTracking = true;
		this.IsEnabled = false;
		this.Bug.CanSleep = true;

		yield return this.StartCoroutine(this.Advance());

		yield break;
	}

	public override IEnumerator Advance()
	{
		// After the first run there is no next tile, so Advance only finishes the current one.
		if (this.hasStarted)
		{
			if (this.CurrentTile != null)
			{
				yield return this.StartCoroutine(this.CurrentTile.Finished());
			}
			
			yield break;
		}

		this.hasStarted = true;
		this.IsEnabled = false;
		AdventureTileController nextTile = this.testTile;

		yield return this.StartCoroutine(nextTile.ConstrainCamera(true));
		yield return this.StartCoroutine(nextTile.TilePreStart());

		this.tileCurrent = nextTile;

		if ((this.Pause != null) && (this.Pause.IsVisible == false))
		{
			bool isTutorial = typeof(AdventureMazeTutorialTileController).IsInstanceOfType(nextTile);
			if (this.Pause != null && !isTutorial)
			{
				this.StartCoroutine(this.Pause.Show());
			}

			if (this.Explore != null)
			{
				this.StartCoroutine(this.Explore.Show());
			}

			if (this.Help != null)
			{
				this.StartCoroutine(this.Help.Show());
			}
		}

		// The bug starts on the random entry cell chosen for the tile, at z = -50.
		Vector3 startPosition = nextTile.CellPosition(nextTile.EntryPosition.X, nextTile.EntryPosition.Y);
		startPosition.z = -50;
		this.Bug.transform.position = startPosition;

		this.Bug.IsEnabled = true;
		this.IsEnabled = true;
		yield return this.StartCoroutine(nextTile.TileStart());
	}
}
