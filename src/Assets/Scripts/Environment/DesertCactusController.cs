/*
 * Sets up a cactus: initialization picks the sprite from DefaultCactusType, pushes the Upper child
 * back on Z, optionally spins it, then calls the base initializer; Awake runs this once and
 * assigns the parallax manager.
 */
using System;
using UnityEngine;

public class DesertCactusController : EnvironmentFlowerController, ParallaxController
{
    public enum CactusTypeEnum
    {
        CactusTypeManual = 0,
        
        CactusType1 = 1,
        CactusType2 = 2,
        CactusType3 = 3,
        CactusType4 = 4,

        CactusTypeRandom = 5
    }

    public CactusTypeEnum DefaultCactusType;
    
    public bool RandomRotate;

    protected CactusTypeEnum cactusType = CactusTypeEnum.CactusType1;
    private const float kParallaxZAdjustment = -50f;

    protected override void initialize () {
        if (isInitialized) {
            return;
        }
        CactusType = DefaultCactusType;
        Transform upper = transform.FindChild("Upper");
        // Upper sits at local z = -50 * 2 = -100; the int Range gives a whole-degree spin from 0
        // to 359.
        upper.localPosition = new Vector3(0f, 0f, kParallaxZAdjustment * 2f);
        if (RandomRotate) {
            upper.Rotate(0f, 0f, UnityEngine.Random.Range(0, 360));
        }
        base.initialize ();
    }

    void Awake() {
        if (!isInitialized) {
            initialize();
        }
        ParallaxManager = DefaultParallaxManager;
    }

    public CactusTypeEnum CactusType
    {
        get
        {
            return this.cactusType;
        }
        set
        {
            // The field starts as CactusType1, so a DefaultCactusType of CactusType1 returns here
            // and leaves the Upper sprite as it was; Manual also keeps it.
            if (this.cactusType == value)
            {
                return;
            }
            this.cactusType = value;
            if (this.cactusType == CactusTypeEnum.CactusTypeManual)
            {
                return;
            }
            CactusTypeEnum cactusTypeEnum = this.cactusType;
            if (cactusTypeEnum == CactusTypeEnum.CactusTypeRandom)
            {
                // The int Range excludes 5, giving types 1 to 4, while the stored value stays
                // Random; a roll of 3 picks "desert-cactus3".
                cactusTypeEnum = (CactusTypeEnum)UnityEngine.Random.Range(1, 5);
            }

            string spriteName = "desert-cactus" + ((int)cactusTypeEnum).ToString();

            var parts = transform.FindChild("Upper");
            var sprite = parts.GetComponent<tk2dSprite>();
            sprite.SetSprite(spriteName);

            ShadowController shadow = parts.GetComponent<ShadowController>();
            shadow.ReinitializeShadow();
        }
    }
}
