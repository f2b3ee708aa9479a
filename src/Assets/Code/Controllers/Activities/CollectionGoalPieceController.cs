/*
 * A single wedge of a collection goal. It picks its tk2d sprite from its colour and size, forwards
 * trigger contacts through OnTrigger, and turns off its shadow and collider once collected.
 */
using System;
using UnityEngine;
using CollectionSizeEnum = CollectionGoalController.SizeEnum;

public class CollectionGoalPieceController : MonoBehaviour
{
    public CollectionGoalController CollectionGoal;
    
    private CollectionGoalController.ColorEnum color;
    private CollectionGoalController.SizeEnum size;
    
    private tk2dSprite sprite;
    
    private ShadowController shadowController;
    
    
    public event Action<CollectionGoalPieceController, Collider> OnTrigger;
    
    
    private void Awake()
    {
        sprite = transform.FindChild("Piece").GetComponent<tk2dSprite>();
        shadowController = sprite.GetComponent<ShadowController>();
    }
    
    /// <summary>
    /// When there is no shadow, reads return null and writes are dropped.
    /// </summary>
    public ParallaxManager ParallaxManager
    {
        get
        {
            if (shadowController == null)
                return null;
            
            return shadowController.ParallaxManager;
        }
        set
        {
            if (shadowController != null)
                shadowController.ParallaxManager = value;
        }
    }
    
    public CollectionGoalController.ColorEnum Color
    {
        get { return color; }
        // An equal value returns early. Otherwise the sprite name is rebuilt from both colour and
        // size.
        set
        {
            if (value == color)
                return;
            
            color = value;
            
            updateSprite();
        }
    }
    
    public CollectionGoalController.SizeEnum Size
    {
        get { return size; }
        set
        {
            if (value == size)
                return;
            
            size = value;
            
            updateSprite();
        }
    }
    
    /// <summary>
    /// The name is "pie-" followed by the colour and the piece count; for example, GreenColor with
    /// OneSixthSize gives "pie-green6". RandomColor matches no case and adds nothing to the name.
    /// The shadow is reinitialized after the sprite changes.
    /// </summary>
    private void updateSprite()
    {
        string name = "pie-";
        
        switch (color)
        {
        case CollectionGoalController.ColorEnum.BlueColor:
            name += "blue";
            break;
        case CollectionGoalController.ColorEnum.DiamondColor:
            name += "diamond";
            break;
        case CollectionGoalController.ColorEnum.GreenColor:
            name += "green";
            break;
        case CollectionGoalController.ColorEnum.PurpleColor:
            name += "purple";
            break;
        case CollectionGoalController.ColorEnum.RedColor:
            name += "red";
            break;
        case CollectionGoalController.ColorEnum.YellowColor:
            name += "yellow";
            break;
        }
        
        switch (size)
        {
        case CollectionSizeEnum.QuarterSize:
            name += "4";
            break;
        case CollectionSizeEnum.OneSixthSize:
            name += "6";
            break;
        case CollectionSizeEnum.OneEighthSzie:
            name += "8";
            break;
        }
        
        sprite.SetSprite(name);
        
        if (shadowController != null)
            shadowController.ReinitializeShadow();
    }
    
    /// <summary>
    /// Hides the shadow, detaches it from the parallax manager and disables the collider, so the
    /// piece raises no more trigger events.
    /// </summary>
    public void Collected()
    {
        shadowController.Hide();
        shadowController.ParallaxManager = null;
        collider.enabled = false;
    }
    
    /// <summary>
    /// Raises OnTrigger for any collider and leaves the filtering to listeners.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (OnTrigger != null)
            OnTrigger(this, other);
    }
}
