/*
 * Drives one maze block. On creation it gives the plank rotation and all four borders a random
 * look, then hides the bottom and left borders. Callers set Color to skin the planks, switch
 * borders and posts with the Has properties, and may move a neighbour's border under this block
 * with the Take methods. CountDown reports timer expiry to MazeController.BlockTimerExpired. Drop
 * plays a shake, dust, slide and splash sequence; once it has begun, the block is deactivated when
 * its visibility helper reports it out of view, or 120 seconds after the splash.
 */
using System;
using System.Collections;
using UnityEngine;

public class ColorMazeBlockController : MonoBehaviour
{
    // prefabs
    public AudioManager AudioManager;
    public GameObject[] DustParticles;
    public GameObject[] WaterParticles;

    // positions
    public Transform BorderLeft;
    public Transform BorderRight;
    public Transform BorderTop;
    public Transform BorderBottom;
    public Transform PostTopLeft;
    public Transform PostTopRight;
    public Transform PostBottomLeft;
    public Transform PostBottomRight;
    public BlockTimerController BlockTimer;

    // factory
    [HideInInspector]
    public int X = -1;
    [HideInInspector]
    public int Y = -1;
    [HideInInspector]
    public int AnswerIndex = -1;
    [HideInInspector]
    public ColorMazeMazeController MazeController;

    // instance data
    private bool isDropping;
    private bool isHighlighted;
    private Transform planksTransform;
    [HideInInspector]
    public bool IsAnswer;
    /// <summary>
    /// Nulled after its first activation in Highlight, so the particle fires at most once.
    /// </summary>
    private GameObject highlightParticle;
    private string color;

    private void Awake()
    {
        // Children are found by name, so the prefab needs HighlightParticle and Planks children or
        // the following lines throw a NullReferenceException.
        highlightParticle = transform.FindChild("HighlightParticle").gameObject;
        planksTransform = transform.FindChild("Planks");
        // Integer Range(0, 4) excludes 4, so the planks turn by 0, 90, 180 or 270 degrees.
        planksTransform.Rotate(0, 0, (float)(UnityEngine.Random.Range(0, 4) * 90));
        borderRandomize(BorderLeft);
        borderRandomize(BorderRight);
        borderRandomize(BorderBottom);
        borderRandomize(BorderTop);
        // By default only the top and right borders stay visible; the Has properties can show the
        // others again.
        HasBorderBottom = false;
        HasBorderLeft = false;
    }

    /// <summary>
    /// Pushes one border a random 0 to 1 unit toward negative z. The bar and each post then have a
    /// 50% chance each of the alternate sprite, an X flip and a Y flip, and each post gets a random
    /// 0 to 360 degree turn. The border needs Bar, Post1 and Post2 children.
    /// </summary>
    private void borderRandomize(Transform border)
    {
        border.Translate(0, 0, -UnityEngine.Random.value);
        tk2dSprite spriteBar = border.FindChild("Bar").GetComponent<tk2dSprite>();
        if (UnityEngine.Random.value < 0.5f)
        {
            spriteBar.SetSprite("wood-bar2");
        }
        if (UnityEngine.Random.value < 0.5f)
        {
            spriteBar.FlipX = true;
        }
        if (UnityEngine.Random.value < 0.5f)
        {
            spriteBar.FlipY = true;
        }
        tk2dSprite spritePost1 = border.FindChild("Post1").GetComponent<tk2dSprite>();
        spritePost1.transform.Rotate(0, 0, UnityEngine.Random.value * 360);
        if (UnityEngine.Random.value < 0.5f)
        {
            spritePost1.SetSprite("wood-post2");
        }
        if (UnityEngine.Random.value < 0.5f)
        {
            spritePost1.FlipX = true;
        }
        if (UnityEngine.Random.value < 0.5f)
        {
            spritePost1.FlipY = true;
        }
        tk2dSprite spritePost2 = border.FindChild("Post2").GetComponent<tk2dSprite>();
        spritePost2.transform.Rotate(0, 0, UnityEngine.Random.value * 360);
        if (UnityEngine.Random.value < 0.5f)
        {
            spritePost2.SetSprite("wood-post2");
        }
        if (UnityEngine.Random.value < 0.5f)
        {
            spritePost2.FlipX = true;
        }
        if (UnityEngine.Random.value < 0.5f)
        {
            spritePost2.FlipY = true;
        }
    }

