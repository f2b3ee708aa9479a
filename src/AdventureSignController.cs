/*
 * Creates a word bubble as a child of the sign when the sign wakes, and shows that bubble when an
 * actor walks into the sign's trigger. OnTriggerEnter checks three things in order: the sign is
 * enabled, the collider has an ActorController, and the cooldown has passed. It then raises
 * OnSignApproached and, only if AutoShow is set, restarts the cooldown and shows the bubble.
 * DisplayItem reads and writes through the bubble, so it needs Awake to have run first.
 */
using UnityEngine;
using System;

public class AdventureSignController : MonoBehaviour
{
    /// <summary>
    /// Minimum seconds between two trigger-driven shows; it also gates OnSignApproached, not just
    /// the bubble.
    /// </summary>
    const float kMinTimeToShowAgain = 4f;

    public GameObject WordBubblePrefab;
    public GameObject BubbleDisplayItem;
    
    public bool AutoShow = true;

    public float ShowDuration = 3.0f;
    
    public Action<AdventureSignController> OnSignApproached;

    private WordBubbleController wordBubble;
    
    /// <summary>
    /// Starts far in the past so the first entry passes the cooldown: half a second after load, 0.5
    /// - (-999) = 999.5, well over 4.
    /// </summary>
    private float timeLastShow = -999;
    
    private bool isEnabled = true;
    
    void Awake()
    {
        GameObject bubbleObject = (GameObject) Instantiate(WordBubblePrefab);
        bubbleObject.transform.parent = transform;
        bubbleObject.transform.localPosition = new Vector3(5, 35, -775);
        wordBubble = bubbleObject.GetComponent<WordBubbleController>();
        // The inspector item is applied only when the bubble prefab carries no item of its own.
        if (BubbleDisplayItem != null && DisplayItem == null) {
            DisplayItem = BubbleDisplayItem;
        }
    }
    
    public bool IsEnabled {
        get { return isEnabled; }
        set { isEnabled = value; }
    }
    
    void OnTriggerEnter(Collider other)
    {
        if (!isEnabled) {
            return;       
        }
        ActorController actorController = other.GetComponent<ActorController>();
        if (actorController == null) {
            return;
        }
        
        float timeSinceLastShow = Time.timeSinceLevelLoad - timeLastShow;
        if (timeSinceLastShow < kMinTimeToShowAgain) {
            return;
        }
        
        // Raised before the AutoShow check, so listeners hear approaches even when the sign does
        // not show itself. With AutoShow off the timer is not reset here, so a listener must call
        // ResetShowTimer for the cooldown to apply.
        if (OnSignApproached != null) {
            OnSignApproached(this);
        }
        
        if (!AutoShow) {
            return;
        }
        
        ResetShowTimer();
        Show();
    }
    
    public GameObject DisplayItem {
        get { return wordBubble.DisplayItem; }
        set {
            wordBubble.DisplayItem = value;
            // The shown object's collider is switched off, so it stops taking part in collisions
            // and triggers.
            if (value.collider != null) {
                value.collider.enabled = false;
            }
        }
    }
    
    public void Flip(bool toLeft)
    {
        tk2dSprite[] sprites = GetComponentsInChildren<tk2dSprite>();
        foreach (tk2dSprite sprite in sprites) {
            sprite.FlipX = toLeft;
        }
    }
    
    public void Show()
    {
        // A direct call skips the cooldown and leaves timeLastShow unchanged.
        wordBubble.Show(Camera.main.transform.position, ShowDuration);
    }
    
    public void ResetShowTimer()
    {
        timeLastShow = Time.timeSinceLevelLoad;
    }
}
