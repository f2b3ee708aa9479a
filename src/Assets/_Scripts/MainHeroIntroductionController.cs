/*
 * Plays the hero-award animation: a parachute drifts along ParachutePath for 4 seconds while
 * turning and shrinking, then spins and collapses as the awarded bug runs BugPath for 1 second.
 * The bug is put back where it started. An optional hand tutorial runs alongside and is awaited,
 * and the controller's object, switched on at the start, switches itself off at the end.
 */
using UnityEngine;
using System.Collections;

public class MainHeroIntroductionController : MonoBehaviour
{
    public Transform ParachuteTransform = null;
    public PathController ParachutePath = null;
    public AudioSource ParachuteAudio = null;

    public PathController BugPath = null;

    public GameObject Hand;

    public IEnumerator AwardHero(GameObject heroBug, bool showHand)
    {
        heroBug.gameObject.SetActive(true);
        Vector3 originalPosition = heroBug.transform.position;
        Vector3 originalRotation = heroBug.transform.eulerAngles;
        gameObject.SetActive(true);

        // Parachute
        Vector3[] parachutePath = ParachutePath.Path(-1200f);
        parachutePath = PathController.EqualizeBezierPath(parachutePath, 150f);
        parachutePath = PathController.ModifyPath(parachutePath, 0, parachutePath.Length - 1, true, true);

        ParachuteAudio.Play();
        StartCoroutine(ParachuteTransform.RotateBy(
                new Vector3(0f, 0f, -45f),
                3.5f,
                Vector3Easing.EaseTypeEnum.EaseInQuad));
        StartCoroutine(ParachuteTransform.ScaleTo(
                new Vector3(0.65f, 0.65f, 0.65f),
                4f,
                Vector3Easing.EaseTypeEnum.EaseInQuad));
        // Time runs from 0 to 1 over 4 seconds and is eased out; Clamp01 makes the last frame land
        // exactly on 1, so the parachute ends at the path's end.
        float time = 0f;
		while (time < 1f)
		{			
			time = Mathf.Clamp01(time + Time.deltaTime / 4.0f);
            float easedTime = FloatEasing.easeOutQuad(0f, 1f, time);
			ParachuteTransform.position = Vector3Easing.InterpolatePath(parachutePath, easedTime);
			yield return null;
		}

        // Bug
        Vector3[] bugPath = BugPath.Path(-50f);
        bugPath = PathController.EqualizeBezierPath(bugPath, 150f);
        bugPath = PathController.ModifyPath(bugPath, 0, bugPath.Length - 1, true, true);
        ActorController heroActor = heroBug.GetComponent<ActorController>();
        // The bug starts at the path's first point, facing -145 degrees, before the parachute
        // vanishes over 0.25 seconds.
        heroBug.transform.position = bugPath[0];
        heroBug.transform.eulerAngles = new Vector3(0f, 0f, -145f);
        heroActor.StartMoving();

        StartCoroutine(ParachuteTransform.RotateBy(
                new Vector3(0f, 0f, 180f),
                0.25f,
                Vector3Easing.EaseTypeEnum.Linear));
        yield return StartCoroutine(ParachuteTransform.ScaleTo(
                new Vector3(0f, 0f, 0f),
                0.25f,
                Vector3Easing.EaseTypeEnum.Linear));
        yield return new WaitForSeconds(0.25f);
        
        // The tutorial starts with the bug run and takes about 5.95 seconds (2 + 0.55 + 1 + 0.5 +
        // 0.5 + 0.5 + 0.5 + 0.4), so it outlasts the 1-second run and is awaited below.
        Coroutine handTutorial = null;
        if (showHand)
        {
            handTutorial = StartCoroutine(showHandTouchingGem());
        }
        
        time = 0f;
		while (time < 1f)
		{			
			time = Mathf.Clamp01(time + Time.deltaTime / 1f);
            float easedTime = FloatEasing.easeInQuad(0f, 1f, time);
			heroBug.transform.position = Vector3Easing.InterpolatePath(bugPath, easedTime);
			yield return null;
		}
        heroActor.StopMoving();
        // The bug is restored to where it stood before the award.
        heroBug.transform.position = originalPosition;
        heroBug.transform.eulerAngles = originalRotation;

        if (handTutorial != null)
        {
            // Yielding the Coroutine waits for the tutorial to finish before the object is
            // deactivated.
            yield return handTutorial;
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// The hand appears at the Hand object's own scene position, presses down, comes back up and
    /// shrinks away.
    /// </summary>
    private IEnumerator showHandTouchingGem()
    {
        yield return new WaitForSeconds(2f);
        yield return StartCoroutine(handShow(Hand.transform.position));
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(handRaiseLower(true));
        yield return new WaitForSeconds(0.5f);
        yield return StartCoroutine(handRaiseLower(false));
        yield return new WaitForSeconds(0.5f);
        yield return StartCoroutine(handHide());
    }

    /// <summary>
    /// Sets the shadow offset to 60 units, then pops the hand in from zero scale to 1.2, then 0.9,
    /// then back to 1 over 0.55 seconds.
    /// </summary>
    private IEnumerator handShow(Vector3 position)
    {
        Hand.SetActive(true);
        Hand.transform.localScale = new Vector3(1f, 1f, 1f);
        ShadowController shadow = Hand.GetComponent<ShadowController>();
        if (shadow != null)
        {
            shadow.UpdateStaticShadow(PathController.ProjectedOffset(-45f, 60f));
        }
        Hand.transform.position = position;
        Hand.transform.localScale = Vector3.zero;
        yield return StartCoroutine(Hand.transform.ScaleTo(
                new Vector3(1.2f, 1.2f, 1.2f),
                0.25f,
                Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Hand.transform.ScaleTo(
                new Vector3(0.9f, 0.9f, 0.9f),
                0.15f,
                Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        yield return StartCoroutine(Hand.transform.ScaleTo(
                new Vector3(1f, 1f, 1f),
                0.15f,
                Vector3Easing.EaseTypeEnum.EaseInQuad));
    }

    private IEnumerator handHide()
    {
        yield return StartCoroutine(Hand.transform.ScaleTo(
                new Vector3(1.2f, 1.2f, 1.2f),
                0.15f,
                Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Hand.transform.ScaleTo(
                new Vector3(0f, 0f, 0f),
                0.25f,
                Vector3Easing.EaseTypeEnum.EaseInQuad));
    }

    /// <summary>
    /// Over 0.5 seconds, lowering moves the hand along the -45 degree offset of length 60 while its
    /// shadow offset eases from 60 to 0; raising uses length -60 instead, and the shadow grows from
    /// 0 to 60.
    /// </summary>
    private IEnumerator handRaiseLower(bool lower)
    {
        Vector3 fromPosition = Hand.transform.position;
        Vector3 toPosition = fromPosition + PathController.ProjectedOffset(-45f, 60f);
        float fromShadowRadius = 60f;
        float toShadowRadius = 0f;
        if (!lower)
        {
            toPosition = fromPosition + PathController.ProjectedOffset(-45f, -60f);
            toShadowRadius = 60f;
            fromShadowRadius = 0f;
        }
        ShadowController shadow = Hand.GetComponent<ShadowController>();

        float time = 0f;
		while (time < 1f)
		{			
			time = Mathf.Clamp01(time + Time.deltaTime / 0.5f);
            float shadowRadius = FloatEasing.easeInOutQuad(fromShadowRadius, toShadowRadius, time);
            if (shadow != null)
            {
                shadow.UpdateStaticShadow(PathController.ProjectedOffset(-45f, shadowRadius));
            }
            Hand.transform.position = Vector3Easing.easeInOutQuad(fromPosition, toPosition, time);
			yield return null;
		}
    }


}
