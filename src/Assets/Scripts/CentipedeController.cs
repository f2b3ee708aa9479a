#define DO_ANIMATIONS

using UnityEngine;
using System.Collections;

/// <summary>
/// The body is a chain of 38 transforms. Each crawl step moves every segment into the previous
/// segment's last pose, so the body follows the head's path.
/// </summary>
public class CentipedeController : WalkingBugController {

	/// <summary>
	/// Action that governs antenna movement.
	/// </summary>
	private const string kSenseActionName = "Sense";

	/// <summary>
	/// Total number of body segments.
	/// </summary>
	private const int kBodySegmentCount = 38;

	/// <summary>
	/// Maximum angle centipede can turn in a crawl.
	/// </summary>
	private const float kMaxAngleTurn = 18;

	/// <summary>
	/// Minimum distance centipede must travel in a crawl.
	/// </summary>
	private const float kMinDistanceToCrawl = 75.0f;

	/// <summary>
	/// The intended distance the bug should travel in a crawl.
	/// </summary>
	private const float kMovementDistance = 25;

	/// <summary>
	/// The default movement duration (e.g. speed)
	/// </summary>
	private const float kMovementDuration = 0.02f;

	/// <summary>
	/// CONFIGURATION: Head segment
	/// </summary>
	public GameObject Head;

	/// <summary>
	/// CONFIGURATION: Left antenna
	/// </summary>
	public GameObject AntennaLeft;

	/// <summary>
	/// CONFIGURATION: Right antenna
	/// </summary>
	public GameObject AntennaRight;

	/// <summary>
	/// PROPERTY: "true" if the whole bug is in crawling mode
	/// </summary>
	private bool isCrawling;

	/// <summary>
	/// Dynamic body size.
	/// </summary>
	private Transform[] bodyTransforms;
	
	/// <summary>
	/// Dynamic body arrangement.
	/// </summary>
	private float[] bodyDistanceToNextSegments;

	private Transform transformRef; // OPTIMIZATION

	/// <summary>
	/// State representing bug's global position.
	/// OPTIMIZATION: Used by animator to decide when it can abort a multi coroutine directional change.
	/// </summary>
	private Vector3 statePosition = new Vector3(-99, -99, -99); // OPTIMIZATION
	/// <summary>
	/// State representing bug's global angle.
	/// OPTIMIZATION: Used by animator to decide when it can abort a multi coroutine directional change.
	/// </summary>
	private Vector3 stateEulerAngles = new Vector3(0, 0, 0); // OPTIMIZATION
	/// <summary>
	/// State's cached body segment positions
	/// </summary>
	private Vector3[] stateBodyPositions = new Vector3[kBodySegmentCount]; // OPTIMIZATION
	/// <summary>
	/// State's cahced body segment angles
	/// </summary>
	private float[] stateBodyEulerAngleZs = new float[kBodySegmentCount]; // OPTIMIZATION
	/// <summary>
	/// The legs are animated by constantly interpolating between values in between
	/// </summary>
	private float crawlingLegAngle;
	private bool stateCrawlArrived;
	private float crawlingLegDirection = 1f;


	/// <summary>
	/// Force Start to execute.
	/// </summary>
	public void Awake() {

		base.Awake();

		// Find the distance each morier object is from its next piece.
		transformRef = this.transform; // OPTIMIZATION

		this.bodyTransforms = new Transform[kBodySegmentCount];
		this.bodyTransforms[0] = this.Head.transform;
		// Index 0 is the head, 1 to 36 are Body0 to Body35, and 37 is the tail, 38 segments in
		// total.
		for (int i=0; i<36; i++) {
			this.bodyTransforms[i+1] = this.transform.FindChild("Body" + i);
		}
		this.bodyTransforms[37] = this.transform.FindChild("Tail");		
		
		// Static bone positions doesn't support "autocalc" distances
		this.bodyDistanceToNextSegments = new float[this.bodyTransforms.Length];
		this.bodyDistanceToNextSegments[this.bodyTransforms.Length-1] = 0;
		for (int i=0; i<this.bodyDistanceToNextSegments.Length-1; i++) {
			this.bodyDistanceToNextSegments[i] = (this.bodyTransforms[i].position - this.bodyTransforms[i+1].position).magnitude;
		}
		// The head's spacing is copied from the first body gap.
		this.bodyDistanceToNextSegments[0] = this.bodyDistanceToNextSegments[1];
		
	}
	
