using UnityEngine;

public class DragonBugController : FlyingBugController {
	
	public tk2dSprite Light;
	
	/// <summary>
	/// Reference to the flying property, which starts off as false in the editor.
	/// </summary>
	protected bool isFlying;

	/// <summary>
	/// Gets or sets a value indicating whether the dragonfly light showing above the bug is on.
	/// </summary>
	public bool IsLightOn {
		get {
			return this.Light.renderer.enabled;
		}
		set {
			this.Light.renderer.enabled = value;
		}
	}
	
	/// <summary>
	/// Tell the bug to fly back and forth
	/// </summary>
	public override bool IsFlying {
		
		get {
			return this.isFlying;
		}
		
		set {
			if (this.isFlying == value) {
				return;
			}
			
			this.isFlying = value;
			
			if (this.isFlying) {
				this.animation.Play("DragonflyFly");
				this.animation["DragonflyFly"].speed = 2;
			} else {
				this.animation.Stop("DragonflyFly");
			}
		}
	}
}
