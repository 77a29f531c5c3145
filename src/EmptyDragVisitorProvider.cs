/*
 * Returns one lazily created BaseDragVisitor for every position, so drags through it do nothing.
 */
using UnityEngine;

public class EmptyDragVisitorProvider : IDragVisitorProvider
{
	private BaseDragVisitor _emptyDragVisitor;

	public EmptyDragVisitorProvider()
	{
	}

	public IDragVisitor GetDragVisitor(Vector3 position)
	{
		if (_emptyDragVisitor == null)
		{
			_emptyDragVisitor = new BaseDragVisitor();
		}
		return _emptyDragVisitor;
	}
}
