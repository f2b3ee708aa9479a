/*
 * Runs a single question: it shows jewels in two ten-frames, lets the player tap jewels to count
 * them aloud, and offers three numbered floor switches. The tile calls ConfigureCount or
 * ConfigureAdd once, which sets the answer, places the jewels and fills jewelColliders for touch
 * handling. It also writes the shuffled choices onto the switches and records which one is right.
 * A switch press goes through OnSwitched: the right one calls the tile's SwitchCorrect and sends
 * the question's bug off toward GatePosition, and a wrong one calls the tile's WrongAnswer.
 * isAnswered stops jewel tapping once the question is solved.
 */
using System.Collections;
using UnityEngine;

public class CountingSwitchesQuestionController : MonoBehaviour
{
    /// <summary>
    /// Final scale the count label grows to from zero.
    /// </summary>
    private const float kTapCountScale = 20.0f;
    /// <summary>
    /// Number of choices. The Configure methods label Switches[0..2], so Switches needs at least
    /// three entries.
    /// </summary>
    private const int kSwitchCount = 3;

    public AdventureSwitchFloorController[] Switches;
    public GameObject JewelPrefab;
    
    public Transform TenFrame1;
    public Transform TenFrame2;
    public GameObject TapCount;
    public GameObject HelpSprite;
    public GameObject CountedSprite;

    public GameObject[] GuardPrefabs;

    [HideInInspector]
    public AdventureCountingSwitchesTileController TileController;
    [HideInInspector]
    public Vector3 GatePosition = Vector3.zero;

    private int answer;
    /// <summary>
    /// Index into Switches of the switch showing the correct answer.
    /// </summary>
    private int answerIndex;

    /// <summary>
    /// Sized to the total jewel count by the Configure methods. jewelColliderIndex counts how many
    /// have been filled, and OnTouchStarted only scans that many.
    /// </summary>
    private Collider[] jewelColliders;
    private int jewelColliderIndex;
    
    /// <summary>
    /// Running spoken count of jewels tapped so far, starting at 1 on the first tap.
    /// </summary>
    private int tapCountIndex;

    private bool isAnswered;

    public int Answer
    {
        get
        {
            return this.answer;
        }
    }
    
	private void Awake()
	{
		// Every switch reports presses to OnSwitched.
		foreach (AdventureSwitchController s in this.Switches) {
            s.OnSwitched += this.OnSwitched;
		}
	}

    private void OnEnable()
    {
        TouchManager.OnTouchStarted += this.OnTouchStarted;
    }

    private void OnDisable()
    {
        TouchManager.OnTouchStarted -= this.OnTouchStarted;
    }

    /// <summary>
    /// Among the jewels the touch hits, picks the one whose centre is nearest by squared distance.
    /// The -1 starting value means none has been found yet. At most one jewel is counted per touch.
    /// </summary>
    private void OnTouchStarted(TouchManagerTouch touch)
    {
        if (this.isAnswered)
            return;

        Collider currentCollider = null;
        float currentDistance = -1;
        for (int x = 0; x < this.jewelColliderIndex; x++)
        {
            Collider c = this.jewelColliders[x];
            if (TouchManager.HitsCollider(touch, c))
            {
                float distance = (touch.lastPosition - c.transform.position).sqrMagnitude;
                if (distance < currentDistance || currentDistance < 0)
                {
                    currentDistance = distance;
                    currentCollider = c;
                }
            }
        }
        if (currentCollider != null)
        {
            StartCoroutine(this.handleTapCount(currentCollider));
        }
    }

