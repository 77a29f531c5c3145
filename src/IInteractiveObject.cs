using UnityEngine;

/// <summary>
/// Объект со слотами/местами куда можно усадить персонажа. Например, турель, объект ремонта/сидения.
/// </summary>
public interface IInteractiveObject : ICoursable, IDirectionProvider, IMovable, IPositionProvider
{
    /// <summary>
    /// A free slot cell, used to seat a character.
    /// </summary>
    Cell EmptySlotCell { get; }
    bool IsCharacterIn(Character character);
    Cell FiredCell { get; }
    /// <summary>
    /// The free slot nearest the target cell.
    /// </summary>
    Cell NearestEmptySlotCell(Cell targetCell);
}
