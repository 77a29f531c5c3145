/*
 * Serializable slot that ties a collider, a cell and a fix-point context to a fix type, which
 * defaults to Carriage.
 */
using System;
using UnityEngine;

[Serializable]
public class FixSlot
{
	public BoxCollider collider;
	public CellContextHolder cell;
	public EFixPointType fixType;
	public FixPointContextHolder fixContext;

	public FixSlot(EFixPointType type = EFixPointType.Carriage)
	{
		fixType = type;
	}
}
