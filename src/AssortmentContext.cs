/*
 * Serializable store-assortment settings: restock timing, fixed and randomly rolled item lists,
 * and which item types the store inventory accepts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AssortmentContext : ItemContext
{
	[Header ("Assortment data")]
	public int interval;

	public int deviation;

	public List<AssortmentItem> commonItems;

	public int maxCommonItems;

	public List<RandomizeItem> randonItems;

	public List<EItemType> allowedTypes;

	public List<QuestItemRef> prohibitedItems;
}
