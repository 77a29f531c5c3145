/*
 * Base for action visitors: every Interact overload is an empty virtual, so a subclass reacts only
 * to the target kinds it overrides and ignores all other clicks. Actor is not stored; each access
 * reads it from the current selection visitor and yields null when none is set. Each subclass
 * supplies its own HoverVisitor. OnEnter and OnExit default to doing nothing.
 */
using UnityEngine;

public abstract class BaseActionVisitor : IActionVisitor
{
	public virtual PersonController Actor
	{
		get { return SelectionVisitorHolder.CurrentSelectionVisitor != null ? SelectionVisitorHolder.CurrentSelectionVisitor.Actor : null; }
	}

	public abstract IHoverVisitor HoverVisitor { get; }
	
	public virtual void OnEnter()
	{}

	public virtual void OnExit()
	{}

	public virtual void Interact(PersonController person)
	{}

	public virtual void Interact(TacticalPointController tacticalPoint)
	{}

	public virtual void Interact(TransportController transport)
	{}

	public virtual void Interact(CarriageCellInfo cellInfo)
	{}

	public virtual void Interact(HealZoneSlotCellInfo cellInfo)
	{}

	public virtual void Interact(JointController joint)
	{}

	public virtual void Interact(FixPointController fixPoint)
	{}

	public virtual void Interact(FireController fire)
	{}

	public virtual void Interact(TenderController tender)
	{}

	public virtual void Interact(HealZoneController healZone)
	{}

	public virtual void Interact(TurretController turret)
	{}

	public virtual void Interact(BigTurretController turret)
	{}

	public virtual void Interact(Ground ground)
	{}

	public virtual void Interact(Building building)
	{}

	public virtual void Interact(StationCarriageController carriage)
	{}

	public virtual void Interact(ButtonController button)
	{}

	public virtual void Interact(EconomyItemController item)
	{}

	public virtual void Interact(BigItemController item)
	{}

	public virtual void Interact(ChestController chest)
	{}

	public virtual void Interact(EconomyPileController economyPile)
	{}

	public virtual void Interact(WorldMapTownController worldMapTown)
	{}

	public virtual void Interact(WorldMapNodeController worldMapNode)
	{}

	/// <summary>
	/// Checks the cursor manager for null, so the planner completion callbacks that call this do
	/// not throw when no manager instance exists.
	/// </summary>
	protected static void HideCursor(int id)
	{
		if (ActionCursorManager.instance != null)
		{
		    ActionCursorManager.instance.HideCursor(id);
		}
	}
}
