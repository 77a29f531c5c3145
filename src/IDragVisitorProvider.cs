using UnityEngine;

/// <summary>
/// Поставщик посетителей.
/// </summary>
public interface IDragVisitorProvider
{
	/// <summary>
	/// Gets the visitor.
	/// </summary>
	/// <returns>The visitor.</returns>
	/// <param name="position">Position.</param>
    IDragVisitor GetDragVisitor(Vector3 position);
}
