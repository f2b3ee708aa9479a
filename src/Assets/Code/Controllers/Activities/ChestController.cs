/*
 * Chest lid that opens or closes in one of two ways: instantly, by setting the Lid child's
 * rotation (0 when open, 95 degrees about x when closed), or by playing the ChestOpen or
 * ChestClose animation.
 */
using UnityEngine;

public class ChestController : MonoBehaviour
{
    private bool isOpen;
    
    private Transform lidTransform;
    
    private void Awake()
    {
        lidTransform = transform.FindChild("Lid");
    }
    
    /// <summary>
    /// Does nothing when already open, so the animation is not restarted. isOpen changes before any
    /// animation plays.
    /// </summary>
    public void Open(bool instantly)
    {
        if (isOpen)
            return;
        
        isOpen = true;
        
        if (instantly)
            lidTransform.localEulerAngles = Vector3.zero;
        else
            animation.Play("ChestOpen");
    }
    
    public void Close(bool instantly)
    {
        if (!isOpen)
            return;
        
        isOpen = false;
        
        if (instantly)
            lidTransform.localEulerAngles = new Vector3(95, 0, 0);
        else
            animation.Play("ChestClose");
    }
    
    /// <summary>
    /// Assigning the property always takes the instant path and plays no animation.
    /// </summary>
    public bool IsOpen
    {
        get { return isOpen; }
        set
        {
            if (isOpen == value)
                return;
            
            if (value)
                Open(true);
            else
                Close(true);
        }
    }
}
