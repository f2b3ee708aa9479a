/*
 * Places, rotates and stretches this object's transform so it spans two local points as a bar of
 * the given width.
 */
using UnityEngine;

public class MazeBarrierController : MonoBehaviour {
	public void Connect(Vector3 from, Vector3 to, float width) {
		Vector3 avg = (from+to)*0.5f;
		this.transform.localPosition = avg;
		
		Vector3 delta = to-from;
		delta.z = 0;
		// Adding width pads half a width past each end, so from (0,0) to (3,0) with width 1 gives
		// length 4.
		float boundaryLength = delta.magnitude + width;
		float boundaryAngle = Mathf.Atan2(delta.y, delta.x);
		float boundarySlope = boundaryAngle * Mathf.Rad2Deg; // NOT RADIANS!
		this.transform.localEulerAngles = new Vector3(0,0,boundarySlope);
		this.transform.localScale = new Vector3(boundaryLength,width,this.transform.localScale.z);		
	}
}
