using UnityEngine;
using System.Collections;

public class LetterMazeBlockController : MonoBehaviour
{
   
    #region "Public Fields"
    
    public AudioManager AudioManager;
    public GameObject[] DustParticles;
    public GameObject[] WaterParticles;
    public Transform BorderLeft;
    public Transform BorderRight;
    public Transform BorderTop;
    public Transform BorderBottom;
    public GameObject[] WeedPrefabs;
    public Color HighlightColor = Color.white;
    [HideInInspector]
    public LetterMazeMazeController MazeController;
    public BlockTimerController BlockTimer;
    #endregion

    #region "Private Fields"
    
    private tk2dSprite sprite;
    private tk2dSprite underlaymentSprite;
    private bool isDropping = false;
    private bool isHighlighted = false;
    [HideInInspector]
    public bool IsAnswer = false;
    [HideInInspector]
    public int X = -1;
    [HideInInspector]
    public int Y = -1;
    [HideInInspector]
    public int AnswerIndex = -1;
    private TextMesh letterText;
    private TextMesh letterTextShadow;
    private GameObject highlightParticle;
    private string letter = null;
    private const float kChanceOfCornerWeed = 0.5f;
    
    #endregion

    #region "Unity Messages"
    
    private void Awake() 
    {
       letterText = transform.FindChild("Surface/Text").GetComponent<TextMesh>();
       letterTextShadow = transform.FindChild("Surface/Shadow").GetComponent<TextMesh>();
       if (!Localization.IsEnglish)
       {
            Localization.LocalizeTextMesh(letterText, "X", Color.clear, new Vector2(20,20));       
            Localization.LocalizeTextMesh(letterTextShadow, "X", Color.clear, new Vector2(20,20));       
       }
       highlightParticle = transform.FindChild("HighlightParticle").gameObject;
       sprite = transform.FindChild("Surface").GetComponent<tk2dSprite>();
       
       // Rotate the sprites so we get some variability
       sprite.SetSprite("block-mud" + Random.Range(1,4));
       if (Random.value < .5f)
           sprite.FlipX = true;
       if (Random.value < .5f)
           sprite.FlipY = true;
           
       underlaymentSprite = transform.FindChild("Underlayment").GetComponent<tk2dSprite>();
       if (Random.value < .5f)
           underlaymentSprite.FlipX = true;
       if (Random.value < .5f)
           underlaymentSprite.FlipY = true;

       // Push the shadow back z a little randomly so shadows are not stacked on each other
       underlaymentSprite.transform.Translate(0,0,Random.value);

       // Push the borders back z a little bit so the weeds that are aligned to them stay infront
       
       BorderLeft.Translate(0,0,-Random.value);
       BorderRight.Translate(0,0,-Random.value);
       BorderBottom.Translate(0,0,-Random.value);
       BorderTop.Translate(0,0,-Random.value);
       
       // Corner weeds
       if (Random.value < kChanceOfCornerWeed)
          addWeed(BorderTop,new Vector3(225,0,0),Random.Range(0,WeedPrefabs.Length)); // Top left
       if (Random.value < kChanceOfCornerWeed)
          addWeed(BorderRight,new Vector3(225,0,0),Random.Range(0,WeedPrefabs.Length)); // Top right
       if (Random.value < kChanceOfCornerWeed)
          addWeed(BorderBottom,new Vector3(225,0,0),Random.Range(0,WeedPrefabs.Length)); // Bottom right
       if (Random.value < kChanceOfCornerWeed)
          addWeed(BorderLeft,new Vector3(225,0,0),Random.Range(0,WeedPrefabs.Length)); // Bottom left

       // Weeds along each border
       addWeeds(BorderTop);
       addWeeds(BorderRight);
       addWeeds(BorderBottom);
       addWeeds(BorderLeft);
       
       HasBorderBottom = false;
       HasBorderLeft = false;
    }
 