    /// <summary>
    /// Coroutine whose second and later calls return at once. Once the block has fallen,
    /// currentContainer becomes its parent.
    /// </summary>
    public IEnumerator Drop(Transform currentContainer)
    {
        // do nothing if already dropping
        if (isDropping)
        {
            yield break;
        }
        isDropping = true;
        AudioManager.Play("BlockCollapse");

        // save default position
        Vector3 defaultPosition = planksTransform.position;

        // shake
        for (int i = 0; i < 30; ++i)
        {
            // 30 steps of 0.05 s give 1.5 s of shaking; integer Range(-5, +5) gives offsets from
            // -5 to 4 on each axis.
            Vector3 shakePosition = defaultPosition + new Vector3(UnityEngine.Random.Range(-5, +5),
                                                                  UnityEngine.Random.Range(-5, +5));
            yield return StartCoroutine(Vector3Easing.MoveTo(planksTransform, shakePosition, 0.05f, Vector3Easing.EaseTypeEnum.Linear));
        }

        // animate dust
        foreach (GameObject dustParticle in DustParticles)
        {
            dustParticle.SetActive(true);
        }

        // slide and shrink the block
        StartCoroutine(Vector3Easing.ScaleBy(transform, new Vector3(0.7f, 0.7f, 0.7f), 0.25f, Vector3Easing.EaseTypeEnum.Linear));
        AudioManager.Play("BlockSplash");
        transform.Translate(0, 0, 5);
        // The ScaleBy above was started without waiting, so the shrink to 0.7 runs alongside this
        // 0.25 s move of 10 right and 40 down; only the move is awaited.
        yield return StartCoroutine(Vector3Easing.MoveBy(transform, new Vector3(10, -40, 0), 0.25f, Vector3Easing.EaseTypeEnum.Linear));

        // animate splash
        foreach (GameObject waterParticle in WaterParticles)
        {
            waterParticle.SetActive(true);
        }

        // rotate falling block
        StartCoroutine(Vector3Easing.RotateBy(transform, new Vector3(0, 0, UnityEngine.Random.Range(-35, 35)), UnityEngine.Random.Range(1f, 2f), Vector3Easing.EaseTypeEnum.EaseOutQuad));

        // release current container
        transform.parent = currentContainer;

        // cleanup after 120s
        yield return new WaitForSeconds(120.0f);
        // The random tilt started above (-35 to 34 degrees over 1 to 2 s) and the reparenting are
        // not awaited. This line runs 120 s after the splash unless DestroyBlockIfDropped
        // deactivates the block first, which also stops this coroutine.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Deactivates the block only once Drop has begun; standing blocks that leave view are kept.
    /// </summary>
    public void DestroyBlockIfDropped()
    {
        if (isDropping)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// These getters read activeInHierarchy, so they return false whenever the block itself is
    /// inactive, even if the child's own flag is on. The setters change only the child's own flag.
    /// </summary>
    public bool HasPostTopLeft
    {
        get
        {
            return PostTopLeft.gameObject.activeInHierarchy;
        }
        set
        {
            PostTopLeft.gameObject.SetActive(value);
        }
    }
    public bool HasPostTopRight
    {
        get
        {
            return PostTopRight.gameObject.activeInHierarchy;
        }
        set
        {
            PostTopRight.gameObject.SetActive(value);
        }
    }
    public bool HasPostBottomLeft
    {
        get
        {
            return PostBottomLeft.gameObject.activeInHierarchy;
        }
        set
        {
            PostBottomLeft.gameObject.SetActive(value);
        }
    }
    public bool HasPostBottomRight
    {
        get
        {
            return PostBottomRight.gameObject.activeInHierarchy;
        }
        set
        {
            PostBottomRight.gameObject.SetActive(value);
        }
    }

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
    /// Moves the other block's border under this transform, so it follows this block's moves,
    /// scaling and deactivation. The other block still holds it as its BorderLeft.
    /// </summary>
    public void TakeBorderLeft(ColorMazeBlockController block)
    {
        block.BorderLeft.parent = transform;
    }

    public void TakeBorderRight(ColorMazeBlockController block)
    {
        block.BorderRight.parent = transform;
    }

    public void TakeBorderTop(ColorMazeBlockController block)
    {
        block.BorderTop.parent = transform;
    }

    public void TakeBorderBottom(ColorMazeBlockController block)
    {
        block.BorderBottom.parent = transform;
    }

    /// <summary>
    /// The setter reskins Plank0 to Plank2 with "block-&lt;color&gt; &lt;n&gt;", where n is a
    /// random 1 to 3; for example, "red" might give "block-red 2". Each plank then gets a 50%
    /// chance of an X flip and of a Y flip. An empty string is stored as null.
    /// </summary>
    public string Color
    {
        get
        {
            return color;
        }
        set
        {
            if (value == string.Empty)
            {
                value = null;
            }
            color = value;
            for (int index = 0; index < 3; index++)
            {
                tk2dSprite sprite = transform.FindChild(string.Format("Planks/Plank{0}", index)).GetComponent<tk2dSprite>();
                sprite.SetSprite(string.Format("block-{0} {1}", color, UnityEngine.Random.Range(1, 4)));
                if (UnityEngine.Random.value < 0.5f)
                {
                    sprite.FlipX = true;
                }
                if (UnityEngine.Random.value < 0.5f)
                {
                    sprite.FlipY = true;
                }
            }
        }
    }

    /// <summary>
    /// Activates the highlight particle only on the first call that asks for it.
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
        isHighlighted = true;
    }

    public void CountDown(float duration)
    {
        // Removing before adding keeps a single subscription, so repeated CountDown calls still
        // produce one OnTimerExpired per expiry.
        BlockTimer.OnExpired -= new System.Action(OnTimerExpired);
        BlockTimer.OnExpired += new System.Action(OnTimerExpired);
        BlockTimer.CountDown(duration);
    }

    public void CancelCountDown()
    {
        // Stops and hides the timer; the OnExpired handler stays subscribed.
        BlockTimer.Cancel();
        BlockTimer.gameObject.SetActive(false);
    }

    private void OnTimerExpired()
    {
        MazeController.BlockTimerExpired(this);
        BlockTimer.gameObject.SetActive(false);
    }
}
