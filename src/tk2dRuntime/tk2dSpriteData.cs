/*
 * The flags use bits 24 to 26 and combine; for example, FlipX|Rot90 is 0x5000000.
 */
using System;
using UnityEngine;

[Flags]
public enum tk2dTileFlags
{
	None = 0,
	FlipX = 1 << 24,
	FlipY = 1 << 25,
	Rot90 = 1 << 26,
}
