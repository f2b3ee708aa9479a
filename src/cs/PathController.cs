using System.Collections.Generic;
using UnityEngine;

// A path laid out in the scene: its nodes are this object's children, in order. Path() and EqualizedPath() give
// it ready to travel with Vector3Easing.InterpolatePath / MovePath (end nodes repeated, see ModifyPath); Points()
// gives the bare nodes. The static half is the toolkit's path geometry, all of it in the x/y plane, and its
// navigation grids: sets of nodes, each joined to the nodes within reach of it, searched for the shortest way.
public class PathController : MonoBehaviour
{
	private const float kDefaultSpacing = 100f;
	private const int kCurveSteps = 16;
	// grid nodes join their neighbours across and diagonally (1.41 spacings), not those two spacings away
	private const float kNeighbourReach = 1.5f;

	// the path runs on from its last node back to its first
	public bool Loop;

	public Vector3[] Points()
	{
		var points = new Vector3[transform.childCount];
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = transform.GetChild(i).position;
		}
		return points;
	}

	public Vector3[] Points(float z)
	{
		return SetZ(Points(), z);
	}

	public Vector3[] Path(float z)
	{
		var points = Points(z);
		if (!Loop) return ModifyPath(points, 0, points.Length - 1, true, true);

		var count = points.Length;
		var path = new Vector3[count + 3];
		path[0] = points[count - 1];
		points.CopyTo(path, 1);
		path[count + 1] = points[0];
		path[count + 2] = points[1 % count];
		return path;
	}

	// the path from `from` (an actor's position) onto the path's first node and along it
	public Vector3[] Path(Vector3 from, float z)
	{
		var points = AddPositionToStartOfPath(Points(z), from);
		points[0].z = z;
		return ModifyPath(points, 0, points.Length - 1, true, true);
	}

	// the path smoothed and laid with nodes `spacing` apart, so that time along it goes evenly
	public Vector3[] EqualizedPath(float z, float spacing)
	{
		var path = EqualizeBezierPath(Points(z), spacing);
		return ModifyPath(path, 0, path.Length - 1, true, true);
	}

	// geometry

	public static float DistanceBetween(Vector3 from, Vector3 to)
	{
		var offset = to - from;
		return Mathf.Sqrt(offset.x * offset.x + offset.y * offset.y);
	}

	public static float PathLength(Vector3[] path)
	{
		var length = 0f;
		for (int i = 1; i < path.Length; i++)
		{
			length += DistanceBetween(path[i - 1], path[i]);
		}
		return length;
	}

	// angles in degrees, counter-clockwise from the x axis

	public static float AngleOfVector(Vector3 vector)
	{
		return Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;
	}

	public static float AngleBetween(Vector3 from, Vector3 to)
	{
		return AngleOfVector(to - from);
	}

	public static Vector3 ProjectedOffset(float angle, float distance)
	{
		return new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad) * distance, Mathf.Sin(angle * Mathf.Deg2Rad) * distance, 0f);
	}

	// path edits; each gives a new array

	// nodes start..end, with the first and/or last repeated so that a travel along it starts or ends on them
	public static Vector3[] ModifyPath(Vector3[] path, int start, int end, bool extendFirst = false, bool extendLast = false)
	{
		var modified = new List<Vector3>();
		if (extendFirst) modified.Add(path[start]);
		for (int i = start; i <= end; i++)
		{
			modified.Add(path[i]);
		}
		if (extendLast) modified.Add(path[end]);
		return modified.ToArray();
	}

	public static Vector3[] SubPath(Vector3[] path, int start, int end)
	{
		return ModifyPath(path, start, end);
	}

	public static Vector3[] AddPositionToStartOfPath(Vector3[] path, Vector3 position)
	{
		var added = new Vector3[path.Length + 1];
		added[0] = position;
		path.CopyTo(added, 1);
		return added;
	}

	public static Vector3[] Reverse(Vector3[] path)
	{
		var reversed = (Vector3[])path.Clone();
		System.Array.Reverse(reversed);
		return reversed;
	}

	public static Vector3[] SetZ(Vector3[] path, float z)
	{
		var set = (Vector3[])path.Clone();
		for (int i = 0; i < set.Length; i++)
		{
			set[i].z = z;
		}
		return set;
	}

	// drops the nodes closer than `distance` to the node kept before them (the last node stays)
	public static Vector3[] RemoveCloseProximity(Vector3[] path, float distance)
	{
		var kept = new List<Vector3>();
		kept.Add(path[0]);
		for (int i = 1; i < path.Length; i++)
		{
			if (DistanceBetween(kept[kept.Count - 1], path[i]) >= distance) kept.Add(path[i]);
		}
		kept[kept.Count - 1] = path[path.Length - 1];
		return kept.ToArray();
	}

	public static Vector3[] RandomizePositions(Vector3[] positions)
	{
		var randomized = (Vector3[])positions.Clone();
		for (int i = randomized.Length - 1; i > 0; i--)
		{
			var j = Random.Range(0, i + 1);
			var position = randomized[i];
			randomized[i] = randomized[j];
			randomized[j] = position;
		}
		return randomized;
	}

	// Smooths the path as a Bezier path (a quadratic curve round each inner node, from the middle of the section
	// before it to the middle of the one after) and lays new nodes along it, evenly `spacing` apart as near as a
	// whole number of them allows, from the first node to the last.
	public static Vector3[] EqualizeBezierPath(Vector3[] path)
	{
		return EqualizeBezierPath(path, kDefaultSpacing);
	}

	public static Vector3[] EqualizeBezierPath(Vector3[] path, float spacing)
	{
		var curve = new List<Vector3>();
		curve.Add(path[0]);
		for (int i = 1; i < path.Length - 1; i++)
		{
			var from = (path[i - 1] + path[i]) * 0.5f;
			var to = (path[i] + path[i + 1]) * 0.5f;
			for (int step = 0; step <= kCurveSteps; step++)
			{
				var t = (float)step / kCurveSteps;
				curve.Add(from * ((1f - t) * (1f - t)) + path[i] * (2f * t * (1f - t)) + to * (t * t));
			}
		}
		curve.Add(path[path.Length - 1]);

		var length = PathLength(curve.ToArray());
		var count = Mathf.RoundToInt(length / spacing);
		if (count < 1) count = 1;

		var equalized = new Vector3[count + 1];
		equalized[0] = curve[0];
		var section = 0;
		var sectionStart = 0f;
		var sectionLength = DistanceBetween(curve[0], curve[1]);
		for (int i = 1; i < count; i++)
		{
			var distance = length * i / count;
			while (sectionStart + sectionLength < distance)
			{
				sectionStart += sectionLength;
				section++;
				sectionLength = DistanceBetween(curve[section], curve[section + 1]);
			}
			equalized[i] = Vector3.Lerp(curve[section], curve[section + 1], (distance - sectionStart) / sectionLength);
		}
		equalized[count] = curve[curve.Count - 1];
		return equalized;
	}

	// navigation grids

	// nodes `spacing` apart over the rectangle from bottomLeft, both edges included
	public static Vector3[] NavigationGridCreate(Vector3 bottomLeft, Vector2 size, Vector2 spacing)
	{
		var grid = new List<Vector3>();
		for (float y = 0f; y <= size.y; y += spacing.y)
		{
			for (float x = 0f; x <= size.x; x += spacing.x)
			{
				grid.Add(bottomLeft + new Vector3(x, y, 0f));
			}
		}
		return grid.ToArray();
	}

	public static Vector3[] NavigationGridRemoveNear(Vector3[] grid, Vector3[] positions, float distance)
	{
		var kept = new List<Vector3>();
		foreach (var node in grid)
		{
			var isNear = false;
			foreach (var position in positions)
			{
				if (DistanceBetween(node, position) < distance) isNear = true;
			}
			if (!isNear) kept.Add(node);
		}
		return kept.ToArray();
	}

	public static Vector3[] NavigationGridFindPath(Vector3[] grid, Vector3 from, Vector3 to)
	{
		return NavigationGridFindPath(grid, from, to, from.z);
	}

	// the grid's nodes reach their neighbours at the grid's spacing (the usual distance to a node's nearest)
	public static Vector3[] NavigationGridFindPath(Vector3[] grid, Vector3 from, Vector3 to, float z)
	{
		var nearest = new float[grid.Length];
		for (int i = 0; i < grid.Length; i++)
		{
			nearest[i] = float.MaxValue;
			for (int j = 0; j < grid.Length; j++)
			{
				var distance = DistanceBetween(grid[i], grid[j]);
				if (j != i && distance < nearest[i]) nearest[i] = distance;
			}
		}
		System.Array.Sort(nearest);
		return NavigationGridFindPath(grid, nearest[grid.Length / 2] * kNeighbourReach, from, to, z);
	}

	// The shortest way from `from` to `to` over the grid nodes, each step at most `reach` long: from, the node
	// nearest it, ..., the node nearest `to`, to; all at z.
	public static Vector3[] NavigationGridFindPath(Vector3[] grid, float reach, Vector3 from, Vector3 to, float z)
	{
		var start = nearestNode(grid, from);
		var end = nearestNode(grid, to);
		var distances = new float[grid.Length];
		var previous = new int[grid.Length];
		var isDone = new bool[grid.Length];
		for (int i = 0; i < grid.Length; i++)
		{
			distances[i] = float.MaxValue;
			previous[i] = -1;
		}
		distances[start] = 0f;

		while (true)
		{
			var current = -1;
			for (int i = 0; i < grid.Length; i++)
			{
				if (!isDone[i] && distances[i] < float.MaxValue && (current < 0 || distances[i] < distances[current])) current = i;
			}
			if (current < 0 || current == end) break;
			isDone[current] = true;

			for (int i = 0; i < grid.Length; i++)
			{
				var distance = DistanceBetween(grid[current], grid[i]);
				if (!isDone[i] && distance <= reach && distances[current] + distance < distances[i])
				{
					distances[i] = distances[current] + distance;
					previous[i] = current;
				}
			}
		}

		var path = new List<Vector3>();
		path.Add(to);
		for (int node = end; node >= 0; node = previous[node])
		{
			path.Insert(0, grid[node]);
		}
		path.Insert(0, from);
		return SetZ(path.ToArray(), z);
	}

	// A way from `from` to `to` through the navigation points laid out as children of navigationPoints: with
	// `from` and `to` at its ends (includeFrom, includeTo) and, extend, its end nodes repeated for travel.
	public static Vector3[] FindPath(Transform navigationPoints, Vector3 from, Vector3 to)
	{
		return FindPath(navigationPoints, from, to, true, true, true, from.z);
	}

	public static Vector3[] FindPath(Transform navigationPoints, Vector3 from, Vector3 to, bool includeFrom, bool includeTo, bool extend, float z)
	{
		var points = new Vector3[navigationPoints.childCount];
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = navigationPoints.GetChild(i).position;
		}

		var path = NavigationGridFindPath(points, from, to, z);
		path = ModifyPath(path, includeFrom ? 0 : 1, includeTo ? path.Length - 1 : path.Length - 2);
		return extend ? ModifyPath(path, 0, path.Length - 1, true, true) : path;
	}

	private static int nearestNode(Vector3[] grid, Vector3 position)
	{
		var nearest = 0;
		for (int i = 1; i < grid.Length; i++)
		{
			if (DistanceBetween(grid[i], position) < DistanceBetween(grid[nearest], position)) nearest = i;
		}
		return nearest;
	}
}
