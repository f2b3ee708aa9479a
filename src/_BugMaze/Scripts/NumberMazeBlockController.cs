/*
 * Drives one block of a number maze: on wake it picks and flips its surface and underlayment
 * sprites at random, jitters its border depths, scatters rock prefabs along the borders and leaves
 * only the top and right borders on. The maze controller then sets the grid position, number,
 * answer flags and borders, and neighbouring blocks can take over border objects through the Take
 * methods. While the block is on screen a coroutine puffs steam at random intervals. Drop plays a
 * shake, splash and slow sink, then switches the block off. CountDown arms a timer whose expiry is
 * reported back to MazeController.
 */
using UnityEngine;
using System.Collections;

public class NumberMazeBlockController : MonoBehaviour {
    public AudioManager AudioManager;

    public GameObject[] DustParticles;
    public GameObject[] WaterParticles;

    public Transform BorderLeft;
    public Transform BorderRight;
    public Transform BorderTop;
    public Transform BorderBottom;

    public GameObject[] RockPrefabs;

    /// <summary>
    /// Each of the four borders gets its own independent roll at this chance for a rock at local x
    /// = 225.
    /// </summary>
    private const float kChanceOfCornerRock = 0.5f;
    /// <summary>
    /// Each border gets its own roll at this chance for a second rock at a random local x in
    /// -100..99.
    /// </summary>
    private const float kChanceOfLinearRock = 0.8f;

    public Color HighlightColor = Color.white;

    [HideInInspector]
    public NumberMazeMazeController MazeController;

    public ParticleEmitter Steam;
    public BlockTimerController BlockTimer;

    [HideInInspector]
    public int X = -1;
    [HideInInspector]
    public int Y = -1;

    [HideInInspector]
    public bool IsAnswer;
    [HideInInspector]
    public int AnswerIndex = -1;

    private tk2dSprite sprite;
    private tk2dSprite underlaymentSprite;

    /// <summary>
    /// Set once when Drop starts and never cleared; it blocks a second Drop, cuts steam short and
    /// lets DestroyBlockIfDropped act.
    /// </summary>
    private bool isDropping = false;
    private bool isSteaming = false;
    /// <summary>
    /// Follows the renderer's visibility callbacks; when false, the steam loop ends at its next
    /// check.
    /// </summary>
    private bool isVisible = false;
    private bool isHighlighted = false;

    private TextMesh letterText;
    private TextMesh letterTextShadow;

    /// <summary>
    /// Cleared after its first activation, so the highlight particle fires at most once per block.
    /// </summary>
    private GameObject highlightParticle;

    /// <summary>
    /// Holds null, never an empty string; see the Number setter.
    /// </summary>
    private string number;

    void Awake()
    {
        Transform text = transform.FindChild("Surface/Text");
        letterText = text.GetComponent<TextMesh>();

        Transform shadow = transform.FindChild("Surface/Text/Shadow");
        letterTextShadow = shadow.GetComponent<TextMesh>();

        Transform particle = transform.FindChild("HighlightParticle");
        highlightParticle = particle.gameObject;

        Transform surface = transform.FindChild("Surface");
        sprite = surface.GetComponent<tk2dSprite>();

        // The integer Random.Range excludes its upper bound, so the sprite is "block-lava1" or
        // "block-lava2".
        sprite.SetSprite("block-lava" + Random.Range(1, 3));

        if (Random.value < 0.5f)
        {
            sprite.FlipX = true;
        }

        if (Random.value < 0.5f)
        {
            sprite.FlipY = true;
        }

        Transform underlayment = transform.FindChild("Underlayment");
        underlaymentSprite = underlayment.GetComponent<tk2dSprite>();

        if (Random.value < 0.5f)
        {
            underlaymentSprite.FlipX = true;
        }

        if (Random.value < 0.5f)
        {
            underlaymentSprite.FlipY = true;
        }

        // Pushes the underlayment back by a random 0..1 units in z, so its depth differs slightly
        // from block to block.
        underlaymentSprite.transform.Translate(0, 0, Random.value);

        BorderLeft.Translate(0, 0, -Random.value);
        BorderRight.Translate(0, 0, -Random.value);
        BorderBottom.Translate(0, 0, -Random.value);
        BorderTop.Translate(0, 0, -Random.value);

        // RockPrefabs must not be empty, because the index from Random.Range(0, Length) is used
        // directly in addRock.
        if (Random.value < kChanceOfCornerRock)
        {
            addRock(BorderTop, new Vector3(225, 0, 0), Random.Range(0, RockPrefabs.Length));
        }

        if (Random.value < kChanceOfCornerRock)
        {
            addRock(BorderRight, new Vector3(225, 0, 0), Random.Range(0, RockPrefabs.Length));
        }

        if (Random.value < kChanceOfCornerRock)
        {
            addRock(BorderBottom, new Vector3(225, 0, 0), Random.Range(0, RockPrefabs.Length));
        }

        if (Random.value < kChanceOfCornerRock)
        {
            addRock(BorderLeft, new Vector3(225, 0, 0), Random.Range(0, RockPrefabs.Length));
        }

        if (Random.value < kChanceOfLinearRock)
        {
            addRock(BorderTop, new Vector3(Random.Range(-100, 100), 0, 0), Random.Range(0, RockPrefabs.Length));
        }

        if (Random.value < kChanceOfLinearRock)
        {
            addRock(BorderRight, new Vector3(Random.Range(-100, 100), 0, 0), Random.Range(0, RockPrefabs.Length));
        }

        if (Random.value < kChanceOfLinearRock)
        {
            addRock(BorderBottom, new Vector3(Random.Range(-100, 100), 0, 0), Random.Range(0, RockPrefabs.Length));
        }

        if (Random.value < kChanceOfLinearRock)
        {
            addRock(BorderLeft, new Vector3(Random.Range(-100, 100), 0, 0), Random.Range(0, RockPrefabs.Length));
        }

        // After Awake only the top and right borders are active; callers turn the others on
        // through HasBorderBottom and HasBorderLeft.
        HasBorderBottom = false;
        HasBorderLeft = false;
    }

