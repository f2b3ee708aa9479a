/*
 * Base class for switches: it holds a surface, a switched flag, an enabled flag and the OnSwitched
 * event that subclasses raise. Awake calls the virtual initialize, which applies DefaultSurface
 * once through the virtual Surface property, so subclass visuals are set up too. A static helper
 * builds the list of the seven colour surfaces, optionally shuffled.
 */
using UnityEngine;
using System;

public class AdventureSwitchController : MonoBehaviour
{
    public enum SurfaceEnum
    {
        NoSurface,
        BlackColorSurface,
        BlueColorSurface,
        GreenColorSurface,
        OrangeColorSurface,
        PurpleColorSurface,
        RedColorSurface,
        YellowColorSurface,
        RandomColorSurface,
        BlastSurface,
        CheckSurface,
        XSurface,
        MAX
    };
    
    public static SurfaceEnum[] ColorArray(bool randomize)
    {
        SurfaceEnum[] array = new SurfaceEnum[7];
        for (int i = 0; i < array.Length; i++) {
            // Relies on the seven colours coming right after NoSurface in the enum: i from 0 to 6
            // gives (SurfaceEnum)1 Black through (SurfaceEnum)7 Yellow. Reordering the enum
            // changes this list.
            array[i] = (SurfaceEnum)(i + 1);
        }
        
        if (randomize) {
            // Each slot is swapped with a slot drawn from 0 to 6 (the int Range excludes its upper
            // bound). Swaps only move values, so each colour still appears exactly once.
            for (int i = 0; i < array.Length; i++) {
                int j = UnityEngine.Random.Range(0, array.Length);
                if (j != i) {
                    SurfaceEnum hold = array[i];
                    array[i] = array[j];
                    array[j] = hold;
                }
            }
        }
        return array;
    }
    
    public event Action<AdventureSwitchController> OnSwitched;
    
    public AdventureGameController GameController;
    
    public SurfaceEnum DefaultSurface;

    protected bool isInitialized;
    protected bool isSwitched;
    protected SurfaceEnum surface;

    protected bool isEnabled = true;

    protected virtual void initialize()
    {
        // The guard lets subclasses call initialize from setters before Awake without repeating
        // setup.
        if (isInitialized) {
            return;
        }

        // When DefaultSurface is NoSurface, the setter returns early because surface already holds
        // NoSurface.
        Surface = DefaultSurface;

        isInitialized = true;
    }

    public bool IsEnabled {
        get { return isEnabled; }
        set { isEnabled = value; }
    }

    public void Awake()
    {
        initialize();        
    }

    public virtual bool IsSwitched {
        get { return isSwitched; }
        set {
            if (value == isSwitched) {
                return;
            }
            // The base setter only stores the flag; subclasses override it to animate the change.
            isSwitched = value;
        }
    }

    public virtual SurfaceEnum Surface {
        get { return surface; }
        set {
            if (value == surface) {
                return;
            }
            surface = value;
        }
    }

    protected void triggerOnSwitched()
    {
        if (OnSwitched != null) {
            OnSwitched(this);
        }
    }
}
