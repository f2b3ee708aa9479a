/*
 * Shows the sprite that matches a surface colour value. Setting Color picks the "switch-" sprite
 * for that colour and hides the renderer for NoSurface. Awake must cache the sprite before Color
 * is set.
 */
using UnityEngine;

public class AdventureSwitchColorController : MonoBehaviour
{
    private tk2dSprite sprite;
    
    private AdventureSwitchController.SurfaceEnum color;
    
    void Awake()
    {
        sprite = GetComponent<tk2dSprite>();
    }
    
    public AdventureSwitchController.SurfaceEnum Color {
        get { return color; }
        set {
            // The field starts at NoSurface, the enum's first member, so setting NoSurface on a
            // fresh component returns here and leaves the renderer's enabled state as it was.
            if (value == color) {
                return;
            }
            color = value;
            
            // Only the seven colour members have a case. Random, Blast, Check, X and MAX keep the
            // previous sprite, yet the line below still turns the renderer on for them.
            switch (color) {
                case AdventureSwitchController.SurfaceEnum.BlackColorSurface:
                    sprite.SetSprite("switch-black");
                    break;
                case AdventureSwitchController.SurfaceEnum.BlueColorSurface:
                    sprite.SetSprite("switch-blue");
                    break;
                case AdventureSwitchController.SurfaceEnum.GreenColorSurface:
                    sprite.SetSprite("switch-green");
                    break;
                case AdventureSwitchController.SurfaceEnum.OrangeColorSurface:
                    sprite.SetSprite("switch-orange");
                    break;
                case AdventureSwitchController.SurfaceEnum.PurpleColorSurface:
                    sprite.SetSprite("switch-purple");
                    break;
                case AdventureSwitchController.SurfaceEnum.RedColorSurface:
                    sprite.SetSprite("switch-red");
                    break;
                case AdventureSwitchController.SurfaceEnum.YellowColorSurface:
                    sprite.SetSprite("switch-yellow");
                    break;
            }

            renderer.enabled = color != AdventureSwitchController.SurfaceEnum.NoSurface;
        }
    }
}