    private IEnumerator handleTapCount(Collider jewelCollider)
    {
        // Turns off the jewel's collider at once, so tapping it again does not count it a second
        // time.
        jewelCollider.enabled = false;

        this.tapCountIndex++;
        // Plays the voice clip keyed by the new count, for example "3" on the third tap. The tile
        // loaded these for 1–20.
        TileController.AudioManager.Play(this.tapCountIndex.ToString());
        // Holds the bug still for one frame, the frame of this tap, then re-enables it after the
        // yield below.
        this.TileController.GameController.Bug.IsEnabled = false;
        
        GameObject countObject = Instantiate(this.TapCount) as GameObject;
        countObject.SetActive(true);
        countObject.transform.parent = transform;
        // The copy of the count label keeps the template's x and y but sits at z -1200.
        countObject.transform.localPosition = new Vector3(this.TapCount.transform.localPosition.x,
                                                          this.TapCount.transform.localPosition.y,
                                                          -1200);
        TextMesh[] textMeshes = countObject.GetComponentsInChildren<TextMesh>();
        foreach (TextMesh textMesh in textMeshes)
        {
            textMesh.text = this.tapCountIndex.ToString();
        }
        // Starts at zero scale so the ease below grows it to kTapCountScale over one second before
        // it is destroyed.
        countObject.transform.localScale = Vector3.zero;

        yield return null;
        
        this.TileController.GameController.Bug.IsEnabled = true;
        
        GameObject countedSprite = Instantiate(this.CountedSprite) as GameObject;
        countedSprite.SetActive(true);
        countedSprite.transform.parent = transform;
        // Marks the jewel as counted with a sprite placed 2 units further along z than the jewel.
        countedSprite.transform.position = jewelCollider.transform.position + new Vector3(0, 0, 2);

        yield return StartCoroutine(Vector3Easing.ScaleTo(countObject.transform,
                                                          new Vector3(kTapCountScale, kTapCountScale, kTapCountScale),
                                                          1.0f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
        Destroy(countObject);
    }

    /// <summary>
    /// Finds which switch index was pressed. If it is answerIndex, the question is marked answered
    /// and plays the answer's number. It then disables the sign and all switches, blanks the other
    /// switches' labels, and starts the tile's SwitchCorrect together with the bug's flight.
    /// Otherwise the pressed switch shows an X and the wrong-answer path runs.
    /// </summary>
    private void OnSwitched(AdventureSwitchController switchController)
    {
        for (int x = 0; x < this.Switches.Length; x++)
        {
            if (this.Switches[x].Equals(switchController)) {
                if (this.answerIndex == x) {
                    this.isAnswered = true;
                    TileController.AudioManager.Play(this.answer.ToString());
                    
                    AdventureSignController signController = GetComponentInChildren<AdventureSignController>();
                    if (signController != null) {
                        signController.IsEnabled = false;
                    }
                    foreach (AdventureSwitchFloorController s in this.Switches) {
                        s.IsEnabled = false;

                        if (!switchController.Equals(s))
                        {
                            TextMesh[] textMeshes = s.gameObject.GetComponentsInChildren<TextMesh>();
                            foreach (TextMesh textMesh in textMeshes)
                            {
                                textMesh.text = string.Empty;
                            }
                        }
                    }
                    StartCoroutine(this.TileController.SwitchCorrect(switchController));
                    StartCoroutine(this.fleeBug());
                }
                else
                {
                    ((AdventureSwitchFloorController) switchController).ShowX();
                    StartCoroutine(this.wrongAnswer());
                }
            }
        }
    }

    /// <summary>
    /// Sends the child named "Bug" along a curve and destroys it at the end. The curve starts at
    /// its position at z -1200, moves 200 units sideways from its facing, passes the gate, then
    /// goes 3072 units beyond, turned by -30 to 29 degrees.
    /// </summary>
    private IEnumerator fleeBug()
    {
        ActorController bugActor = transform.FindChild("Bug").GetComponent<ActorController>();
        bugActor.StartMoving();

        Vector3[] path = new Vector3[4];
        path[0] = bugActor.transform.position;
        path[0].z = -1200.0f;

        path[1] = path[0] + PathController.ProjectedOffset(bugActor.transform.eulerAngles.z + 90, 200);
        path[2] = this.GatePosition;
        path[2].z = path[0].z;
        path[3] = path[2] + PathController.ProjectedOffset(PathController.AngleBetween(path[1], path[2]) + UnityEngine.Random.Range(-30, 30),
                                                           3072f);
        
        // Resamples the four control points into a 100-point Bezier path before the 2-second move.
        path = PathController.EqualizeBezierPath(path, 100);
        path = PathController.ModifyPath(path, 0, path.Length-1, true, true);
        yield return StartCoroutine(Vector3Easing.MovePath(bugActor.transform, path, 2.0f, FloatEasing.EaseTypeEnum.EaseInQuad));

        Destroy(bugActor.gameObject);
    }

    private IEnumerator wrongAnswer()
    {
        this.TileController.GameController.IsEnabled = false;

        // Passes the question's bug to the tile, which shows the exclamation and carries the bug
        // back to the entry.
        ActorController bugActor = transform.FindChild("Bug").GetComponent<ActorController>();
        StartCoroutine(this.TileController.WrongAnswer(bugActor));

        yield break;
    }

	/// <summary>
	/// Picks an answer from min to max (Random.Range on ints excludes the upper bound, hence max +
	/// 1). It redraws while the answer equals dontEqualValue, so min..max must hold at least one
	/// other value.
	/// </summary>
	public void ConfigureCount (int min, int max, int dontEqualValue)
	{
        do
        {
            this.answer = UnityEngine.Random.Range(min, max + 1);
        } while (this.answer == dontEqualValue);
        
        // The first frame holds up to 10 jewels and the rest go in the second: 13 gives 10 and 3,
        // 10 gives 10 and 0.
        int tenFrameOneCount = (this.answer < 10) ? this.answer : 10;
        int tenFrameTwoCount = (this.answer > 10) ? this.answer - 10 : 0;

        // One random colour from the first four enum values (0–3) is used for every jewel.
        JewelController.ColorEnum color = (JewelController.ColorEnum) UnityEngine.Random.Range(0, 4);

        this.jewelColliders = new Collider[tenFrameOneCount + tenFrameTwoCount];

        this.showNumber(this.TenFrame1, tenFrameOneCount, color);
        this.showNumber(this.TenFrame2, tenFrameTwoCount, color);

        int[] possibleAnswers = new int[kSwitchCount];
        int possibleAnswerCount = 1;
        possibleAnswers[0] = this.answer;
        while (possibleAnswerCount < kSwitchCount)
        {
            // Distractors are the answer plus -7 to 6. Values below 1 and repeats are turned into
            // 0 and rejected, so the three choices are distinct and positive. For answer 2,
            // candidates range from -5 to 8, and only 1 and 3–8 can be kept.
            int tryAnswer = this.answer + UnityEngine.Random.Range(-7, 7);
            if (tryAnswer < 1) tryAnswer = 0;
            for (int x = 0; x < possibleAnswerCount; x++)
            {
                if (possibleAnswers[x] == tryAnswer) tryAnswer = 0;
            }
            if (tryAnswer != 0)
            {
                possibleAnswers[possibleAnswerCount++] = tryAnswer;
            }
        }
        // Swaps each slot with a random slot, so the correct answer can end up on any switch.
        for (int x = 0; x < possibleAnswerCount; x++)
        {
            int randomOrderIndex = UnityEngine.Random.Range(0, possibleAnswerCount);
            if (randomOrderIndex != x)
            {
                int swapOut = possibleAnswers[x];
                possibleAnswers[x] = possibleAnswers[randomOrderIndex];
                possibleAnswers[randomOrderIndex] = swapOut;
            }
        }
        // Labels the switches and records answerIndex. This runs after the shuffle, so the index
        // matches the switch that shows the answer.
        for (int x = 0; x < possibleAnswerCount; x++)
        {
            TextMesh[] textMeshes = this.Switches[x].GetComponentsInChildren<TextMesh>();
            foreach (TextMesh textMesh in textMeshes)
            {
                textMesh.text = possibleAnswers[x].ToString();
            }
            if (this.answer == possibleAnswers[x])
            {
                this.answerIndex = x;
            }
        }
	}
	

    /// <summary>
    /// Draws two addends from numberMin to numberMax until their sum lies within
    /// answerMin..answerMax and differs from dontEqualValue. After 1001 tries it stops and keeps
    /// the last draw even if that draw fails the checks.
    /// </summary>
    public void ConfigureAdd(int numberMin, int numberMax, int answerMin, int answerMax, int dontEqualValue)
    {
        int addOne = 0, addTwo = 0;
        for (int x = 0; true; x++)
        {
            bool errorFound = false;
            addOne = UnityEngine.Random.Range(numberMin, numberMax + 1);
            addTwo = UnityEngine.Random.Range(numberMin, numberMax + 1);
            this.answer = addOne + addTwo;
            if (this.answer < answerMin || this.answer > answerMax)
            {
                errorFound = true;
            }
            if (this.answer == dontEqualValue)
            {
                errorFound = true;
            }
            if (!errorFound)
            {
                break;
            }
            if (x >= 1000) break;
        }

        // One collider slot per jewel. The addends go in separate frames, each showing its own
        // count.
        this.jewelColliders = new Collider[addOne + addTwo];

        JewelController.ColorEnum colorOne = (JewelController.ColorEnum) UnityEngine.Random.Range(0, 4);
        JewelController.ColorEnum colorTwo = colorOne;
        // Redraws until the second colour differs from the first, so the two addends look
        // different.
        while (colorOne == colorTwo)
            colorTwo = (JewelController.ColorEnum) UnityEngine.Random.Range(0, 4);
        
        this.showNumber(this.TenFrame1, addOne, colorOne);
        this.showNumber(this.TenFrame2, addTwo, colorTwo);

        int[] possibleAnswers = new int[kSwitchCount];
        int possibleAnswerCount = 1;
        possibleAnswers[0] = this.answer;
        while (possibleAnswerCount < kSwitchCount)
        {
            int tryAnswer = this.answer + UnityEngine.Random.Range(-7, 7);
            if (tryAnswer < 1) tryAnswer = 0;
            for (int x = 0; x < possibleAnswerCount; x++)
            {
                if (possibleAnswers[x] == tryAnswer) tryAnswer = 0;
            }
            if (tryAnswer != 0)
            {
                possibleAnswers[possibleAnswerCount++] = tryAnswer;
            }
        }
        for (int x = 0; x < possibleAnswerCount; x++)
        {
            int randomOrderIndex = UnityEngine.Random.Range(0, possibleAnswerCount);
            if (randomOrderIndex != x)
            {
                int swapOut = possibleAnswers[x];
                possibleAnswers[x] = possibleAnswers[randomOrderIndex];
                possibleAnswers[randomOrderIndex] = swapOut;
            }
        }
        for (int x = 0; x < possibleAnswerCount; x++)
        {
            TextMesh[] textMeshes = this.Switches[x].GetComponentsInChildren<TextMesh>();
            foreach (TextMesh textMesh in textMeshes)
            {
                textMesh.text = possibleAnswers[x].ToString();
            }
            if (this.answer == possibleAnswers[x])
            {
                this.answerIndex = x;
            }
        }
    }

    /// <summary>
    /// Places count jewels on the frame's children "Point0", "Point1" and so on, so the frame needs
    /// a point for each jewel. Each jewel gets a small random tilt and the given colour.
    /// </summary>
    private void showNumber(Transform tenFrame, int count, JewelController.ColorEnum color)
    {
        for (int x = 0; x < count; x++)
        {
            GameObject jewel = Instantiate(this.JewelPrefab) as GameObject;
            jewel.transform.parent = tenFrame;
            jewel.transform.position = tenFrame.FindChild("Point" + x).position;
            jewel.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            jewel.transform.Rotate(0, 0, UnityEngine.Random.Range(-45, 45));
            jewel.GetComponent<JewelController>().Color = color;
            // Adds each jewel's collider to the shared array, so OnTouchStarted can find taps on
            // jewels from both frames.
            this.jewelColliders[this.jewelColliderIndex++] = jewel.collider;
        }
    }
}
