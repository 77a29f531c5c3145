/*
 * Provides a do-nothing IDragVisitor with DragStart, Drag and DragEnd overloads for eight object
 * types (station carriages, turrets, big turrets, ground, economy items and piles, chests, big
 * items), each taking the hit point and each with an empty body. Subclasses override only the
 * overloads they handle, and a drag on any other type falls through with no effect.
 * EmptyDragVisitorProvider hands out this class, so drags made before a real provider is set do
 * nothing.
 */
using UnityEngine;

public class BaseDragVisitor : IDragVisitor
{
	/// <summary>
	/// Returns 0 here; subclasses may override it to report another altitude.
	/// </summary>
	public virtual float GroundAltitude => 0f;

	public BaseDragVisitor()
	{
	}

	public virtual void DragStart(StationCarriageController carriage, Vector3 hitPoint)
	{
	}

	public virtual void Drag(StationCarriageController carriage, Vector3 hitPoint)
	{
	}

	public virtual void DragEnd(StationCarriageController carriage, Vector3 hitPoint)
	{
	}

	public virtual void DragStart(TurretController turret, Vector3 hitPoint)
	{
	}

	public virtual void Drag(TurretController turret, Vector3 hitPoint)
	{
	}

	public virtual void DragEnd(TurretController turret, Vector3 hitPoint)
	{
	}

	public virtual void DragStart(BigTurretController turret, Vector3 hitPoint)
	{
	}

	public virtual void Drag(BigTurretController turret, Vector3 hitPoint)
	{
	}

	public virtual void DragEnd(BigTurretController turret, Vector3 hitPoint)
	{
	}

	public virtual void DragStart(Ground ground, Vector3 hitPoint)
	{
	}

	public virtual void Drag(Ground ground, Vector3 hitPoint)
	{
	}

	public virtual void DragEnd(Ground ground, Vector3 hitPoint)
	{
	}

	public virtual void DragStart(EconomyItemController item, Vector3 hitPoint)
	{
	}

	public virtual void Drag(EconomyItemController item, Vector3 hitPoint)
	{
	}

	public virtual void DragEnd(EconomyItemController item, Vector3 hitPoint)
	{
	}

	public virtual void DragStart(EconomyPileController item, Vector3 hitPoint)
	{
	}

	public virtual void Drag(EconomyPileController item, Vector3 hitPoint)
	{
	}

	public virtual void DragEnd(EconomyPileController item, Vector3 hitPoint)
	{
	}

	public virtual void DragStart(ChestController item, Vector3 hitPoint)
	{
	}

	public virtual void Drag(ChestController item, Vector3 hitPoint)
	{
	}

	public virtual void DragEnd(ChestController item, Vector3 hitPoint)
	{
	}

	public virtual void DragStart(BigItemController item, Vector3 hitPoint)
	{
	}

	public virtual void Drag(BigItemController item, Vector3 hitPoint)
	{
	}

	public virtual void DragEnd(BigItemController item, Vector3 hitPoint)
	{
	}
}
