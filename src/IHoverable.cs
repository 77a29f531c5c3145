using UnityEngine;

/// <summary>
/// Предоставляет доступ к объекту для подсветки
/// </summary>
public interface IHoverable
{
    /// <summary>
    /// The object calls the visitor overload for its own type.
    /// </summary>
    void HoverStart(IHoverVisitor visitor);
    /// <summary>
    /// Hover also carries the current input options.
    /// </summary>
    void Hover(IHoverVisitor visitor, InputOptions options);
    void HoverEnd(IHoverVisitor visitor);
}
