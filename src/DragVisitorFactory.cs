/*
 * Static lookup that asks the current provider for the drag visitor at a position; it starts with
 * an empty provider and returns null after Fini.
 */
using UnityEngine;

public static class DragVisitorFactory
{
	private static IDragVisitorProvider _dragVisitorProvider = new EmptyDragVisitorProvider();

	public static void SetProvider(IDragVisitorProvider provider)
	{
		_dragVisitorProvider = provider;
	}

	public static IDragVisitor GetDragVisitor(Vector3 position)
	{
		if (_dragVisitorProvider != null)
		{
			return _dragVisitorProvider.GetDragVisitor(position);
		}
		return null;
	}

	public static void Fini()
	{
		_dragVisitorProvider = null;
	}
}
