/*
 * Drives one pooled river obstacle: each physics step it is pushed by Force only while slower than
 * Speed, both set by the tile at launch. Hitting "ColliderBarrierRight" disables its collider,
 * waits 1.5 s and returns it to the tile's pool.
 */
using UnityEngine;
using System.Collections;

public class AdventureRiverRideObstacleController : MonoBehaviour {
	public float Speed;
	public Vector3 Force = Vector3.zero;	
	public AdventureRiverRideTileController TileController;
	
	private Rigidbody rigidbodyRef;
	
	void Awake() {
		rigidbodyRef = rigidbody;
	}

	void FixedUpdate() {
		float speed = rigidbodyRef.velocity.magnitude;
		// Speed is a soft cap, e.g. with Speed 150 a velocity of 160 gets no push until it slows.
		if (speed < Speed) {
			rigidbodyRef.AddForce(Force);
		}
	}

	void OnCollisionEnter(Collision collision) {		
		if (collision.collider.name.Equals("ColliderBarrierRight")) {
			// A repeat collision during the 1.5 s wait cannot start a second recycle;
			// RecycleObstacle turns the collider back on.
			if (collider.enabled) {
				StartCoroutine(recycle());
			}
		}
	}
	
	IEnumerator recycle() {
		collider.enabled = false;
		yield return new WaitForSeconds(1.5f);
		TileController.RecycleObstacle(this);
	}	
}