    private void addWeeds(Transform border) 
    {
       float minPosition = -200;
       float maxPosition = 200;
       float currentPosition = minPosition;
       float dir = 1;
       if (Random.value < 0.5f) 
       {
          currentPosition = 200f;
          dir = -1f;
       }
       
       while (currentPosition >= minPosition && currentPosition <= maxPosition) 
       {
          Vector3 weedPosition = new Vector3(currentPosition, 0, -Random.value - 1);
          int weedIndex = Random.Range(1,WeedPrefabs.Length);
          GameObject g = Instantiate(WeedPrefabs[weedIndex]) as GameObject;
          g.SetActive(true);
          g.transform.parent = border;
          g.transform.localPosition = weedPosition;
          g.transform.Rotate(0,0,Random.Range(0f,360f));
          currentPosition += Random.Range(20f,70f) * dir;
       }
    }
 
    private void addWeed(Transform border, Vector3 localPosition, int weedIndex) 
    {
       localPosition.z = -1 - Random.value; // Draw the weed just infront of the border, but behind the letter block
       if (weedIndex == 0)
          localPosition.z -= 1;
       GameObject g = Instantiate(WeedPrefabs[weedIndex]) as GameObject;
       g.SetActive(true);
       g.transform.parent = border;
       g.transform.localPosition = localPosition;
       g.transform.Rotate(0,0,Random.Range(0f,360f));

    }
   
    #endregion

    #region "Public Methods"
    
    public IEnumerator Drop(Transform currentContainer)
    {
        
        if (isDropping)
            yield break;
        
        isDropping = true;

        AudioManager.Play("BlockCollapse");
 
        var defaultPosition = sprite.transform.position;
        // Shake the block slightly for emphasis
        for (var i=0; i < 30; i++) 
        {
            var shakePosition = defaultPosition + new Vector3(Random.Range(-5,5),Random.Range(-5,5),0);
            yield return StartCoroutine(Vector3Easing.MoveTo(sprite.transform, shakePosition, 0.05f, Vector3Easing.EaseTypeEnum.Linear));
        }

        // Kick up dust
        foreach(var dustParticle in DustParticles)
        {
            dustParticle.SetActive(true);
        }
        
        // Make the block the same size as the water
        StartCoroutine(Vector3Easing.ScaleBy(transform, new Vector3 (.7f,.7f,.7f),.25f,Vector3Easing.EaseTypeEnum.Linear));
        
        // Make the block sink into the water
        AudioManager.Play("BlockSplash");
        
        // Move the block slightly in front of the water
        transform.Translate(0,0,5);
        
        yield return StartCoroutine(Vector3Easing.MoveBy(transform, new Vector3 (10,-40,0),.25f,Vector3Easing.EaseTypeEnum.Linear));
        
        
        foreach(var waterParticle in WaterParticles)
        {
            waterParticle.SetActive(true);
        }
        
        // Rotate and drop the letter block in a random direction
        StartCoroutine(Vector3Easing.RotateBy(transform, new Vector3 (0,0,Random.Range(-35,35)),Random.Range(1f,2f), Vector3Easing.EaseTypeEnum.EaseOutQuad));
        
        // Move the block to the game board object
        transform.parent = currentContainer;
        
        // Leave the block for a couple of minutes and then destroy it
        yield return new WaitForSeconds(120);
        gameObject.SetActive(false);
        
    }
  
