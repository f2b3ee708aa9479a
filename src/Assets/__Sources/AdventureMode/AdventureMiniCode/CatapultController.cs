/*
 * Runs a slingshot that carries an arriving actor along a child path onto a flower, lets the
 * player drag the flower back, and launches the actor along the pull. OnTriggerEnter starts load,
 * which raises OnLoading, walks the path, parents the actor to the flower, raises OnLoaded and
 * enables pulling. Touch handlers track one drag on the bug, move the flower within a clamped box
 * and keep the two rods attached to it. On release, a pull that is too short or too shallow
 * springs the flower back; otherwise launch detaches the actor and raises OnLaunch.
 */
using UnityEngine;
using System.Collections;

public class CatapultController : MonoBehaviour
{
    public CatapultRodController RodLeft;
    public CatapultRodController RodRight;

    /// <summary>
    /// Once set, further trigger entries are ignored, so only one actor is taken on.
    /// </summary>
    private bool isLoaded = false;
    private bool isDragging = false;
    private bool canPull = false;
    private PathController loadingPath = null;
    private ActorController bug = null;

    [HideInInspector]
    public AdventureGameController GameController;

    private Transform flowerTransform = null;
    /// <summary>
    /// The id of the touch that started the drag; move and end events from other touches are
    /// ignored.
    /// </summary>
    private int dragTouchId = -1;
    private Vector3 flowerOriginalLocalPosition = Vector3.zero;
    /// <summary>
    /// Rod anchor points are read in OnEnable, and their z is matched to the flower end on each
    /// update.
    /// </summary>
    private Vector3 postLeftPosition = Vector3.zero;
    private Vector3 postRightPosition = Vector3.zero;

    public event System.Action<CatapultController> OnLoading;
    public event System.Action<CatapultController> OnLoaded;
    public event System.Action<CatapultController, Vector3> OnLaunch;

    void Awake()
    {
        flowerTransform = transform.FindChild("Flower");
        flowerOriginalLocalPosition = flowerTransform.localPosition;

        loadingPath = GetComponentInChildren<PathController>();

        RodLeft.gameObject.SetActive(true);
        RodRight.gameObject.SetActive(true);
    }

    public bool CanPull
    {
        get { return canPull; }
        set
        {
            canPull = value;
        }
    }

    void OnEnable()
    {
        postLeftPosition = RodLeft.transform.position;
        postRightPosition = RodRight.transform.position;
        updateRods();

        TouchManager.OnTouchStarted += OnTouchStarted;
        TouchManager.OnTouchMoved += OnTouchMoved;
        TouchManager.OnTouchEnded += OnTouchEnded;
    }

    void OnDisable()
    {
        TouchManager.OnTouchStarted -= OnTouchStarted;
        TouchManager.OnTouchMoved -= OnTouchMoved;
        TouchManager.OnTouchEnded -= OnTouchEnded;
    }

    private void OnTouchStarted(TouchManagerTouch touch)
    {
        if (!canPull || isDragging)
        {
            return;
        }

        // A drag can start only on the bug's collider, and only while pulling is allowed and no
        // other drag is running.
        if (!TouchManager.HitsCollider(touch, GameController.Bug.collider))
        {
            return;
        }

        isDragging = true;
        dragTouchId = touch.id;
    }

    private void OnTouchMoved(TouchManagerTouch touch)
    {
        if (!isDragging || touch.id != dragTouchId)
        {
            return;
        }

        Vector3 movePosition = flowerTransform.parent.InverseTransformPoint(touch.lastPosition);
        movePosition.z = flowerOriginalLocalPosition.z;
        // The flower is held to x in -500..500 and y in -700..0 in its parent's space, so it can
        // be pulled sideways and back but never forward.
        movePosition.x = Mathf.Clamp(movePosition.x, -500f, 500f);
        movePosition.y = Mathf.Clamp(movePosition.y, -700f, 0f);
        flowerTransform.localPosition = movePosition;

        updateRods();
    }

    private void OnTouchEnded(TouchManagerTouch touch)
    {
        if (!isDragging || touch.id != dragTouchId)
        {
            return;
        }

        isDragging = false;

        Vector3 endPosition = flowerTransform.parent.InverseTransformPoint(touch.lastPosition);
        endPosition.z = flowerOriginalLocalPosition.z;
        // The pull reversed. From an origin (0,0), a release at (100,-400) gives (-100,400):
        // squared length 170000 and y 400, so it launches.
        Vector3 launchVector = flowerOriginalLocalPosition - endPosition;
        // A pull with squared length under 200 (about 14 units) or less than 150 upward just
        // springs back.
        if (launchVector.sqrMagnitude < 200f || (launchVector.y < 150f))
        {
            StartCoroutine(moveFlowerLocal(flowerOriginalLocalPosition, 0.25f));
            return;
        }

        StartCoroutine(launch(launchVector));
    }

