/*
 * Positions, rotates and stretches a rod so it spans two points in the XY plane.
 */
using UnityEngine;

public class CatapultRodController : MonoBehaviour
{
    public void Connect(Vector3 position1, Vector3 position2)
    {
        Vector3 diff = position2 - position1;
        float length = diff.magnitude;
        // From (0,0) to (3,4): length 5, angle about 53.13 degrees, centre (1.5,2).
        float rotation = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;

        Vector3 middle = (position1 + position2) * 0.5f;
        transform.position = middle;
        transform.eulerAngles = new Vector3(0f, 0f, rotation);
        transform.localScale = new Vector3(length, 15f, 1f);
    }
}
