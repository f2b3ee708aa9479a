/*
 * On Start, finds a PraireMazeController in the scene and calls Build on it with a 3000 by 3000
 * size and the arguments 3, 3 and 10.
 */
using UnityEngine;

public class TestPraireController : MonoBehaviour {

	//-----------------------------------------------------
	// Init
	//-----------------------------------------------------
	void Start() 
	{
		PraireMazeController praireMazeController = FindObjectOfType<PraireMazeController>();
		
		praireMazeController.Build(new Vector2(3000, 3000), 3, 3, 10);
	}
}
