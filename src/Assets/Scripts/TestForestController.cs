/*
 * On start, finds the scene's MazeController and builds it with fixed arguments.
 */
using UnityEngine;

public class TestForestController : MonoBehaviour
{
	void Start () {
		MazeController forest = FindObjectOfType(typeof(MazeController)) as MazeController;
		forest.Build(new Vector2(3000.0f, 3000.0f), 3, 3, 10);
	}
}
