using System;
using System.Collections;
using UnityEngine;

// The toolkit's Vector3 easing: the four easing curves, path interpolation, and the coroutines that move, turn
// and scale a transform over `duration` seconds of frames along one of them (the WithRealtime ones on real time,
// so they keep going while Time.timeScale is 0). onComplete, when given, is called at the end.
public static class Vector3Easing
{
	public enum EaseTypeEnum
	{
		Linear,
		EaseInQuad,
		EaseOutQuad,
		EaseInOutQuad
	}

	public delegate Vector3 EasingDelegate(Vector3 from, Vector3 to, float time);

	public static EasingDelegate EasingFor(EaseTypeEnum easeType)
	{
		switch (easeType)
		{
			case EaseTypeEnum.EaseInQuad:
				return easeInQuad;
			case EaseTypeEnum.EaseOutQuad:
				return easeOutQuad;
			case EaseTypeEnum.EaseInOutQuad:
				return easeInOutQuad;
			default:
				return linear;
		}
	}

	// easing curves: time runs 0..1 and the result runs from..to

	public static Vector3 linear(Vector3 from, Vector3 to, float time)
	{
		return from + (to - from) * time;
	}

	public static Vector3 easeInQuad(Vector3 from, Vector3 to, float time)
	{
		return from + (to - from) * FloatEasing.easeInQuad(0f, 1f, time);
	}

	public static Vector3 easeOutQuad(Vector3 from, Vector3 to, float time)
	{
		return from + (to - from) * FloatEasing.easeOutQuad(0f, 1f, time);
	}

	public static Vector3 easeInOutQuad(Vector3 from, Vector3 to, float time)
	{
		return from + (to - from) * FloatEasing.easeInOutQuad(0f, 1f, time);
	}

	// A point along a path at time 0..1, each section between two nodes taking the same share of time: a
	// Catmull-Rom curve through the nodes, whose first and last nodes only steer it (so a path that must start
	// and end on its end nodes repeats them: PathController.ModifyPath(path, 0, n - 1, true, true)).
	public static Vector3 InterpolatePath(Vector3[] path, float time)
	{
		if (path.Length < 4) return Vector3.Lerp(path[0], path[path.Length - 1], time);

		var sections = path.Length - 3;
		var section = Mathf.Min(Mathf.FloorToInt(time * sections), sections - 1);
		var u = time * sections - section;

		var p0 = path[section];
		var p1 = path[section + 1];
		var p2 = path[section + 2];
		var p3 = path[section + 3];
		return 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
	}

	// moves

	public static IEnumerator MoveTo(this Transform transform, Vector3 position, float duration, EaseTypeEnum easeType = EaseTypeEnum.Linear, Action onComplete = null)
	{
		var easing = EasingFor(easeType);
		var from = transform.position;
		return FloatEasing.Animate(duration, false, onComplete, time => transform.position = easing(from, position, time));
	}

	public static IEnumerator MoveToLocal(this Transform transform, Vector3 position, float duration, EaseTypeEnum easeType, Action onComplete = null)
	{
		var easing = EasingFor(easeType);
		var from = transform.localPosition;
		return FloatEasing.Animate(duration, false, onComplete, time => transform.localPosition = easing(from, position, time));
	}

	public static IEnumerator MoveToWithRealtime(this Transform transform, Vector3 position, float duration, EaseTypeEnum easeType = EaseTypeEnum.Linear, Action onComplete = null)
	{
		var easing = EasingFor(easeType);
		var from = transform.position;
		return FloatEasing.Animate(duration, true, onComplete, time => transform.position = easing(from, position, time));
	}

	public static IEnumerator MoveBy(this Transform transform, Vector3 offset, float duration, EaseTypeEnum easeType = EaseTypeEnum.Linear)
	{
		return MoveTo(transform, transform.position + offset, duration, easeType);
	}

	public static IEnumerator MoveByLocal(this Transform transform, Vector3 offset, float duration, EaseTypeEnum easeType, Action onComplete = null)
	{
		return MoveToLocal(transform, transform.localPosition + offset, duration, easeType, onComplete);
	}

	// moves along a path (see InterpolatePath); the easing spreads the path's time

	public static IEnumerator MovePath(this Transform transform, Vector3[] path, float duration, FloatEasing.EaseTypeEnum easeType = FloatEasing.EaseTypeEnum.Linear, Action onComplete = null)
	{
		var easing = FloatEasing.EasingFor(easeType);
		return FloatEasing.Animate(duration, false, onComplete, time => transform.position = InterpolatePath(path, easing(0f, 1f, time)));
	}

	public static IEnumerator MovePath(this Transform transform, Vector3[] path, float duration, Action onComplete)
	{
		return MovePath(transform, path, duration, FloatEasing.EaseTypeEnum.Linear, onComplete);
	}

	public static IEnumerator MovePathLocal(this Transform transform, Vector3[] path, float duration, Action onComplete = null)
	{
		return FloatEasing.Animate(duration, false, onComplete, time => transform.localPosition = InterpolatePath(path, time));
	}

	// turns, in Euler angles

	public static IEnumerator RotateBy(this Transform transform, Vector3 angles, float duration, EaseTypeEnum easeType = EaseTypeEnum.Linear)
	{
		var easing = EasingFor(easeType);
		var from = transform.eulerAngles;
		return FloatEasing.Animate(duration, false, null, time => transform.eulerAngles = easing(from, from + angles, time));
	}

	public static IEnumerator RotateByLocal(this Transform transform, Vector3 angles, float duration, EaseTypeEnum easeType)
	{
		var easing = EasingFor(easeType);
		var from = transform.localEulerAngles;
		return FloatEasing.Animate(duration, false, null, time => transform.localEulerAngles = easing(from, from + angles, time));
	}

	public static IEnumerator RotateByWithRealtime(this Transform transform, Vector3 angles, float duration)
	{
		var from = transform.eulerAngles;
		return FloatEasing.Animate(duration, true, null, time => transform.eulerAngles = linear(from, from + angles, time));
	}

	// turns to the given angles, each axis the short way round
	public static IEnumerator RotateTo(this Transform transform, Vector3 angles, float duration, EaseTypeEnum easeType)
	{
		var from = transform.eulerAngles;
		var by = new Vector3(Mathf.DeltaAngle(from.x, angles.x), Mathf.DeltaAngle(from.y, angles.y), Mathf.DeltaAngle(from.z, angles.z));
		return RotateBy(transform, by, duration, easeType);
	}

	// scales; ScaleBy multiplies the scale axis by axis

	public static IEnumerator ScaleTo(this Transform transform, Vector3 scale, float duration, EaseTypeEnum easeType = EaseTypeEnum.Linear, Action onComplete = null)
	{
		var easing = EasingFor(easeType);
		var from = transform.localScale;
		return FloatEasing.Animate(duration, false, onComplete, time => transform.localScale = easing(from, scale, time));
	}

	public static IEnumerator ScaleToWithRealtime(this Transform transform, Vector3 scale, float duration, EaseTypeEnum easeType = EaseTypeEnum.Linear, Action onComplete = null)
	{
		var easing = EasingFor(easeType);
		var from = transform.localScale;
		return FloatEasing.Animate(duration, true, onComplete, time => transform.localScale = easing(from, scale, time));
	}

	public static IEnumerator ScaleBy(this Transform transform, Vector3 factor, float duration, EaseTypeEnum easeType = EaseTypeEnum.Linear)
	{
		var scale = transform.localScale;
		return ScaleTo(transform, new Vector3(scale.x * factor.x, scale.y * factor.y, scale.z * factor.z), duration, easeType);
	}
}
