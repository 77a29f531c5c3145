/*
 * Serializable save record for a chest that adds its HP, grid id and cell position to the
 * container's saved data.
 */
using UnityEngine;
using System;

[Serializable]
public class ChestItemSaveData : ContainerSaveData
{
	[HideInInspector]
	public float hp;
	public int gridId;
	public CellPositionContext cellPosition;

	public ChestItemSaveData() : base()
	{
	}

	public ChestItemSaveData(Chest model) : base(model)
	{
		gridId = model.GridId;
		cellPosition = new CellPositionContext (model.CellPosition);
		hp = model.Hp;
	}
}
