using UnityEngine;

/// <summary>
/// Item that could be installed inside grid should implement this interface.
/// </summary>
public interface IGridableItem : ITradeable, IItemable, IStackable, ICoursable, IDirectionProvider, IMovable, IPositionProvider
{
    /// <summary>
    /// Settable id of the grid the item sits in.
    /// </summary>
    int GridId
    {
        get; set;
    }
    /// <summary>
    /// False when the item has no view object in the scene.
    /// </summary>
    bool HasView
    {
        get;
    }
    /// <summary>
    /// Sets position and direction together when the item is placed.
    /// </summary>
    void InitTransform(Vector3 position, Vector3 direction);
    /// <summary>
    /// Settable cell placement inside the grid.
    /// </summary>
    CellPositionContext CellPosition
    {
        get; set;
    }

    /// <summary>
    /// Moves the item by an offset when the grid moves.
    /// </summary>
    void AdjustPosition(Vector3 offset);
    /// <summary>
    /// Rotates the item around the parent position when the grid turns.
    /// </summary>
    void AdjustRotation(Vector3 parentPos, Quaternion rotation);
}
