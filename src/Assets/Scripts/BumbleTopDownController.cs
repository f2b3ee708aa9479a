/*
 * Top-down bumblebee that hovers, lands and takes off, with a shadow sprite offset from the body
 * to suggest height. Fly and Land are coroutines that swap still and blurred wing renderers, play
 * the matching animation, and ease the scale and ShadowHeightFactor between flying and landed
 * values. The isLanding and isTakingOff flags make any Fly or Land call made during a transition
 * exit without effect. Each shadow property setter calls UpdateShadow so the shadow moves
 * immediately. An endless antenna coroutine starts in OnEnable.
 */
using UnityEngine;
using System.Collections;

public class BumbleTopDownController : FlyingBugController
{
	private const float kShadowFlyHeightFactor = 8;
	private const float kShadowLandHeightFactor = 1;
	
	public Transform AntennaLeft;
	public Transform AntennaRight;
	public Transform Shadow;
	
	private bool isFlying = true;
	private bool isLanding = false;
	private bool isTakingOff = false;
	
	private Renderer wingLeft;
	private Renderer wingRight;
	private Renderer wingLeftBlur;
	private Renderer wingRightBlur;
	
	private Transform shadowTransform;
	private float shadowOffset;
	/// <summary>
	/// Direction of the shadow offset. It is scaled by shadowHeightFactor times shadowOffset.
	/// </summary>
	private Vector3 shadowAngle = new Vector3(1, -0.66f, 0);
	private float shadowHeightFactor = kShadowFlyHeightFactor;
	
	public void Awake()
	{
		base.Awake();
		
        this.animation.Play("BumbleHover");
		// Children are found by name, so the object needs children called Shadow, WingLeft,
		// WingRight, WingLeftBlur and WingRightBlur.
		this.shadowTransform = this.transform.FindChild("Shadow");
		
		this.wingLeft = this.transform.FindChild("WingLeft").renderer;
		this.wingRight = this.transform.FindChild("WingRight").renderer;
		this.wingLeftBlur = this.transform.FindChild("WingLeftBlur").renderer;
		this.wingRightBlur = this.transform.FindChild("WingRightBlur").renderer;
		
        this.UpdateShadow();
	}
	
	private void OnEnable()
	{
		base.OnEnable();
		StartCoroutine(_sense());
	}
	
	public Vector3 ShadowAngle
	{
		get
		{
			return this.shadowAngle;
		}
		set
		{
			this.shadowAngle = value;
			this.UpdateShadow();
		}
	}
	
	public float ShadowHeightFactor
	{
		get
		{
			return this.shadowHeightFactor;
		}
		set
		{
			this.shadowHeightFactor = value;
			this.UpdateShadow();
		}
	}
	
	public float ShadowOffset
	{
        get
        {
            return this.shadowOffset;
        }
		set
		{
			this.shadowOffset = value;
			this.UpdateShadow();
		}
	}
	
	public void UpdateShadow()
	{
		// Example: angle (1, -0.66, 0), factor 8 and offset 2 give an offset of (16, -10.56). z is
		// forced to 0.1, so the shadow sits 0.1 from the bug in z. With shadowOffset at its
		// default of 0, the shadow lies directly under the bug.
		float heightFactor = this.shadowHeightFactor * this.shadowOffset;
		Vector3 offset = this.shadowAngle * heightFactor;
		offset.z = 0.1f;
		
		this.shadowTransform.position = this.transformREF.position + offset;
	}

