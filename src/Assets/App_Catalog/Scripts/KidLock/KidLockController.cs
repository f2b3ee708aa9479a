/*
 * Runs a multiplication challenge on a touch panel. Show is a coroutine: it resets the result
 * flags, builds a question, slides the panel in from the left over a dimming layer, then polls
 * each frame until OnTouchStarted sets isFinished. The touch handler appends digit keys to
 * AnswerText and judges the entry once it has as many digits as the answer; the close button, or a
 * touch on the dimming layer outside the panel, cancels. Show then slides the panel out to the
 * right and deactivates it, after which IsUnlocked reports the outcome.
 */
using UnityEngine;
using System.Collections;
using com.galbevex.toolkit.common;

namespace com.galbevex.toolkit.kidlock
{
	public class KidLockController : MonoBehaviour
	{
        private const float kZ = -1000f;

        public TextMesh QuestionText;
        public TextMesh AnswerText;
        public Collider CloseCollider;
        public TextMesh TitleText;
        public Collider ClearCollider;
        public Collider[] NumberColliders;
        public tk2dSprite WrongSprite;
        public Transform DimmingLayer;
        public AudioSource CorrectAudio;
        public AudioSource WrongAudio;

        private CameraController cameraController;

	    private bool isEnabled;
	    private bool isFinished;
	    private bool isCorrect;
        private bool isCancelled;

        private int answer;

        private void Awake()
        {
            Localization.LocalizeGameObject("(kidlock)", transform, "TitleText", null, Color.clear, new Vector2(6, 6), 350f);
            Localization.LocalizeGameObject("(kidlock)", transform, "ClearText/Text", null, Color.clear, new Vector2(6, 6), 300f);
            Localization.LocalizeGameObject("(kidlock)", transform, "ClearText/Highlight", null, Color.clear, new Vector2(6, 6), 300f);
        }

        /// <summary>
        /// True only after the last Show ended with a correct answer; Show resets it to false at
        /// its start, and a wrong answer or a cancel leaves it false.
        /// </summary>
        public bool IsUnlocked
        {
            get { return isCorrect; }
        }

        private void OnEnable()
        {
            TouchManager.OnTouchStarted += OnTouchStarted;
        }

        private void OnDisable()
        {
            TouchManager.OnTouchStarted -= OnTouchStarted;
        }

        /// <summary>
        /// Picks one of 13 fixed factor pairs; Random.Range with int arguments excludes 13, so
        /// cases 0 to 12 are all reachable and the 1 and 1 defaults are never kept. Every pair
        /// gives a two-digit answer from 20 to 90, e.g. case 9 gives 10 and 6, answer 60.
        /// </summary>
        private void questionCreate()
        {
            int x = 1;
            int y = 1;

            switch (Random.Range(0, 13))
            {
                case 0:
                    x = 5;
                    y = 4;
                    break;
                case 1:
                    x = 5;
                    y = 5;
                    break;
                case 2:
                    x = 5;
                    y = 6;
                    break;
                case 3:
                    x = 5;
                    y = 7;
                    break;
                case 4:
                    x = 5;
                    y = 8;
                    break;
                case 5:
                    x = 5;
                    y = 9;
                    break;
                case 6:
                    x = 5;
                    y = 10;
                    break;
                case 7:
                    x = 10;
                    y = 4;
                    break;
                case 8:
                    x = 10;
                    y = 5;
                    break;
                case 9:
                    x = 10;
                    y = 6;
                    break;
                case 10:
                    x = 10;
                    y = 7;
                    break;
                case 11:
                    x = 10;
                    y = 8;
                    break;
                case 12:
                    x = 10;
                    y = 9;
                    break;
            }

            // Half the time the factors are swapped, so case 9 may show 6x10= instead of 10x6=;
            // the answer is the same.
            if (Random.value < 0.5f)
            {
                int t = x;
                x = y;
                y = t;
            }

            answer = x*y;

            QuestionText.text = string.Format("{0}x{1}=", x, y);
            AnswerText.text = string.Empty;
        }

