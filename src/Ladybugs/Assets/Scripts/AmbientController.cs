using UnityEngine;
using System;

/// <summary>
/// An ambient controller.
/// </summary>
public class AmbientController : MonoBehaviour {
	
	/// <summary>
	/// Gets or sets a value indicating whether allow Butterflies.
	/// </summary>
	/// <value><c>true</c> if allow Butterflies; otherwise, <c>false</c>.</value>
	public bool AllowButterflies = true;

	/// <summary>
	/// Gets or sets a value indicating whether allow Centipedes.
	/// </summary>
	/// <value><c>true</c> if allow Centipedes; otherwise, <c>false</c>.</value>
	public bool AllowCentipedes = true;
	
	/// <summary>
	/// Gets or sets a value indicating whether allow Dragonflies.
	/// </summary>
	/// <value><c>true</c> if allow Dragonflies; otherwise, <c>false</c>.</value>
	public bool AllowDragonflies = true;

	/// <summary>
	/// Gets or sets a value indicating whether allow Ladybugs.
	/// </summary>
	/// <value><c>true</c> if allow Ladybugs; otherwise, <c>false</c>.</value>
	public bool AllowLadybugs = true;
	
	/// <summary>
	/// Initialize the specified tileController and environmentName.
	/// </summary>
	/// <param name="tileController">Tile controller.</param>
	/// <param name="environmentName">Environment name.</param>
	public void Initialize(AdventureTileController tileController, string environmentName) {
		if(AllowButterflies && ButterfliesAmbientContentController.CanUseInEnvironment(environmentName)) {
			addAmbient(tileController, "AmbientButterflies");
		}
		
		if(AllowLadybugs && LadybugsAmbientContentController.CanUseInEnvironment(environmentName)) {
			addAmbient(tileController, "AmbientLadybugs");
		}
		
		if(AllowCentipedes && CentipedeAmbientContentController.CanUseInEnvironment(environmentName)) {
			addAmbient(tileController, "AmbientCentipedes");
		}
		
		if(AllowDragonflies && DragonfliesAmbientContentController.CanUseInEnvironment(environmentName)) {
			addAmbient(tileController, "AmbientDragonflies");
		}
	}
	
	private void addAmbient(AdventureTileController tileController, string resourceName) {
		GameObject prefab = Resources.Load(resourceName) as GameObject;
		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.parent = tileController.transform;
		
		AmbientContentController controller = go.GetComponent<AmbientContentController>();
		controller.Initialize(tileController);
	}
}
