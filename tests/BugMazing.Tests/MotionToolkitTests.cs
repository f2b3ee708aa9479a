/*
 * Runs the easing and path coroutines on a bare Runner and steps them with Host.Frames, then
 * checks positions, turns, scales and path shapes. Frame counts turn seconds into frames at 30 a
 * second, as in duration * 30. Each coroutine test starts from Host.Reset through runner(). The
 * path tests call PathController's static builders directly and measure the node arrays these
 * return.
 */
using System.Collections.Generic;

// Vector3Easing and FloatEasing move, turn, scale and fade transforms over frames; PathController builds,
// measures, equalises and finds paths.
public class MotionToolkitTests
{
	/// <summary>
	/// Holds nothing; it only gives the tests a MonoBehaviour to start coroutines on.
	/// </summary>
	public class Runner : MonoBehaviour
	{
	}

	/// <summary>
	/// Compares by the length of the difference, so the tolerance bounds the distance, not each
	/// axis.
	/// </summary>
	private static void near(Vector3 expected, Vector3 actual, float tolerance = 0.5f)
	{
		Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + " but was " + actual);
	}

	private static Runner runner()
	{
		Host.Reset();
		return new GameObject("Runner").AddComponent<Runner>();
	}

	[Fact]
	public void ATransformWalksAScenePathThenEasesToItsTargetOverItsDuration()
	{
		var run = runner();
		var path = new GameObject("Path").AddComponent<PathController>();
		foreach (var point in new[] { new Vector3(0f, 0f, 7f), new Vector3(400f, 0f, 7f), new Vector3(400f, 300f, 7f) })
		{
			var node = new GameObject("Node").transform;
			node.parent = path.transform;
			node.position = point;
		}
		// The end check below expects z -50 rather than the nodes' 7, so the route's depth comes
		// from this call.
		var route = path.EqualizedPath(-50f, 100f);
		var bug = new GameObject("Bug").transform;

		// as the finish castles walk their actors: a speed gives the duration, the travel ends on the last node
		var duration = PathController.PathLength(route) / 500f;
		run.StartCoroutine(bug.MovePath(route, duration));
		Host.Frames(Mathf.RoundToInt(duration * 30f));
		// After half the frames the bug should have passed x 200 and be partway up the second leg,
		// near the corner.
		Assert.True(bug.position.x > 200f && bug.position.y > 0f && bug.position.y < 300f, "half way round the corner: " + bug.position);
		// One frame beyond the full duration, so the last step lands before the end is checked.
		Host.Frames(Mathf.RoundToInt(duration * 30f) + 1);
		near(new Vector3(400f, 300f, -50f), bug.position);

		// a second of frames along EaseInQuad (its first frame's step is taken as it starts): a quarter of the
		// way at half time, there at the end
		run.StartCoroutine(Vector3Easing.MoveTo(bug, new Vector3(1200f, 300f, -50f), 1f, Vector3Easing.EaseTypeEnum.EaseInQuad));
		// 29 frames plus the step taken at the start make half a second. EaseInQuad at 0.5 gives
		// 0.25, and 400 + 0.25 × 800 = 600.
		Host.Frames(29);
		near(new Vector3(600f, 300f, -50f), bug.position);
		// Another 30 frames reach the full second, so the bug ends on the target to within a
		// hundredth.
		Host.Frames(30);
		near(new Vector3(1200f, 300f, -50f), bug.position, 0.01f);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void EveryEasingRunsFromItsStartToItsEndAlongItsCurve()
	{
		// Each curve's fraction of the way at half time: EaseInQuad gives 0.5² = 0.25, EaseOutQuad
		// gives 1 − 0.25 = 0.75.
		var halfway = new Dictionary<FloatEasing.EaseTypeEnum, float>
		{
			{ FloatEasing.EaseTypeEnum.Linear, 0.5f },
			{ FloatEasing.EaseTypeEnum.EaseInQuad, 0.25f },
			{ FloatEasing.EaseTypeEnum.EaseOutQuad, 0.75f },
			{ FloatEasing.EaseTypeEnum.EaseInOutQuad, 0.5f },
		};
		foreach (var pair in halfway)
		{
			var easing = FloatEasing.EasingFor(pair.Key);
			// Every curve must start exactly at its start and end exactly at its end; at half
			// time, EaseOutQuad gives 10 + 20 × 0.75 = 25.
			Assert.Equal(10f, easing(10f, 30f, 0f), 4);
			Assert.Equal(30f, easing(10f, 30f, 1f), 4);
			Assert.Equal(10f + 20f * pair.Value, easing(10f, 30f, 0.5f), 4);

			// Casts one enum to the other, so this relies on the four names having the same values
			// in both.
			var vectorEasing = Vector3Easing.EasingFor((Vector3Easing.EaseTypeEnum)pair.Key);
			near(new Vector3(10f, -10f, 0f), vectorEasing(new Vector3(10f, -10f, 0f), new Vector3(30f, 10f, 4f), 0f), 0.0001f);
			near(new Vector3(30f, 10f, 4f), vectorEasing(new Vector3(10f, -10f, 0f), new Vector3(30f, 10f, 4f), 1f), 0.0001f);
		}
		// in-out: slow at both ends, the second half mirroring the first
		Assert.Equal(0.125f, FloatEasing.easeInOutQuad(0f, 1f, 0.25f), 4);
		// At 0.75 in-out mirrors 0.25: 1 − 2 × 0.25² = 0.875.
		Assert.Equal(0.875f, FloatEasing.easeInOutQuad(0f, 1f, 0.75f), 4);
	}

	[Fact]
	public void WhileTimeIsStoppedOnlyTheRealtimeMovesGoOn()
	{
		var run = runner();
		var paused = new GameObject("Paused").transform;
		var coin = new GameObject("Coin").transform;
		var isDone = false;
		// With time stopped, only the realtime variants should move anything.
		Time.timeScale = 0f;

		run.StartCoroutine(Vector3Easing.MoveTo(paused, new Vector3(100f, 0f, 0f), 0.5f));
		// The two realtime moves act on different properties of the coin, scale and position, so
		// neither overrides the other.
		run.StartCoroutine(Vector3Easing.ScaleToWithRealtime(coin, Vector3.zero, 0.5f, Vector3Easing.EaseTypeEnum.EaseInQuad, () => isDone = true));
		run.StartCoroutine(Vector3Easing.MoveToWithRealtime(coin, new Vector3(0f, 200f, 0f), 0.5f));
		// 36 frames are 1.2 seconds at 30 a second, well past the half-second durations.
		Host.Frames(36);

		Assert.True(isDone);
		near(Vector3.zero, coin.localScale, 0.0001f);
		near(new Vector3(0f, 200f, 0f), coin.position, 0.01f);
		// The plain MoveTo, which runs on scaled time, has not moved at all.
		near(Vector3.zero, paused.position, 0.0001f);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void RotationsTurnTheShortWayRound()
	{
		var run = runner();
		var bug = new GameObject("Bug").transform;
		bug.eulerAngles = new Vector3(0f, 0f, 350f);

		// 350 to 10 goes up through 0, not back down through 180; a null fourth argument is no easing
		run.StartCoroutine(bug.RotateTo(10f, 1f, null));
		// Half the 20-degree turn: 350 + 10 = 360, which reads as 0.
		Host.Frames(30);
		Assert.Equal(0f, Mathf.DeltaAngle(0f, bug.eulerAngles.z), 1);
		Host.Frames(31);
		Assert.Equal(0f, Mathf.DeltaAngle(10f, bug.eulerAngles.z), 2);

		// in Euler angles too: 10 to 300 is 70 the other way
		run.StartCoroutine(Vector3Easing.RotateTo(bug, new Vector3(0f, 0f, 300f), 1f, Vector3Easing.EaseTypeEnum.Linear));
		// 29 frames plus the starting step make half the second; halfway from 10 down to 300 is 10
		// − 35 = −25, or 335.
		Host.Frames(29);
		Assert.Equal(0f, Mathf.DeltaAngle(335f, bug.eulerAngles.z), 1);
		Host.Frames(31);
		Assert.Equal(0f, Mathf.DeltaAngle(300f, bug.eulerAngles.z), 2);
	}

	[Fact]
	public void EqualizingABezierPathLaysEvenlySpacedNodesAlongTheRoundedCurve()
	{
		// A right-angled corner at (1000, 0, -50).
		var corner = new[] { new Vector3(0f, 0f, -50f), new Vector3(1000f, 0f, -50f), new Vector3(1000f, 1000f, -50f) };
		var path = PathController.EqualizeBezierPath(corner, 100f);

		Assert.Equal(corner[0], path[0]);
		Assert.Equal(corner[2], path[path.Length - 1]);
		// The mean gap between nodes must stay within 5 of the requested 100.
		var spacing = PathController.PathLength(path) / (path.Length - 1);
		Assert.InRange(spacing, 95f, 105f);
		for (int i = 1; i < path.Length; i++)
		{
			// Every gap must be within 1 percent of the mean.
			Assert.InRange(PathController.DistanceBetween(path[i - 1], path[i]), spacing * 0.99f, spacing * 1.01f);
		}
		// the corner is rounded off: no node comes near it
		foreach (var node in path)
		{
			// A straight polyline would run through the corner; the rounded curve keeps every node
			// more than 100 away from it.
			Assert.True(PathController.DistanceBetween(node, corner[1]) > 100f, "node at the corner: " + node);
		}
	}

	[Fact]
	public void AGridPathGoesAroundTheRemovedNodes()
	{
		// A 1000 by 1000 area at 100 steps, both ends included, gives 11 × 11 = 121 nodes.
		var grid = PathController.NavigationGridCreate(Vector3.zero, new Vector2(1000f, 1000f), new Vector2(100f, 100f));
		Assert.Equal(121, grid.Length);
		// A wall of 8 points at x 500, from y 0 to 700, leaving rows 800 to 1000 open above it.
		var wall = new Vector3[8];
		for (int i = 0; i < wall.Length; i++)
		{
			wall[i] = new Vector3(500f, i * 100f, 0f);
		}
		// A radius of 60 takes only the 8 nodes on the wall, since their neighbours lie 100 away:
		// 121 − 8 = 113.
		grid = PathController.NavigationGridRemoveNear(grid, wall, 60f);
		Assert.Equal(113, grid.Length);

		var path = PathController.NavigationGridFindPath(grid, new Vector3(0f, 0f, 0f), new Vector3(1000f, 0f, 0f), -50f);

		Assert.Equal(new Vector3(0f, 0f, -50f), path[0]);
		Assert.Equal(new Vector3(1000f, 0f, -50f), path[path.Length - 1]);
		var isAroundTheWall = false;
		for (int i = 1; i < path.Length; i++)
		{
			Assert.Equal(-50f, path[i].z);
			// Steps under 150 allow a diagonal of about 141 but never skip a node.
			Assert.True(PathController.DistanceBetween(path[i - 1], path[i]) < 150f, "a step jumps: " + path[i - 1] + " to " + path[i]);
			foreach (var brick in wall)
			{
				Assert.True(PathController.DistanceBetween(path[i], brick) >= 60f, "through the wall at " + path[i]);
			}
			// Only the gap above the wall lets the path cross x 500.
			if (path[i].x == 500f && path[i].y >= 800f) isAroundTheWall = true;
		}
		Assert.True(isAroundTheWall);
		// and the shortest way round: 500 across and 800 up each side, diagonals first
		Assert.InRange(PathController.PathLength(path), 2000f, 2030f);
	}
}
