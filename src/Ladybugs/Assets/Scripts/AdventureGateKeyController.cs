/*
 * A collectible key whose sprite shows one of six shapes; a RandomShape is settled into a concrete
 * shape in Awake. When an actor enters its trigger, or Present is called, the key is acquired only
 * once: OnAcquire fires, a sound plays, and the object is given to the property bag under the name
 * "Key".
 */
using System;
using UnityEngine;

public class AdventureGateKeyController : MonoBehaviour
{
	public ShapeEnum Shape
	{
		get {
			if(shape == ShapeEnum.RandomShape) {
				// Range with int bounds leaves out 6, so it yields 0 to 5, the six concrete shapes
				// and never RandomShape.
				shape = (ShapeEnum)UnityEngine.Random.Range(0, 6);
			}
			return shape;
		}
		set {
			shape = value;
			if(sprite == null) {
				sprite = GetComponentInChildren<tk2dSprite>();
			}

			// The switch reads the Shape getter, so assigning RandomShape first picks and stores a
			// concrete shape and then sets its sprite.
			switch(Shape) {
			case ShapeEnum.StandardShape:
				sprite.SetSprite("key-standard");
				break;
			case ShapeEnum.DiamondShape:
				sprite.SetSprite("key-diamond");
				break;
			case ShapeEnum.HeartShape:
				sprite.SetSprite("key-heart");
				break;
			case ShapeEnum.OvalShape:
				sprite.SetSprite("key-oval");
				break;
			case ShapeEnum.RectangleShape:
				sprite.SetSprite("key-rectangle");
				break;
			case ShapeEnum.TearDropShape:
				sprite.SetSprite("key-teardrop");
				break;
			}
		}
	}
	
	public event Action OnAcquire = null;	
	
	public enum ShapeEnum {
		StandardShape,
		DiamondShape,
		HeartShape,
		OvalShape,
		RectangleShape,
		TearDropShape,
		RandomShape,
	};

	bool isAcquired = false;

	ShapeEnum shape = ShapeEnum.RandomShape;
	
	// Sprite components
	tk2dSprite sprite;
	
	// Use this for initialization
	void Awake() {
		if(shape == ShapeEnum.RandomShape) {
			// A shape already chosen through the setter is concrete, so it is not changed here.
			Shape = shape;
		}
	}
	
	void OnTriggerEnter(Collider other) {		
		ActorController actorController = other.GetComponent<ActorController>();
		if(actorController == null) {
			return;
		}

		Present(actorController);
	}

	public void Present(ActorController actorController) {
		if(isAcquired == true) {
			return;
		}
		// The flag is set before the award, so later triggers or calls give the key only once.
		isAcquired = true;

		if(OnAcquire != null) {
			OnAcquire();
		}

		AdventureGameController gameController = FindObjectOfType(typeof(AdventureGameController)) as AdventureGameController;
		gameController.AudioManager.Play("ItemAcquired");
		AdventurePropertyBagController propertyBag = FindObjectOfType(typeof(AdventurePropertyBagController)) as AdventurePropertyBagController;
		propertyBag.AwardItem("Key", gameObject, new Vector3(0.6f, 0.6f, 0.6f), new Vector3(0, 0, -20));
	}
}
