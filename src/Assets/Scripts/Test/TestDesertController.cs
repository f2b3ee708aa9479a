/*
 * Builds the scene's DesertMazeController at 3000 by 3000 on start.
 */
using UnityEngine;

public class TestDesertController : MonoBehaviour {
    void Start () {
        DesertMazeController map = FindObjectOfType<DesertMazeController>();
        map.Build(new Vector2(3000, 3000), 3, 3, 10);
    }
}
