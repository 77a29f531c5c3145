/*
 * Connects a world map node to input by attaching a TappableHolder to the view's collider object;
 * visit, selection and action calls are answered by handing this controller back to the visitor.
 * Hover goes to the view instead.
 */
using UnityEngine;

public class WorldMapNodeController : BaseController<WorldMapNode, WorldMapNodeView, WorldMapNodeContext>, IInteractable, ISelectable, IVisitable
{
	public override void InitWithModel(WorldMapNode model, WorldMapNodeView view, GameObject go)
	{
		base.InitWithModel(model, view, go);

		// Without a collider object no holder is added, so the node gets no tap routing.
		if (view.ColliderObj != null)
		{
			TappableHolder holder = view.ColliderObj.AddComponent<TappableHolder>();
			holder.visitableItem = this;
			holder.hoverableItem = view;
			holder.selectableItem = this;
			holder.interactableItem = this;
		}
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
}