    /// <summary>
    /// A new steam loop starts each time the block comes into view. A loop left from an earlier
    /// visible spell may still be waiting, but the isSteaming guard in emitSteam stops two
    /// emissions from overlapping.
    /// </summary>
    void OnBecameVisible()
    {
        isVisible = true;

        StartCoroutine(randomSteam());
    }

    void OnBecameInvisible()
    {
        isVisible = false;
    }

    /// <summary>
    /// Parents the rock to the border and then sets its local position, so localPosition is
    /// measured from the border. Rocks get a z between -2 and -1, except prefab 0, which is pinned
    /// at -1. Each rock is also given a random spin about z.
    /// </summary>
    private void addRock(Transform border, Vector3 localPosition, int rockIndex)
    {
        localPosition.z = -1.0f - Random.value;

        if (rockIndex == 0)
        {
            localPosition.z = -1.0f;
        }

        GameObject rock = Instantiate(RockPrefabs[rockIndex]) as GameObject;
        rock.SetActive(true);
        rock.transform.parent = border;
        rock.transform.localPosition = localPosition;
        rock.transform.Rotate(0, 0, Random.Range(0.0f, 360.0f));
    }

    /// <summary>
    /// Must be run as a coroutine. The surface shakes 30 times for 0.05 s each, about 1.5 s in all,
    /// by whole-unit offsets of -5..4. Dust then shows and the block shrinks to 0.7 scale while
    /// sliding (10, -40). After that it is reparented, water shows, and it tilts by -35..34 degrees
    /// over 1–2 s while drifting 40 units in local z over 30 s. It switches off 120 s after the
    /// splash.
    /// </summary>
    public IEnumerator Drop(Transform currentContainer)
    {
        if (isDropping)
        {
            yield break;
        }

        isDropping = true;
        
        AudioManager.Play("BlockCollapse");

        // Each shake target is measured from this saved position, so the offsets do not add up
        // into a drift.
        Vector3 defaultPosition = sprite.transform.position;
        for (int i = 0; i < 30; i++)
        {
            Vector3 shakePosition = defaultPosition + new Vector3(Random.Range(-5, 5),
                                                                  Random.Range(-5, 5),
                                                                  0);

            yield return StartCoroutine(Vector3Easing.MoveTo(sprite.transform,
                                                             shakePosition,
                                                             0.05f));
        }

        foreach (GameObject dustParticle in DustParticles)
        {
            dustParticle.SetActive(true);
        }

        // Not yielded, so the shrink runs at the same time as the move below.
        StartCoroutine(Vector3Easing.ScaleBy(transform,
                                             new Vector3(0.7f, 0.7f, 0.7f),
                                             0.25f));

        AudioManager.Play("BlockSplash");

        transform.Translate(0, 0, 5);
        yield return StartCoroutine(Vector3Easing.MoveBy(transform,
                                                         new Vector3(10, -40, 0),
                                                         0.25f));

        // From here on the block hangs under currentContainer instead of its earlier parent.
        transform.parent = currentContainer;

        foreach (GameObject waterParticle in WaterParticles)
        {
            waterParticle.SetActive(true);
        }

        StartCoroutine(Vector3Easing.RotateBy(transform,
                                              new Vector3(0, 0, Random.Range(-35, 35)),
                                              Random.Range(1.0f, 2.0f),
                                              Vector3Easing.EaseTypeEnum.EaseOutQuad));

        StartCoroutine(Vector3Easing.MoveByLocal(transform,
                                                 new Vector3(0, 0, 40.0f),
                                                 30.0f,
                                                 Vector3Easing.EaseTypeEnum.Linear,
                                                 null));

        yield return new WaitForSeconds(120.0f);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches the block off at once, but only if its Drop has already begun; blocks that have not
    /// dropped are left alone.
    /// </summary>
    public void DestroyBlockIfDropped()
    {
        if (isDropping)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The getter reads activeInHierarchy, so it also returns false while the whole block is
    /// inactive, even if the border itself is switched on.
    /// </summary>
    public bool HasBorderTop
    {
        get
        {
            return BorderTop.gameObject.activeInHierarchy;
        }

        set
        {
            BorderTop.gameObject.SetActive(value);
        }
    }

    public bool HasBorderBottom
    {
        get
        {
            return BorderBottom.gameObject.activeInHierarchy;
        }

        set
        {
            BorderBottom.gameObject.SetActive(value);
        }
    }

    public bool HasBorderLeft
    {
        get
        {
            return BorderLeft.gameObject.activeInHierarchy;
        }

        set
        {
            BorderLeft.gameObject.SetActive(value);
        }
    }

    public bool HasBorderRight
    {
        get
        {
            return BorderRight.gameObject.activeInHierarchy;
        }

        set
        {
            BorderRight.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Setting Transform.parent keeps the border's world position. The other block's HasBorder
    /// property still refers to this same Transform, so its answer then depends on this block's
    /// active state.
    /// </summary>
    public void TakeBorderLeft(NumberMazeBlockController block)
    {
        block.BorderLeft.parent = transform;
    }

    public void TakeBorderRight(NumberMazeBlockController block)
    {
        block.BorderRight.parent = transform;
    }

    public void TakeBorderTop(NumberMazeBlockController block)
    {
        block.BorderTop.parent = transform;
    }

    public void TakeBorderBottom(NumberMazeBlockController block)
    {
        block.BorderBottom.parent = transform;
    }

    /// <summary>
    /// Waits 1–15 s, checks visibility again, then steams for 0.5–1 s. It waits for that emission
    /// to finish before starting the next delay.
    /// </summary>
    private IEnumerator randomSteam()
    {
        // Loop to generate steam for visible blocks
        while (isVisible)
        {
            float delay = Random.Range(1.0f, 15.0f);
            yield return new WaitForSeconds(delay);

            if (isVisible)
            {
                float duration = Random.Range(0.5f, 1.0f);
                yield return StartCoroutine(emitSteam(duration));
            }
        }
    }

    /// <summary>
    /// Returns at once if steam is already running. Emission also stops early once the block starts
    /// dropping.
    /// </summary>
    private IEnumerator emitSteam(float duration)
    {
        if (isSteaming)
        {
            yield break;
        }

        isSteaming = true;

        Steam.emit = true;

        AudioManager.Play("Steam", Random.Range(0.8f, 1.1f));

        float t = 0;
        while (t < duration && !isDropping)
        {
            t += Time.deltaTime;
            yield return null;
        }

        Steam.emit = false;
        isSteaming = false;
    }

    /// <summary>
    /// Setting "" stores null, so Number returns null while both text meshes show an empty string.
    /// The shadow always copies the main text.
    /// </summary>
    public string Number
    {
        get
        {
            return number;
        }

        set
        {
            if (value == string.Empty)
            {
                value = null;
            }

            number = value;

            if (number != null)
            {
                letterText.text = number;
            }
            else
            {
                letterText.text = string.Empty;
            }

            letterTextShadow.text = letterText.text;
        }
    }

    /// <summary>
    /// The particle fires on the first call that passes true; calls that pass false leave it
    /// available for later. The colour change is applied only on the first call.
    /// </summary>
    public void Highlight(bool emitParticle)
    {
        if (emitParticle && highlightParticle != null)
        {
            highlightParticle.SetActive(true);
            highlightParticle = null;
        }

        if (isHighlighted)
        {
            return;
        }

        Material glyph = letterText.renderer.material;
        glyph.color = HighlightColor;
        letterText.renderer.material = glyph;

        isHighlighted = true;
    }

    /// <summary>
    /// Removing the handler before adding it keeps repeated CountDown calls from subscribing
    /// OnTimerExpired more than once.
    /// </summary>
    public void CountDown(float duration)
    {
        BlockTimer.OnExpired -= OnTimerExpired;
        BlockTimer.OnExpired += OnTimerExpired;
        BlockTimer.CountDown(duration);
    }

    /// <summary>
    /// Stops the timer and hides it; the expiry handler stays subscribed.
    /// </summary>
    public void CancelCountDown()
    {
        BlockTimer.Cancel();
        BlockTimer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reports the expiry to the maze controller first, then hides the timer.
    /// </summary>
    void OnTimerExpired()
    {
        MazeController.BlockTimerExpired(this);
        BlockTimer.gameObject.SetActive(false);
    }
}
