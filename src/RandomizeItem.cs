/*
 * Serializable rule for one randomly picked store item: type filters, level offset, quality, price
 * multiplier and an independent appearance chance.
 */
using System;
using UnityEngine;

[Serializable]
public class RandomizeItem
{
	public EWeaponType weaponType;

	public intOffset levelOffset;

	public EItemQualityType quality;

	public EItemType itemType = EItemType.RangeWeapon;

	[Range (0.01f, 10f)]
	public float basePriceModifier = 1f;

	[Range (0f, 1f)]
	public float chance = 1f;
}