	/// <summary>
	/// Starts sensing actions.
	/// </summary>
	private void OnEnable() {
		
		base.OnEnable();
		
		// Any crawl coroutine was stopped while disabled
		this.isCrawling = false;
		
		// This loop never ends on its own. Each enable starts a new one, and disabling stops it.
		base.StartCoroutine(this._sense());
	}
	
	/// <summary>
	/// Workaround for missing loop animations.
	/// </summary>
	/// <returns>The sense.</returns>
	private IEnumerator _sense() {
		
		Transform leftAntenna = this.AntennaLeft.transform;
		Transform rightAntenna = this.AntennaRight.transform;
		
		Vector3 leftAngle = leftAntenna.localEulerAngles;
		Vector3 rightAngle = rightAntenna.localEulerAngles;
		
		while (true) {
			
			float startAngle = leftAntenna.localEulerAngles.z;
			// The integer overload excludes the upper bound, so the end angle is 110 to 159
			// degrees.
			float endAngle = 135 + UnityEngine.Random.Range(-25, 25);
			float duration = 0.3f;
			float time = 0f;
			
			while (time < 1) {
				
				time = Mathf.Clamp01(time + (Time.deltaTime / duration));				
				
				leftAngle.z = Mathf.LerpAngle(startAngle, endAngle, time);
				leftAntenna.localEulerAngles = leftAngle;
				
				// The right antenna mirrors the left around 90 degrees, for example left 135 gives
				// right 45.
				rightAngle.z = -leftAngle.z + 180;
				rightAntenna.localEulerAngles = rightAngle;
				
				yield return null;
			}
		}
		
	}
	
	/// <summary>
	/// Find the distance between two points taking in to account the opposite faced angle.
	/// </summary>
	/// <param name="position">Last known position.</param>
	/// <param name="angle">Angle of the last body part.</param>
	/// <param name="distance">Distance between the two bode parts</param>
	private Vector3 ProjectPoint(Vector3 position, float angle, float distance) {
		
		// Find the distance between two body parts facing opposite angles
		Vector3 projection = position;
		projection.x += Mathf.Cos(Mathf.Deg2Rad * angle) * distance;
		projection.y += Mathf.Sin(Mathf.Deg2Rad * angle) * distance;
		return projection;
	}
	
	/// <summary>
	/// Find the angle between two points.
	/// </summary>
	/// <param name="pointA">First point.</param>
	/// <param name="pointB">Comparative point.</param>
	/// <returns>The angle.</returns>
	private float AngleBetween(Vector3 pointA, Vector3 pointB) {
		Vector3 direction = pointB - pointA;
		
		// Angle taking into account "upside down" bodies
		float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 180;
		
		return Mathf.DeltaAngle(0, angle);
	}
	
	/// <summary>
	/// Move the bug towards a position.
	/// </summary>
	/// <param name="towardsPosition">Towards position.</param>
	public IEnumerator CrawlTowards(Vector3 towardsPosition) {

		yield return StartCoroutine(this.CrawlTowards(towardsPosition, kMovementDuration));

	}

	/// <summary>
	/// Set up requried state
	/// </summary>
	private void stateGet() {

		// OPTIMIZATION: Avoid impossible state
		Vector3 currentPosition = this.transformRef.position;
		// The root transform is left exactly at statePosition after each step, so consecutive
		// steps reuse the cached snapshot. The initial (-99, -99, -99) value, or any outside move,
		// forces a fresh capture.
		if (this.statePosition == currentPosition) return;
		
		// Starting state
		this.statePosition = currentPosition;
		this.stateEulerAngles = this.transformRef.eulerAngles;
		
		for (int i=0; i<kBodySegmentCount; i++) {
			this.stateBodyPositions[i] = this.bodyTransforms[i].position;
		}
		
		for (int i=0; i<kBodySegmentCount; i++) {
			this.stateBodyEulerAngleZs[i] = this.bodyTransforms[i].eulerAngles.z;
		}
	}

	public bool CrawlHasArrived {

		get {
			return this.stateCrawlArrived;
		}
	}