    public void DestroyBlockIfDropped()
    {
        if (isDropping)
        {
            gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Whether or not the block has a border at the top of the block. If not, the 
    /// border jumps to the parent block at instantiation time
    /// </summary>
    /// <value>
    /// <c>true</c> if has border top; otherwise, <c>false</c>.
    /// </value>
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
    
    /// <summary>
    /// Whether or not the block has a border at the bottom of the block. If not, the 
    /// border jumps to the parent block at instantiation time
    /// </summary>
    /// <value>
    /// <c>true</c> if has border bottom; otherwise, <c>false</c>.
    /// </value>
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
    /// <summary>
    /// Whether or not the block has a border at the left of the block. If not, the 
    /// border jumps to the parent block at instantiation time
    /// </summary>
    /// <value>
    /// <c>true</c> if has border left; otherwise, <c>false</c>.
    /// </value>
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

    /// <summary>
    /// Whether or not the block has a border at the right of the block. If not, the 
    /// border jumps to the parent block at instantiation time
    /// </summary>
    /// <value>
    /// <c>true</c> if has border right; otherwise, <c>false</c>.
    /// </value>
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
    /// Reparent's the letter block's left border onto this transform so it can
    /// live past the lifetime of the letter block. This is an optimization for
    /// preventing multiple borders wrapping the same blocks
    /// </summary>
    /// <param name='block'>
    /// Block.
    /// </param>
    public void TakeBorderLeft(LetterMazeBlockController block)
    {
        block.BorderLeft.parent = this.transform;
    }

    /// <summary>
    /// Reparent's the letter block's right border onto this transform so it can
    /// live past the lifetime of the letter block. This is an optimization for
    /// preventing multiple borders wrapping the same blocks
    /// </summary>
    /// <param name='block'>
    /// Block.
    /// </param>
    public void TakeBorderRight(LetterMazeBlockController block)
    {
        block.BorderRight.parent = this.transform;
    }

    /// <summary>
    /// Reparent's the letter block's top border onto this transform so it can
    /// live past the lifetime of the letter block. This is an optimization for
    /// preventing multiple borders wrapping the same blocks
    /// </summary>
    /// <param name='block'>
    /// Block.
    /// </param>
    public void TakeBorderTop(LetterMazeBlockController block)
    {
        block.BorderTop.parent = this.transform;
    }
    /// <summary>
    /// Reparent's the letter block's bottom border onto this transform so it can
    /// live past the lifetime of the letter block. This is an optimization for
    /// preventing multiple borders wrapping the same blocks
    /// </summary>
    /// <param name='block'>
    /// Block.
    /// </param>    
    public void TakeBorderBottom(LetterMazeBlockController block)
    {
        block.BorderBottom.parent = this.transform;
    }

    /// <summary>
    /// Gets or sets the letter that is displayed on the block in upper case.
    /// If set to null, no letter will be displayed.
    /// </summary>
    /// <value>
    /// The letter.
    /// </value>
    public string Letter
    {
        get
        {
           return letter; 
        }
        set
        {
            if (value == string.Empty) 
            {
                value = null;
            }
            letter = value;
            if (letter != null) 
            {
               letterText.text = letter;
            }
            else
            {
               letterText.text = string.Empty;
            }

            // Make the shadow match what we're displaying
            letterTextShadow.text = letterText.text;
        }
        
    }
    
     
   /// <summary>
   /// Highlights the block to show it's a button.
   /// </summary>
   /// <param name='emitParticle'>
   /// Whether or not one should show the initial highlight particle.
   /// </param>
   public void Highlight (bool emitParticle) 
   {
       if (emitParticle && highlightParticle != null) 
       {
           highlightParticle.SetActive(true);
           highlightParticle = null;
       }
 
       if (isHighlighted) 
       {
          return ;
       }
       
       Material m = letterText.renderer.material;
       m.color = this.HighlightColor;
       letterText.renderer.material = m;
       
       isHighlighted = true;
   }

   /// <summary>
   /// Counts down, which is a countdown controller. If time runs out, will inform its hosting
   /// LetterMazeMazeController that the block has timed out and the block has been destroyed.
   /// </summary>
   /// <param name='duration'>
   /// Duration.
   /// </param>
   public void CountDown(float duration)
    {
        BlockTimer.OnExpired -= OnTimerExpired;
        BlockTimer.OnExpired += OnTimerExpired;
        BlockTimer.gameObject.SetActive(true);
        BlockTimer.CountDown(duration);   
    }

   /// <summary>
   /// Cancel the countdown, if its shown.
   /// </summary>
   public void CancelCountDown()
   {
       BlockTimer.Cancel();
       BlockTimer.gameObject.SetActive(false); 
   }

    #endregion
    
    #region "Event Handlers"
    
    /// <summary>
    /// Raises the block timer expired event. Informs the Maze controller that the block has
    /// been destroyed and turns off the counter
    /// </summary>
    private void OnTimerExpired()
    {
        MazeController.BlockTimerExpired(this);
        BlockTimer.gameObject.SetActive(false);
    }
    #endregion
    
}