	private IEnumerator _sense()
	{
		float lastAngle = AntennaLeft.eulerAngles.z;
		
		while(true)
		{
			// Integer overload: a random whole-degree target from -50 to -11, reached over 0.3 s.
			// The right antenna mirrors it with negated angles, and the loop runs until the object
			// is disabled.
			float randomAngle = UnityEngine.Random.Range(-50, -10);
			float time = 0;
			while(time < 1)
			{
				time += Time.deltaTime / 0.3f;
				AntennaLeft.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(lastAngle, randomAngle, time));
				AntennaRight.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(-lastAngle, -randomAngle, time));
				
				yield return null;
			}
			lastAngle = randomAngle;
		}
	}
	
	public override bool IsFlying
	{
		get
		{
			return this.isFlying;
		}
	}
	
	public IEnumerator Fly(bool instant)
	{
		// A take-off or landing already in progress blocks a new one. IsFlying changes at once,
		// before the animation finishes.
		if (this.isLanding || this.isTakingOff)
			yield break;

		this.isFlying = true;
		this.isTakingOff = true;
		this.animation.Stop("BumbleLand");
		
		this.wingLeft.enabled = false;
		this.wingRight.enabled = false;
		
		this.wingLeftBlur.enabled = true;
		this.wingRightBlur.enabled = true;
		
		Vector3 fromScale = this.transform.localScale;
		Vector3 toScale = new Vector3(0.9f, 0.9f, 0.9f);
		
		if (!instant)
		{
			float time = 0;
			while (time < 1)
			{
				// Clamped so the last frame hits the end values exactly. Over 0.25 s the shadow
				// factor grows from 1 to 8 and the scale eases to 0.9.
				time = Mathf.Clamp01(time + Time.deltaTime / 0.25f);
				
				this.ShadowHeightFactor = FloatEasing.easeInQuad(kShadowLandHeightFactor, kShadowFlyHeightFactor, time);
				this.transform.localScale = Vector3Easing.easeInQuad(fromScale, toScale, time);
				
				yield return null;
			}
		}
		else
		{
			this.ShadowHeightFactor = kShadowFlyHeightFactor;
			this.transform.localScale = toScale;
		}

        this.animation.Play("BumbleHover");
		this.isTakingOff = false;
	}
	
	public IEnumerator Land(bool instant)
	{
		if (this.isLanding || this.isTakingOff)
			yield break;

		this.isFlying = false;
		this.isLanding = true;
		// Zeroing the velocity stops any physics drift so the bug settles in place.
		this.rigidbody.velocity = Vector3.zero;
		
		this.animation.Stop("BumbleHover");
		this.animation.Play("BumbleLand");
		
		Vector3 fromScale = this.transform.localScale;
		Vector3 toScale = new Vector3(0.7f, 0.7f, 0.7f);
		
		if (!instant)
		{
			float time = 0;
			while (time < 1)
			{
				time = Mathf.Clamp01(time + Time.deltaTime / 0.3f);
				
				this.ShadowHeightFactor = FloatEasing.easeInQuad(kShadowFlyHeightFactor, kShadowLandHeightFactor, time);
				this.transform.localScale = Vector3Easing.easeInQuad(fromScale, toScale, time);

				yield return null;
			}
		}
		else
		{
			this.ShadowHeightFactor = kShadowLandHeightFactor;
			this.transform.localScale = toScale;
		}
		
		// Still wings are shown only after the landing finishes.
		this.wingLeft.enabled = true;
		this.wingRight.enabled = true;
		
		this.wingLeftBlur.enabled = false;
		this.wingRightBlur.enabled = false;
		
		this.isLanding = false;
	}

	public IEnumerator Land(Vector3 position, bool instant)
	{
		if (this.isLanding || this.isTakingOff)
			yield break;

		this.isFlying = false;
		this.isLanding = true;
		this.rigidbody.velocity = Vector3.zero;
		
		// The landing spot keeps the bug's own z, so only x and y change.
		Vector3 endPosition = position;
		endPosition.z = this.transform.position.z;
		
		// The move runs as a separate 0.5 s coroutine while the scale below takes 0.3 s, so
		// isLanding clears before the bug reaches the position.
		StartCoroutine(Vector3Easing.MoveTo(this.transform, endPosition, 0.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad, null));
		
		this.animation.Stop("BumbleHover");
		this.animation.Play("BumbleLand");
		
		Vector3 fromScale = this.transform.localScale;
		Vector3 toScale = new Vector3(0.7f, 0.7f, 0.7f);
		
			float time = 0;
			while (time < 1)
			{
				time = Mathf.Clamp01(time + Time.deltaTime / 0.3f);
				
				this.transform.localScale = Vector3Easing.easeInQuad(fromScale, toScale, time);

				yield return null;
			}
		
		this.wingLeft.enabled = true;
		this.wingRight.enabled = true;
		
		this.wingLeftBlur.enabled = false;
		this.wingRightBlur.enabled = false;
		
		this.isLanding = false;
	}
}
