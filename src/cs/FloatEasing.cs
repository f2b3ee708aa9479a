using System;
using System.Collections;
using UnityEngine;

// The toolkit's float easing: the four easing curves, the coroutines that turn a transform about z and fade a
// tk2d sprite over `duration` seconds of frames along one of them (the WithRealtime ones on real time, so they
// keep going while Time.timeScale is 0), and the colour setters. onComplete, when given, is called at the end.
public static class FloatEasing
{
	public enum EaseTypeEnum
	{
		Linear,
		EaseInQuad,
		EaseOutQuad,
		EaseInOutQuad
	}

	public delegate float EasingDelegate(float from, float to, float time);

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

	public static float linear(float from, float to, float time)
	{
		return from + (to - from) * time;
	}

	public static float easeInQuad(float from, float to, float time)
	{
		return from + (to - from) * time * time;
	}

	public static float easeOutQuad(float from, float to, float time)
	{
		return from + (to - from) * time * (2f - time);
	}

	public static float easeInOutQuad(float from, float to, float time)
	{
		if (time < 0.5f)
		{
			return from + (to - from) * 2f * time * time;
		}
		return from + (to - from) * (-1f + (4f - 2f * time) * time);
	}

	// rotation about z, the short way round

	public static IEnumerator RotateTo(this Transform transform, float angle, float duration, EaseTypeEnum easeType = EaseTypeEnum.Linear, Action onComplete = null)
	{
		return rotateTo(transform, angle, duration, easeType, false, false, onComplete);
	}

	public static IEnumerator RotateTo(this Transform transform, float angle, float duration, Action onComplete)
	{
		return rotateTo(transform, angle, duration, EaseTypeEnum.Linear, false, false, onComplete);
	}

	public static IEnumerator RotateToLocal(this Transform transform, float angle, float duration, EaseTypeEnum easeType, Action onComplete = null)
	{
		return rotateTo(transform, angle, duration, easeType, true, false, onComplete);
	}

	public static IEnumerator RotateToWithRealtime(this Transform transform, float angle, float duration, EaseTypeEnum easeType)
	{
		return rotateTo(transform, angle, duration, easeType, false, true, null);
	}

	private static IEnumerator rotateTo(Transform transform, float angle, float duration, EaseTypeEnum easeType, bool isLocal, bool isRealtime, Action onComplete)
	{
		var easing = EasingFor(easeType);
		var fromAngle = isLocal ? transform.localEulerAngles.z : transform.eulerAngles.z;
		var toAngle = fromAngle + Mathf.DeltaAngle(fromAngle, angle);

		return Animate(duration, isRealtime, onComplete, time =>
		{
			var angles = isLocal ? transform.localEulerAngles : transform.eulerAngles;
			angles.z = easing(fromAngle, toAngle, time);
			if (isLocal) transform.localEulerAngles = angles;
			else transform.eulerAngles = angles;
		});
	}

	// tk2d sprite colour

	public static IEnumerator FadeToTK2D(this Transform transform, float alpha, float duration, EaseTypeEnum easeType = EaseTypeEnum.Linear, Action onComplete = null)
	{
		var easing = EasingFor(easeType);
		var fromAlpha = GetAlphaTK2D(transform);

		return Animate(duration, false, onComplete, time => SetAlphaTK2D(transform, easing(fromAlpha, alpha, time)));
	}

	public static float GetAlphaTK2D(this Transform transform)
	{
		return transform.GetComponent<tk2dSprite>().color.a;
	}

	public static void SetAlphaTK2D(this Transform transform, float alpha)
	{
		var sprite = transform.GetComponent<tk2dSprite>();
		var color = sprite.color;
		color.a = alpha;
		sprite.color = color;
	}

	public static void SetColorTK2D(this Transform transform, Color color, bool includeChildren)
	{
		var sprites = includeChildren ? transform.GetComponentsInChildren<tk2dSprite>() : new tk2dSprite[] { transform.GetComponent<tk2dSprite>() };
		foreach (var sprite in sprites)
		{
			sprite.color = color;
		}
	}

	// renderer (material) colour

	public static void SetColor(this Transform transform, Color color)
	{
		transform.renderer.material.color = color;
	}

	public static void SetAlpha(this Transform transform, float alpha)
	{
		var color = transform.renderer.material.color;
		color.a = alpha;
		transform.renderer.material.color = color;
	}

	// Runs step once a frame with the share of `duration` gone by (0..1), on game time or, isRealtime, on real
	// time; calls onComplete once it has reached 1. The easing coroutines of both classes run on this.
	internal static IEnumerator Animate(float duration, bool isRealtime, Action onComplete, Action<float> step)
	{
		var startTime = Time.realtimeSinceStartup;
		var time = 0f;
		while (time < 1f)
		{
			if (isRealtime)
			{
				time = Mathf.Clamp01((Time.realtimeSinceStartup - startTime) / duration);
			}
			else
			{
				time = Mathf.Clamp01(time + (Time.deltaTime / duration));
			}
			step(time);
			yield return null;
		}

		if (onComplete != null) onComplete();
	}
}
