/*
 * One fixed store entry: its item, its relative draw weight and its price multiplier.
 */
using System;
using UnityEngine;

[Serializable]
public class AssortmentItem
{
	public ItemSelector item;

	[Range (0f, 1f)]
	public float chance = 1f;

	[Range (0.01f, 10f)]
	public float basePriceModifier = 1f;
}
