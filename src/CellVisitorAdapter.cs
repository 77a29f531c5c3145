/*
 * Exposes a grid to the visitor system through a single reused CarriageCellInfo. On each accept,
 * action or hover, the hit position is first resolved to a cell and written into that info, and
 * the same object is passed on. Hover start and end do nothing.
 */
using UnityEngine;

public class CellVisitorAdapter : IHoverable, IVisitable, IInteractable
{
	private readonly CarriageCellInfo _info;

	public CellVisitorAdapter(Grid grid)
	{
		_info = new CarriageCellInfo(grid);
	}

	public void Accept(IVisitor visitor, Vector3 hitPoint)
	{
		// Visitors receive the shared info object, so its cell is overwritten by the next hit.
		_info.cell = _info.grid.GetCellForPos(hitPoint);
		visitor.Visit(_info);
	}

	public void Action(IActionVisitor actionVisitor, InputOptions inputOptions)
	{
		_info.cell = _info.grid.GetCellForPos(inputOptions.hitPosition);
		actionVisitor.Interact(_info);
	}

	public void HoverStart(IHoverVisitor visitor)
	{
	}

	public void Hover(IHoverVisitor visitor, InputOptions options)
	{
		_info.cell = _info.grid.GetCellForPos(options.hitPosition);
		visitor.Hover(_info);
	}

	public void HoverEnd(IHoverVisitor visitor)
	{
	}
}
