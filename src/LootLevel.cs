/*
 * Per-level loot settings: a money range and four 0-to-1 weights from which RandomLootType draws
 * one item type.
 */
using UnityEngine;

[System.Serializable]
public class LootLevel
{
	public MinMaxRange money;
	[HideInInspector]
	public string id;
	[HideInInspector]
	public int level;
	[Range(0, 1)]
	public float rangedDrop = 1;
	[Range(0, 1)]
	public float meleeDrop = 1;
	[Range(0, 1)]
	public float potionDrop = 1;
	[Range(0, 1)]
	public float throwableDrop = 1;
	public EItemType RandomLootType() {
		EItemType[] types = new EItemType[] {
			EItemType.RangeWeapon,
			EItemType.MeleeWeapon,
			EItemType.Potion,
			EItemType.ThrowableItem
		};
		var pArray = new System.Collections.Generic.List<float>{
			rangedDrop,
			meleeDrop,
			potionDrop,
			throwableDrop
		};
		// Each weight is divided by the sum. With weights 1, 1, 2, 0 and a draw of 0.3,
		// subtracting 0.25 and then 0.25 drops below zero at index 1, giving MeleeWeapon. If val
		// never reaches zero, index 0 is kept and RangeWeapon is returned.
		var pSum = 0f;
		pArray.ForEach(x => pSum += x);
		var val = Game.random.Value;
		var iterator = 0;
		for (var i = 0; i < 4; i++) {
			val -= pArray[i] / pSum;
			if (val <= 0) {
				iterator = i;
				break;
			}
		}
		return types[iterator];
	}
	public LootLevel() { }
}