	/// <summary>
	/// Move the bug towards a position.
	/// </summary>
	/// <param name="towardsPosition">Towards position.</param>
	public IEnumerator CrawlTowards(Vector3 towardsPosition, float duration) {

		// This method is potenitally called multiple times. It assumes the centipede will not interrupt itself.
		// By tracking the last position, we update the model in in patches and impose a limited turn radius
		this.stateCrawlArrived = true;
		
		// Block multiple loops
		if (this.isCrawling) yield break;
		
		// Detect will too small a path will arrive as a "point projection" from a big body
		Vector3 offset = towardsPosition - this.statePosition;
		// Distance is measured from the end of the last step, not from the live position. Targets
		// closer than 75 units are ignored.
		offset.z = 0; // Remove depth cuz multiple calls at different depths. Assume bug will cover this.
		float distance = offset.magnitude;	
		if (distance < kMinDistanceToCrawl) yield break;
		
		this.stateGet();

		// Block any multiple loops
		this.isCrawling = true;
		
		float angle = this.AngleBetween(this.statePosition, towardsPosition);
		
		// Limit the range of the turn
		// How many degrees to turn left or right from prevision facings
		float turnAmount = Mathf.DeltaAngle(this.stateEulerAngles.z, angle);
		// Each step turns at most 18 degrees. A target behind the bug takes about 10 steps to
		// face.
		if (turnAmount < -kMaxAngleTurn) {
			turnAmount = -kMaxAngleTurn;
		} else if (turnAmount > kMaxAngleTurn) {
			turnAmount = kMaxAngleTurn;
		}
		
		// Create a new end state
		this.stateEulerAngles.x = 0;
		this.stateEulerAngles.y = 0;
		this.stateEulerAngles.z += turnAmount;
		// The +180 matches AngleBetween, which points the head's angle away from the target
		// direction.
		this.statePosition = this.statePosition + PathController.ProjectedOffset(this.stateEulerAngles.z + 180, kMovementDistance);
		
		// Create body part start and stop states relative to new end state
		float[] bodyFromEulerAngleZs = this.stateBodyEulerAngleZs;
		// The "from" arrays stay the old snapshot. The "to" arrays shift by one segment, for
		// example segment 5 ends at segment 4's old pose, and segment 0 takes the new head state.
		float[] bodyToEulerAngleZs = (float[])this.stateBodyEulerAngleZs.Clone();
		for (int i=1; i<kBodySegmentCount; i++) {
			bodyToEulerAngleZs[i] = this.stateBodyEulerAngleZs[i-1];
		}
		bodyToEulerAngleZs[0] = this.stateEulerAngles.z;
				
		Vector3[] bodyFromPositions = this.stateBodyPositions;
		Vector3[] bodyToPositions = (Vector3[])this.stateBodyPositions.Clone();
		for (int i=1; i<kBodySegmentCount; i++) {
			bodyToPositions[i] = this.stateBodyPositions[i-1];
		}
		bodyToPositions[0] = this.statePosition;
		
		// Also update the current state
		this.transformRef.position = this.statePosition;
		this.transformRef.eulerAngles = this.stateEulerAngles;
		this.stateBodyEulerAngleZs = bodyToEulerAngleZs;
		this.stateBodyPositions = bodyToPositions;
						
		// Start animation
		float time = 0f;
		while (time < 1f) {
			
			// Go to next frame
			time = Mathf.Clamp01(time + (Time.deltaTime / duration));

			// Animate legs
			this.crawlingLegAngle += Mathf.Clamp(this.crawlingLegDirection * Time.deltaTime * 100, -4, 4);
			if (this.crawlingLegAngle <= -4) {
				this.crawlingLegDirection = 1f;
			} else if (this.crawlingLegAngle >= 4) {
				this.crawlingLegDirection = -1f;
			}
						
			// Rotate body parts toward new angle, making sure all body parts face opposite directions.
			for (int i=0; i<kBodySegmentCount; i++) {
				
				float eulerAngleZ = Mathf.LerpAngle(bodyFromEulerAngleZs[i], bodyToEulerAngleZs[i], time);
				
				// "Animate" legs
				if (i > 0 && i < kBodySegmentCount - 1) {
					// Interior segments alternate the swing sign. The head and tail are never
					// swung.
					eulerAngleZ += (i % 2 == 0 ? this.crawlingLegAngle : -this.crawlingLegAngle);
				}				
				this.bodyTransforms[i].eulerAngles = new Vector3(0, 0, eulerAngleZ);
				
				// Slide body parts into new position, making sure all body parts face opposite directions.
				this.bodyTransforms[i].position = Vector3.Lerp(bodyFromPositions[i], bodyToPositions[i], time);
			}						
			
			yield return null;
		}

		// CrawlHasArrived reads false only after a full step animation. Any call, including a
		// rejected one, sets it back to true.
		this.stateCrawlArrived = false;

		this.isCrawling = false;
	}
}
