/*
 * Describes a jewel pickup by color, shape and level. The sprite name comes from color and shape,
 * and the scale comes from level. Any collider carrying an ActorController raises OnHit. Hash
 * packs the three values into one char and unpacks them again through Configure. Random color or
 * shape is resolved on first read and then kept.
 */
using System;
using UnityEngine;

public class JewelController : MonoBehaviour
{
	public enum ColorEnum
	{
		BlueColor, GreenColor, RedColor, WhiteColor, MAXColor, RandomColor,
	};
	
	public enum ShapeEnum
	{
		DiamondShape, HeartShape, OvalShape, SquareShape, TearDropShape, TriangleShape,
		MAXShape, RandomShape,
	};
	
	#region Public Members
	
	[HideInInspector] public Action<JewelController, ActorController> OnHit;
	
	#endregion
	
	
	
	#region Private Members
	
	ShadowController shadow;
	tk2dSprite sprite;
	
	LevelEnum level;
	/// <summary>
	/// Random defaults are replaced by a concrete value the first time Color or Shape is read,
	/// which happens in Awake through updateSprite.
	/// </summary>
	ColorEnum color = ColorEnum.RandomColor;
	ShapeEnum shape = ShapeEnum.RandomShape;
	
	#endregion
	
	
	
	#region Unity Methods
	
	void Awake()
	{
		shadow = GetComponentInChildren<ShadowController>();
		
		updateSprite();
	}
	
	void OnTriggerEnter(Collider other)
	{
		// check if the other object is an actor
		ActorController actor = other.GetComponent<ActorController>();
		
		if (actor != null)
		{
			// alert delegate
			if (OnHit != null)
			{
				OnHit(this, actor);
			}
		}
	}
	
	#endregion
	
	
	
	#region Custom Methods
	
	/// <summary>
	/// Bits 0–2 hold level, bits 3–5 hold shape and bits 6–7 hold color. For example, red (2), oval
	/// (2) and a level value of 1 give (2&lt;&lt;6) + (2&lt;&lt;3) + 1 = 145. The getter reads the
	/// raw fields rather than the properties, and the setter masks color to two bits.
	/// </summary>
	public char Hash
	{
		get
		{
			int hash = 0;
			
			hash <<= 2;
			hash += (int)color;
			
			hash <<= 3;
			hash += (int)shape;
			
			hash <<= 3;
			hash += (int)level;
			
			return (char)hash;
		}
		
		set
		{
			int hash = value;
			
			ColorEnum color = (ColorEnum)((hash >> 6) & 0x3);
			ShapeEnum shape = (ShapeEnum)((hash >> 3) & 0x7);
			LevelEnum level = (LevelEnum)((hash >> 0) & 0x7);
			
			Configure(color, shape, level);
		}
	}
	
	public ColorEnum Color
	{
		get
		{
			if (color == ColorEnum.RandomColor)
			{
				// Range with integers excludes its upper bound, so only the four real colors (0–3)
				// can be picked.
				color = (ColorEnum)UnityEngine.Random.Range((int)ColorEnum.BlueColor, (int)ColorEnum.MAXColor);
			}
			
			return color;
		}
		
		set
		{
			if (color == value)
				return;
			
			color = value;
			
			updateSprite();
		}
	}
	
	public ShapeEnum Shape
	{
		get
		{
			if (shape == ShapeEnum.RandomShape)
			{
				shape = (ShapeEnum)UnityEngine.Random.Range((int)ShapeEnum.DiamondShape, (int)ShapeEnum.MAXShape);
			}
			
			return shape;
		}
		
		set
		{
			if (shape == value)
				return;
			
			shape = value;
			
			updateSprite();
		}
	}
	
	public LevelEnum Level
	{
		get
		{
			return level;
		}
		
		set
		{
			if (level == value)
				return;
			
			level = value;
			
			updateSprite();
		}
	}

	/// <summary>
	/// Writes all three fields without the setters' equality checks, so the sprite is redrawn even
	/// when nothing changed.
	/// </summary>
	public void Configure(ColorEnum color, ShapeEnum shape, LevelEnum level)
	{
		this.color = color;
		this.shape = shape;
		this.level = level;
		
		updateSprite();
	}
	
	void updateSprite()
	{
		string colorName = null;
		switch (Color)
		{
		case ColorEnum.BlueColor:
			colorName = "blue";
			break;
		case ColorEnum.GreenColor:
			colorName = "green";
			break;
		case ColorEnum.RedColor:
			colorName = "red";
			break;
		case ColorEnum.WhiteColor:
			colorName = "white";
			break;
		}
		
		string shapeName = null;
		switch (Shape)
		{
		case ShapeEnum.DiamondShape:
			shapeName = "diamond";
			break;
		case ShapeEnum.HeartShape:
			shapeName = "heart";
			break;
		case ShapeEnum.OvalShape:
			shapeName = "oval";
			break;
		case ShapeEnum.SquareShape:
			shapeName = "square";
			break;
		case ShapeEnum.TearDropShape:
			shapeName = "teardrop";
			break;
		case ShapeEnum.TriangleShape:
			shapeName = "triangle";
			break;
		}
		
		// The sprite is looked up on first use, because Awake calls updateSprite before any other
		// assignment.
		if (sprite == null)
		{
			sprite = GetComponentInChildren<tk2dSprite>();
		}
		string spriteName = String.Format("{0}-{1}-jewel", colorName, shapeName);
		sprite.SetSprite(spriteName);
		
		// Scale grows in 0.1 steps from 0.5 for NONE to 1.0 for GoldLevel. Any other level value
		// leaves the current scale unchanged.
		switch (level)
		{
		case LevelEnum.NONE:
			sprite.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			break;
		case LevelEnum.WoodLevel:
			sprite.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			break;
		case LevelEnum.CopperLevel:
			sprite.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
			break;
		case LevelEnum.SilverLevel:
			sprite.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			break;
		case LevelEnum.PlatinumLevel:
			sprite.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
			break;
		case LevelEnum.GoldLevel:
			sprite.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			break;
		}
	}
	
	public ShadowController Shadow
	{
		get
		{
			return shadow;
		}
	}
	
	#endregion
}