        /// <summary>
        /// Run it with StartCoroutine; it finishes only after the player answers or cancels.
        /// Setting instantly skips only the entrance animation, while the exit always animates.
        /// </summary>
        public IEnumerator Show(bool instantly)
        {
            isEnabled = false;
            isFinished = false;
            isCorrect = false;
            isCancelled = false;

            cameraController = Camera.main.GetComponent<CameraController>();
            cameraController.InitializeCamera();

            WrongSprite.renderer.enabled = false;

            questionCreate();

            Vector3 showPosition = cameraController.Center;
            showPosition.z = kZ;

            Vector3 hidePosition = showPosition;
            // The entrance starts 2048 units left of the camera centre, and the exit goes 2048
            // units to the right.
            hidePosition.x -= 2048f;

            gameObject.SetActive(true);

            if (instantly)
            {
                transform.position = showPosition;
                FloatEasing.SetAlphaTK2D(DimmingLayer, 0.75f);
                DimmingLayer.renderer.enabled = true;
            }
            else
            {
                transform.position = hidePosition;
                FloatEasing.SetAlphaTK2D(DimmingLayer, 0f);
                DimmingLayer.renderer.enabled = true;

                // The fade is started but not awaited, so it runs alongside the 0.5 s slide, which
                // is awaited.
                StartCoroutine(FloatEasing.FadeToTK2D(DimmingLayer, 0.75f, 0.5f));
                yield return StartCoroutine(Vector3Easing.MoveTo(transform, showPosition, 0.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
            }

            // Touches are ignored until this point, so input during the slide-in is dropped.
            isEnabled = true;

            while (!isFinished)
            {
                yield return null;
            }

            // After an answer, a half-second pause keeps the correct or wrong feedback visible; a
            // cancel skips it.
            if (!isCancelled)
            {
                yield return new WaitForSeconds(0.5f);   
            }

            hidePosition = showPosition;
            hidePosition.x += 2048f;

            StartCoroutine(FloatEasing.FadeToTK2D(DimmingLayer, 0f, 0.5f));
            yield return StartCoroutine(Vector3Easing.MoveTo(transform, hidePosition, 0.5f, Vector3Easing.EaseTypeEnum.EaseInQuad));

            DimmingLayer.renderer.enabled = false;
            gameObject.SetActive(false);
        }

	    private void OnTouchStarted(TouchManagerTouch touch)
	    {
             // Blocks input during the animations and after a result, so each Show gets one answer
             // or one cancel.
             if(!isEnabled || isFinished)
        	 {
        		return;
        	 }

        	 if (TouchManager.HitsCollider(touch, ClearCollider))
        	 {
        		audio.Play();
                AnswerText.text = string.Empty;
        		return;
        	 }

    	     // A key's index in NumberColliders is the digit it types, so element 0 must be the 0
    	     // key.
    	     for (int i = 0; i < NumberColliders.Length; i++)
    	     {
    		    Collider collider = NumberColliders[i];

    		    if (TouchManager.HitsCollider(touch, collider))
        		{
        		    audio.Play();
                    AnswerText.text = AnswerText.text + i.ToString();

                    // Every answer has two digits, so the entry is judged at the second key: for
                    // answer 35, pressing 3 then 5 is correct, while 0 then 7 parses to 7 and is
                    // wrong.
                    if (AnswerText.text.Length >= answer.ToString().Length)
                    {
                        isCorrect = false;
                        int typedAnswer = 0;

                        if (int.TryParse(AnswerText.text, out typedAnswer))
                        {
                            if (typedAnswer == answer)
                            {
                                isCorrect = true;
                            }
                        }

                        if (isCorrect)
                        {
                            CorrectAudio.Play();
                        }
                        else
                        {
                            WrongAudio.Play();
                            WrongSprite.renderer.enabled = true;
                        }

                        // Ends input and lets Show's wait loop go on to the exit.
                        isFinished = true;
                    }
        		}
    	    }

            // Setting isCancelled makes Show skip the feedback pause.
            if (TouchManager.HitsCollider(touch, CloseCollider))
    	    {
    		     audio.Play();
    		     isCorrect = false;
    		     isFinished = true;
                 isCancelled = true;
                 return;
    	    }

    	    // A touch on the dimming layer but outside the panel's own collider also cancels,
    	    // without the click sound.
    	    if( TouchManager.HitsCollider(touch, DimmingLayer.collider) && !TouchManager.HitsCollider(touch, this.collider))
    	    {
    		    isCorrect = false;
    		    isFinished = true;
                isCancelled = true;
    		    return;
    	    }
	    }
	}
}
