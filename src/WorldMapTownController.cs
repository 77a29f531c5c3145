/*
 * Connects a world map town to input: the view's BoxCollider goes on the "Clickable" layer, and a
 * TappableHolder routes hover, visit, selection and action to this controller, whose handlers pass
 * it back to the matching visitor method.
 */
using UnityEngine;

public class WorldMapTownController : BaseController<WorldMapTown, WorldMapTownView, WorldMapTownContext>, IInteractable, ISelectable, IVisitable, IHoverable
{
	public override void InitWithModel(WorldMapTown model, WorldMapTownView view, GameObject go)
	{
		base.InitWithModel(model, view, go);

		// A BoxCollider must be on the view's object for the layer to be set.
		BoxCollider Collider = view.gameObject.GetComponent<BoxCollider> ();
		Collider.gameObject.layer = LayerMask.NameToLayer ("Clickable");

		TappableHolder holder = view.gameObject.AddComponent<TappableHolder>();
		holder.hoverableItem = this;
		holder.visitableItem = this;
		holder.selectableItem = this; 
		holder.interactableItem = this;
	}

	public void Accept(IVisitor visitor, Vector3 hitPoint)
	{
		visitor.Visit(this);
	}

	public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions)
	{
		selectionVisitor.Select(this);
	}

	public void Action(IActionVisitor actionVisitor, InputOptions inputOptions)
	{
		actionVisitor.Interact(this);
	}

	public void HoverStart(IHoverVisitor visitor)
	{
		visitor.HoverStart(this);
	}

	public void Hover(IHoverVisitor visitor, InputOptions options)
	{
		visitor.Hover(this);
	}

	public void HoverEnd(IHoverVisitor visitor)
	{
		visitor.HoverEnd(this);
	}
}
