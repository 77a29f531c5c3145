/*
 * Ignores the position and lazily creates a single MainDragVisitor that every later call reuses.
 */
using UnityEngine;

public class GameDragVisitorProvider : IDragVisitorProvider
{
	private IDragVisitor _cachedMainDragVisitor;

	public GameDragVisitorProvider()
	{
	}

	public IDragVisitor GetDragVisitor(Vector3 position)
	{
		if (_cachedMainDragVisitor == null)
		{
			_cachedMainDragVisitor = new MainDragVisitor();
		}
		return _cachedMainDragVisitor;
	}
}
