/*
 * Preview result: cost defaults to 0, and infoList starts as an empty list.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeInfo
{
	public float cost = 0.0f;
	public List<ItemInfo> infoList;
	public UpgradeInfo()
	{
		infoList = new List<ItemInfo>();
	}
}
