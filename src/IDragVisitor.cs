/*
 * Lets a visitor handle a drag differently for each target type: ground, turrets, big turrets,
 * station carriages, economy items, big items, piles and chests each get a start, move and end
 * call with the hit point. IDraggable's three calls take an IDragVisitor and a hit point, and
 * IDragVisitorProvider picks a visitor by position. GroundAltitude is the one value shared across
 * all targets.
 */
using UnityEngine;

/// <summary>
/// The visitor that provides the drag action for the visiting object
/// </summary>
public interface IDragVisitor
{
    float   GroundAltitude { get; }
    /// <summary>
    /// Adding a new draggable type means adding all three overloads here and implementing them in
    /// every visitor.
    /// </summary>
    void    DragStart(Ground ground, Vector3 hitPoint);
    void    Drag(Ground ground, Vector3 hitPoint);
    void    DragEnd(Ground ground, Vector3 hitPoint);
    void    DragStart(TurretController turret, Vector3 hitPoint);
    void    Drag(TurretController turret, Vector3 hitPoint);
    void    DragEnd(TurretController turret, Vector3 hitPoint);
    void    DragStart(BigTurretController turret, Vector3 hitPoint);
    void    Drag(BigTurretController turret, Vector3 hitPoint);
    void    DragEnd(BigTurretController turret, Vector3 hitPoint);
    void    DragStart(StationCarriageController carriage, Vector3 hitPoint);
    void    Drag(StationCarriageController carriage, Vector3 hitPoint);
    void    DragEnd(StationCarriageController carriage, Vector3 hitPoint);
    void    DragStart(EconomyItemController item, Vector3 hitPoint);
    void    Drag(EconomyItemController item, Vector3 hitPoint);
    void    DragEnd(EconomyItemController item, Vector3 hitPoint);
    void    DragStart(BigItemController item, Vector3 hitPoint);
    void    Drag(BigItemController item, Vector3 hitPoint);
    void    DragEnd(BigItemController item, Vector3 hitPoint);
    void    DragStart(EconomyPileController item, Vector3 hitPoint);
    void    Drag(EconomyPileController item, Vector3 hitPoint);
    void    DragEnd(EconomyPileController item, Vector3 hitPoint);
    void    DragStart(ChestController item, Vector3 hitPoint);
    void    Drag(ChestController item, Vector3 hitPoint);
    void    DragEnd(ChestController item, Vector3 hitPoint);
}