    private IEnumerator moveFlowerLocal(Vector3 localPosition, float duration)
    {
        Vector3 startPosition = flowerTransform.localPosition;

        float time = 0f;
        // Time is clamped to 1, so the last step lands exactly on the flower's original local
        // position before the loop ends.
        while (time < 1f)
        {
            time = Mathf.Clamp01(time + Time.deltaTime / duration);
            flowerTransform.localPosition = Vector3Easing.linear(startPosition, flowerOriginalLocalPosition, time);
            updateRods();
            yield return null;
        }
    }

    private IEnumerator launch(Vector3 launchVector)
    {
        // Disabled first so no new drag can start while the flower snaps forward.
        CanPull = false;

        yield return StartCoroutine(moveFlowerLocal(flowerOriginalLocalPosition, 0.15f));

        Vector3 position = bug.transform.position;
        position.z = -1200f;
        bug.transform.position = position;
        // Turns the actor to face along the launch vector, less 90 degrees, then unparents it so
        // it no longer follows the flower.
        bug.transform.localEulerAngles = new Vector3(0f, 0f, PathController.AngleOfVector(launchVector) - 90f);
        bug.transform.parent = null;
        if (OnLaunch != null)
        {
            OnLaunch(this, launchVector);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (isLoaded)
        {
            return;
        }

        ActorController actor = other.GetComponent<ActorController>();
        if (actor == null)
        {
            return;
        }

        StartCoroutine(load(actor));
    }

    private IEnumerator load(ActorController actor)
    {
        bug = actor;

        if (OnLoading != null)
        {
            OnLoading(this);
        }

        // Waits two frames after OnLoading before marking the catapult loaded and moving the
        // actor.
        yield return null;
        yield return null;

        isLoaded = true;

        actor.StartMoving();

        //calculate path to flower
        Vector3[] fullPath = loadingPath.Path(-50f);
        // The child path's first and last points are dropped and the actor's own position is put
        // at the front, so the walk starts where it stands.
        Vector3[] path = PathController.SubPath(fullPath, 1, fullPath.Length - 2);
        path = PathController.AddPositionToStartOfPath(path, actor.transform.position);
        path = PathController.EqualizeBezierPath(path, 50f);
        path = PathController.ModifyPath(path, 0, path.Length - 1, true, true);
        float distance = PathController.PathLength(path);
        // The actor walks at 512 units per second along the smoothed path.
        float pathDuration = distance / 512f;
        yield return StartCoroutine(Vector3Easing.MovePath(actor.transform, path, pathDuration, null));

        actor.transform.parent = flowerTransform;
        yield return StartCoroutine(FloatEasing.RotateToLocal(actor.transform, 0f, 0.5f, FloatEasing.EaseTypeEnum.Linear));

        actor.StopMoving();

        if (OnLoaded != null)
        {
            OnLoaded(this);
        }

        CanPull = true;
    }

    /// <summary>
    /// Loads at once with no walk, no OnLoading and no OnLoaded, then allows pulling.
    /// </summary>
    public void Load(Transform bug)
    {
        ActorController actor = bug.GetComponent<ActorController>();
        this.bug = actor;
        isLoaded = true;
        actor.transform.parent = flowerTransform;
        StartCoroutine(FloatEasing.RotateToLocal(actor.transform, 0f, 0.1f, FloatEasing.EaseTypeEnum.Linear));

        CanPull = true;
    }

    //# Rod management

    private void updateRods()
    {
        // The rod ends sit 100 units left and right of the flower centre in its own space, so they
        // follow its moves and turns.
        Vector3 endPosition = new Vector3(-100f, 0f, 1f);
        endPosition = flowerTransform.TransformPoint(endPosition);
        postLeftPosition.z = endPosition.z;
        RodLeft.Connect(postLeftPosition, endPosition);

        endPosition = new Vector3(100f, 0f, 1f);
        endPosition = flowerTransform.TransformPoint(endPosition);
        postRightPosition.z = endPosition.z;
        RodRight.Connect(postRightPosition, endPosition);
    }
}
