/*
 * Controller for a turret model that makes the turret's view respond to input. After base
 * initialization it puts a TappableHolder on every Clickable-layer collider of the view, including
 * colliders on inactive objects. It then registers itself there for each input role. Each input
 * method forwards to the visitor it receives and passes itself, so the visitor decides the effect.
 */
using UnityEngine;

public class BigTurretController : BaseController<Turret, TurretView, TurretContext>, IDraggable, IHoverable, IVisitable, ICoursable, IDirectionProvider, IMovable, IPositionProvider, IInteractable, ISelectable
{
	#region Distanced




	#endregion

	/// <summary>
	/// Write-only; passes the selection state straight to the view.
	/// </summary>
	public bool Selected { set { View.Selected = value; } }

	public override void InitWithModel(Turret model, TurretView view, GameObject go)
	{
		base.InitWithModel(model, view, go);

		var components = View.GetComponentsInChildren<Collider>(true);

		foreach(var collider in components)
		{
			// Colliders on other layers get no input. An existing holder is reused with its roles
			// overwritten, so running this again adds no second holder.
			if(collider.gameObject.layer == LayerMask.NameToLayer("Clickable"))
			{
				var tappableHolder = collider.gameObject.GetComponent<TappableHolder>();

				if(tappableHolder == null)
					tappableHolder = collider.gameObject.AddComponent<TappableHolder>();

				tappableHolder.visitableItem = this;
				tappableHolder.dragableItem = this;
				tappableHolder.hoverableItem = this;
				tappableHolder.selectableItem = this;
				tappableHolder.interactableItem = this;
			}
		}
	}

	#region IVisitable

	public void Accept(IVisitor visitor, Vector3 hitPoint)
	{
		visitor.Visit(this);
	}

	#endregion

	#region IDraggable

	public void DragStart(IDragVisitor visitor, Vector3 hitPoint)
	{
		visitor.DragStart(this, hitPoint);
	}

	public void Drag(IDragVisitor visitor, Vector3 hitPoint)
	{
		visitor.Drag(this, hitPoint);
	}

	public void DragEnd(IDragVisitor visitor, Vector3 hitPoint)
	{
		visitor.DragEnd(this, hitPoint);
	}

	public bool IsDraggable
	{
		// Always draggable; whether a drag is in progress is kept in IsDragged, which this class
		// never sets.
		get { return true; }
	}

	public bool IsDragged { get; set; }

	#endregion

	#region IMovable

	public void SetPosition(Vector3 position)
	{
		// Position is applied only when Game.IsStation; SetDirection applies direction without a
		// condition.
		if (Game.IsStation)
		{
			Model.Position = position;
		}
	}
	public void SetDirection(Vector3 direction)
	{
		Model.Direction = direction;
	}

	#endregion

	#region ICoursable

	public Vector3 Position
	{
		get { return Model.Position; }
	}

	public Vector3 Direction
	{
		get { return Model.Direction; }
	}
	#endregion

	#region IHoverable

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

	#endregion

	#region ISelectable

	public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions)
	{
		selectionVisitor.Select(this);
	}

	#endregion

	#region IInteractable

	public void Action(IActionVisitor actionVisitor, InputOptions inputOptions)
	{
		actionVisitor.Interact(this);
	}

	#endregion
}
