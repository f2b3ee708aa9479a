/*
 * Collectible coin whose texture follows its level. It reports through OnHit when an object
 * carrying an ActorController enters its trigger. Static helpers pack a level and an adventure
 * flag into a single character and unpack it again.
 */
using System;
using UnityEngine;

public class CoinController : MonoBehaviour
{
    public Texture WoodTexture;
    public Texture CopperTexture;
    public Texture SilverTexture;
    public Texture PlatinumTexture;
    public Texture GoldTexture;
    
    public LevelEnum DefaultLevel = LevelEnum.WoodLevel;
    
    [HideInInspector]
    public Action<CoinController, ActorController> OnHit;
    
    private LevelEnum level;
    
    private Material material;
    
    private ShadowController shadow;
    
    
    /// <summary>
    /// Adds the level's integer value to 'A' for an adventure or to 'a' otherwise. For example, a
    /// level of value 2 gives 'C' or 'c'. HashIsAdventure treats any character below 'a' as an
    /// adventure, and HashLevel subtracts the matching base back out.
    /// </summary>
    public static char HashEncode(LevelEnum level, bool isAdventure)
    {
        return (char)((isAdventure ? 'A' : 'a') + (int)level);
    }

    public static bool HashIsAdventure(char hashCode)
    {
        return hashCode < 'a';
    }
    
    public static LevelEnum HashLevel(char hashCode)
    {
        return (LevelEnum)hashCode - (HashIsAdventure(hashCode) ? 'A' : 'a');
    }

    
    /// <summary>
    /// If the level is still NoLevel, DefaultLevel is applied through the setter so that the
    /// texture gets set.
    /// </summary>
    private void Awake()
    {
        shadow = GetComponentInChildren<ShadowController>();
        
        if (level == LevelEnum.NoLevel)
            Level = DefaultLevel;
    }
    
    /// <summary>
    /// An unchanged value returns early, so the texture is not reloaded. The material is fetched
    /// lazily from the pivot/model child, and renderer.material gives this renderer its own
    /// material instance, so retexturing one coin leaves the others alone. A level outside the five
    /// cases leaves the texture as it was.
    /// </summary>
    public LevelEnum Level
    {
        get { return level; }
        set
        {
            if (level == value)
                return;
            
            level = value;
            
            if (material == null)
                material = transform.FindChild("pivot/model").renderer.material;
            
            switch (level)
            {
            case LevelEnum.WoodLevel:
                material.mainTexture = WoodTexture;
                break;
            case LevelEnum.CopperLevel:
                material.mainTexture = CopperTexture;
                break;
            case LevelEnum.SilverLevel:
                material.mainTexture = SilverTexture;
                break;
            case LevelEnum.PlatinumLevel:
                material.mainTexture = PlatinumTexture;
                break;
            case LevelEnum.GoldLevel:
                material.mainTexture = GoldTexture;
                break;
            }
        }
    }
    
    /// <summary>
    /// Only colliders that carry an ActorController are reported.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        ActorController actor = other.GetComponent<ActorController>();
        if (actor != null && OnHit != null)
            OnHit(this, actor);
    }
    
    public bool ShadowEnabled
    {
        get { return shadow.IsEnabled; }
        set { shadow.IsEnabled = value; }
    }

    public ShadowController Shadow
    {
        get { return shadow; }
    }
}
