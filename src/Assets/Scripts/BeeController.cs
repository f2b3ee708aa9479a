/*
 * Animates a flying bee with two per-frame effects, wing flapping and a side-to-side body waggle,
 * both driven by one shared _update coroutine. The IsFlying and IsWaggling setters change the
 * state flags and start that coroutine; the isUpdating flag keeps at most one copy running, and
 * the loop ends on its own once neither effect is active. While flying, the still wing renderers
 * are hidden and the blurred ones shown, and only the blurred wings are rotated. OnEnable restarts
 * the loop after the object is re-enabled, because Unity stops coroutines when an object is
 * disabled.
 */
using UnityEngine;
using System.Collections;

public class BeeController : FlyingBugController
{
	public bool isFlying;

	public GameObject wingLeft;
	public GameObject wingLeftBlur;
	public GameObject wingRight;
	public GameObject wingRightBlur;
	
	private Transform transformWingLeftBlurREF;
	private Transform transformWingRightBlurREF;
	
	/// <summary>
	/// True while an _update loop is running. OnEnable also reads it to tell that disabling cut the
	/// loop off.
	/// </summary>
	private bool isUpdating = false;
	
	private bool flyingIsFlapOut;
	private bool isWaggling;
	
	private float waggleAngle1;
	private float waggleAngle2;
	private float waggleTime;
	private float waggleDuration;
	private bool waggleDirectionUp = true;
	
	protected void Awake()
	{
		facingAngle = -90;
		
		base.Awake();
		
		this.isFlying = true;
		// The field is set to true first because the setter returns early when the value is
		// unchanged. This forces the setter to run and apply the grounded renderer state.
		this.IsFlying = false;
		
		this.flyingIsFlapOut = (UnityEngine.Random.value >= 0.5f ? true : false);
		
		this.transformWingLeftBlurREF = this.wingLeftBlur.transform;
		this.transformWingRightBlurREF = this.wingRightBlur.transform;
	}
	
	protected void OnEnable()
	{
		base.OnEnable();
		
		if (this.isUpdating)
		{
			// Cleared first because _update exits at once when it finds the flag already set.
			this.isUpdating = false;
			StartCoroutine(_update());
		}
	}
	
	public void FlyPrepare()
	{
		wingLeft.renderer.enabled = false;
		wingRight.renderer.enabled = false;
		
		this.wingLeftBlur.renderer.enabled = true;
		this.wingRightBlur.renderer.enabled = true;
	}
	
	public void FlapOnce()
	{
		this.flyingIsFlapOut = !this.flyingIsFlapOut;
		
		// The flap phase alternates on each call, and a random spread of 0–20 degrees is added.
		// For example, flap in with a random 8 gives left -7 and right 7, and flap out gives 8 and
		// -8.
		float randomAngle = UnityEngine.Random.value * 20;
		
		Vector3 temp = this.transformWingLeftBlurREF.localEulerAngles;
		temp.z = (this.flyingIsFlapOut ? 0 : -15) + randomAngle;
		this.transformWingLeftBlurREF.localEulerAngles = temp;
		
		temp = this.transformWingRightBlurREF.localEulerAngles;
		temp.z = (this.flyingIsFlapOut ? 0 : 15) - randomAngle;
		this.transformWingRightBlurREF.localEulerAngles = temp;
	}
	
	public void WagglePrepare()
	{
		float angleOffset = UnityEngine.Random.Range(3f, 4f);
		this.waggleDuration = UnityEngine.Random.Range(0.15f, 0.25f);
		
		float currentAngle = this.transformREF.eulerAngles.z;
		this.waggleAngle1 = currentAngle - angleOffset;
		this.waggleAngle2 = currentAngle + angleOffset;
	}
	
	public void WaggleOnce()
	{
		// Skipped while the game is paused, and when no waggle duration has been prepared, which
		// would otherwise divide by zero below.
		if (Time.timeScale == 0 || this.waggleDuration == 0)
			return;
		// waggleTime is the fraction of one sweep. With a 0.2 s duration and 0.02 s frames it
		// grows by 0.1 per frame, so one sweep takes ten frames.
		this.waggleTime += Time.deltaTime / this.waggleDuration;

		if (this.waggleDirectionUp)
			this.transformREF.eulerAngles = new Vector3(0, 0, Mathf.Lerp(this.waggleAngle1, this.waggleAngle2, this.waggleTime));
		else
			this.transformREF.eulerAngles = new Vector3(0, 0, Mathf.Lerp(this.waggleAngle2, this.waggleAngle1, this.waggleTime));
		
		// At the end of a sweep the direction flips and the fraction restarts, so the body swings
		// between the two angles until waggling stops.
		if (this.waggleTime >= 1)
		{
			this.waggleDirectionUp = !this.waggleDirectionUp;
			this.waggleTime = 0;
		}
	}
	
	private IEnumerator _update()
	{
		if (this.isUpdating)
			yield break;
		
		this.isUpdating = true;
		
		while (this.isUpdating)
		{
			if (Time.timeScale != 0)
			{
				if (this.isFlying)
					this.FlapOnce();
				
				if (this.isWaggling)
					this.WaggleOnce();
			}
			
			// The loop continues only while an effect is active. Otherwise clearing the flag ends
			// it, so a later setter call can start a fresh loop.
			if (this.isFlying || this.isWaggling)
				yield return null;
			else
				this.isUpdating = false;
		}
	}
	
	public override bool IsFlying
	{
		get
		{
			return this.isFlying;
		}
		set
		{
			if (this.isFlying == value)
				return;
			
			this.isFlying = value;
			
			// Still wings show only when grounded, and blurred ones only in flight.
			wingLeft.renderer.enabled = !this.isFlying;
			wingRight.renderer.enabled = !this.isFlying;
			
			this.wingLeftBlur.renderer.enabled = this.isFlying;
			this.wingRightBlur.renderer.enabled = this.isFlying;

			if (this.isFlying)
				StartCoroutine(_update());
		}
	}
	
	public bool IsWaggling
	{
		get
		{
			return this.isWaggling;
		}
		set
		{
			if (this.isWaggling == value)
				return;
			
			this.isWaggling = value;
			
			if (this.isWaggling)
			{
				// Same range as WagglePrepare: 3–4 degrees either side of the current z rotation,
				// swept in 0.15–0.25 s. Setting the property to false only clears the flag, and
				// _update stops once flying is also off.
				float angleOffset = UnityEngine.Random.Range(3f, 4f);
				this.waggleDuration = UnityEngine.Random.Range(0.15f, 0.25f);
				
				float currentAngle = this.transformREF.eulerAngles.z;
				this.waggleAngle1 = currentAngle - angleOffset;
				this.waggleAngle2 = currentAngle + angleOffset;
				
				StartCoroutine(_update());
			}
		}
	}
	
	public void Waggle()
	{
		this.IsWaggling = true;
	}
	
	public void StopWaggling()
	{
		this.IsWaggling = false;
	}
}
