/*
 * Stretches a grass rod between two local points and scatters random weed copies along it.
 * ConnectLocal places and rotates the object at the midpoint, scales Rod to the distance and
 * replaces the previous weeds container with a fresh one. It then places weeds at random spacing
 * and finally deactivates the prefab templates, while addWeed activates each copy it makes.
 */
using UnityEngine;

public class GrassRodController : MonoBehaviour
{
	private const float kTextureLength = 1000.0f;
	private const float kTextureHeight = 127.0f;
	
	private const float kWeedSpacingMin = 50.0f;
	private const float kWeedSpacingMax = 100.0f;
	
	public GameObject Rod;
	public GameObject[] WeedPrefabs;
	
	private Transform weedsTransform;

	public void ConnectLocal(Vector3 position1, Vector3 position2)
	{
		var direction = position2 - position1;
		var length = direction.magnitude;
		
		var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		
		var middle = (position1 + position2) * 0.5f;
		
		transform.localPosition = middle;
		transform.eulerAngles = new Vector3(0, 0, angle);
		
		Rod.transform.localEulerAngles = Vector3.zero;
		Rod.transform.localScale = new Vector3(length, kTextureHeight, 1);
		
		var material = Rod.renderer.material;
		// Tiling follows the length, so a 500-unit rod shows half of the 1000-unit texture.
		material.mainTextureScale = new Vector2(length / kTextureLength, 1.0f);

		// remove the old weeds
		if (weedsTransform != null) {
			Destroy(weedsTransform.gameObject);
		}

		// crate a new transform
		weedsTransform = new GameObject("Weeds").transform;
		weedsTransform.parent = transform;
		weedsTransform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
		weedsTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		weedsTransform.localEulerAngles = Vector3.zero;
		
		// add weeds
		for (float distance = Random.Range(kWeedSpacingMin, kWeedSpacingMax); 
			distance < length - kWeedSpacingMin; 
			    distance += Random.Range(kWeedSpacingMin, kWeedSpacingMax)) {
			// Distance is measured from the rod's left end at -length/2 and grows in steps of 50
			// to 100 units. For example, length 300 places weeds only before distance 250.
			var position = new Vector3(-length * 0.5f + distance, 0.0f, Random.value);
			addWeed(position);
		}
		
		for (int i = WeedPrefabs.Length - 1; i >= 0; i--) {
			WeedPrefabs[i].SetActive(false);
		}
	}
	
	private void addWeed(Vector3 position)
	{
		var weedPrefab = WeedPrefabs[Random.Range(0, WeedPrefabs.Length)];
		var weed = Instantiate(weedPrefab) as GameObject;
		weed.SetActive(true);
		weed.transform.parent = weedsTransform;

		weed.transform.localPosition = position;
		weed.transform.Rotate(0, 0, Random.value * 360);
		weed.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
	}
}
