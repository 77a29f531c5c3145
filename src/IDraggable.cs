using UnityEngine;

/// <summary>
/// The interface for the draggable objects
/// </summary>
public interface IDraggable : ICoursable, IDirectionProvider, IMovable, IPositionProvider
{
    /// <summary>
    /// Forwards the drag to the visitor overload for this object's type.
    /// </summary>
    void DragStart(IDragVisitor visitor, Vector3 hitPoint);
    void Drag(IDragVisitor visitor, Vector3 hitPoint);
    void DragEnd(IDragVisitor visitor, Vector3 hitPoint);
    /// <summary>
    /// IsDraggable says whether a drag may start; IsDragged says whether one is in progress.
    /// </summary>
    bool IsDraggable { get; }
    bool IsDragged { get; }
}
