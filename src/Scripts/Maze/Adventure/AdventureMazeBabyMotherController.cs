/*
 * Runs the maze mother who cries for her baby. On wake it spawns a word bubble above her, showing
 * a rotated copy of the baby, and turns on crying. When an actor enters her trigger, a following
 * baby starts the tile's return coroutine; otherwise the bubble shows for two seconds.
 */
using UnityEngine;

public class AdventureMazeBabyMotherController : MonoBehaviour {

	public AdventureMazeBabyTileController TileController;
	public GameObject WordBubblePrefab;
	public ParticleEmitter CryParticle;
	public AudioSource AudioHorray;

	WordBubbleController wordBubble;

	bool isFinished;
	bool isCrying;
	public bool IsCrying {
		get {
			return isCrying;
		}
		set {
			// The setter also toggles the particle emitter, so cry state should change only
			// through this property.
			isCrying = value;
			CryParticle.emit = isCrying;
		}
	}

	void Awake() {

		GameObject wordBubbleObject = Instantiate(WordBubblePrefab) as GameObject;
		wordBubbleObject.transform.parent = transform;
		wordBubbleObject.transform.localPosition = new Vector3(0.0f, 85.0f, -775.0f);
		wordBubble = wordBubbleObject.GetComponent<WordBubbleController>();

		GameObject displayObject = Instantiate(TileController.Baby.gameObject) as GameObject;
		displayObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, 90.0f);
		// The copy is stripped of actor, bug and particle components so it only displays.
		Destroy(displayObject.GetComponent<ActorController>());
		Destroy(displayObject.GetComponent<BugController>());
		Destroy(displayObject.GetComponentInChildren<ParticleEmitter>());
		wordBubble.DisplayItem = displayObject;

		IsCrying = true;

	}

	void OnTriggerEnter(Collider other) {

		if (isFinished) {
			return;
		}

		// only actors
		ActorController actorController = other.GetComponent<ActorController>();
		if (actorController == null) {
			return;
		}

		// has the baby been found
		if (TileController.Baby.IsFollowing) {
			StartCoroutine(TileController.BabyReturned());
		}
		// just bumping into the mother
		else {
			wordBubble.Show(TileController.GameController.CameraController.transform.position, 2.0f);
		}

	}

	public void Finished() {
		// Both the flag and the disabled collider stop later touches from restarting the return.
		isFinished = true;
		IsCrying = false;
		collider.enabled = false;
	}
}
