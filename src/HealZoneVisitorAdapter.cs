/*
 * Wraps a heal-zone cell so the visitor-based input code can treat it as a hoverable and
 * interactive target. The constructor packs the cell, the carriage's id and the heal-zone
 * controller into one HealZoneSlotCellInfo. Accept and Action both pass that record on, and Accept
 * ignores the hit point.
 */
using UnityEngine;

public class HealZoneSlotCellInfo
{
    public Cell             cell;
    public int              carriageId;
    public HealZoneController healZoneController;
}

public class HealZoneVisitorAdapter : IVisitable, IInteractable
{
    private readonly HealZoneSlotCellInfo _slot;

    public HealZoneVisitorAdapter(Cell c, Carriage carriage, HealZoneController healZone)
    {
        _slot = new HealZoneSlotCellInfo
                    {
                        carriageId = carriage.Id,
                        cell = c,
                        healZoneController = healZone
                    };
    }

    public void Accept(IVisitor visitor, Vector3 hitPoint)
    {
        visitor.Visit(_slot);
    }

    public Vector3 Position
    {
        // Read from the cell on every access, so it follows the cell's current position.
        get { return _slot.cell.Position; }
    }

    public void Action(IActionVisitor actionVisitor, InputOptions inputOptions)
    {
        actionVisitor.Interact(_slot);
    }
}
