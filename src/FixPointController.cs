/*
 * Routes a fix point's clickable colliders to this controller for hover, visit, selection and
 * interaction. Each method passes the controller to the visitor it is given.
 */
using UnityEngine;

public class FixPointController : BaseController<FixPoint, FixPointView, FixPointContext>, IHoverable, IVisitable, IInteractable, ISelectable
{

    public FixPointController()
    {
    }

    public override void InitWithModel(FixPoint model, FixPointView view, GameObject go){
        base.InitWithModel(model, view, go);

        // Searches colliders on the view and its children, inactive ones included. A collider
        // outside the Clickable layer gets no holder, so its clicks are not routed to this
        // controller.
        var colliders = view.GetComponentsInChildren<Collider>(true);
        foreach (var collider in colliders){
            if (collider.gameObject.layer == LayerMask.NameToLayer("Clickable")){
                var holder = collider.gameObject.AddComponent<TappableHolder>();
                holder.hoverableItem = this;
                holder.visitableItem = this;
                holder.selectableItem = this;
                holder.interactableItem = this;
            }
        }
    }

    #region Interface: IVisitable.
    public void Accept(IVisitor visitor, Vector3 hitPoint){
        visitor.Visit(this);
    }
    #endregion
    #region Interface: IInteractable.
    public void Action(IActionVisitor actionVisitor, InputOptions inputOptions){
        actionVisitor.Interact(this);
    }
    #endregion
    #region Interface: IHoverable.
    /// <summary>
    /// All three hover calls forward unconditionally, whatever the station mode.
    /// </summary>
    public void HoverStart(IHoverVisitor visitor){
        visitor.HoverStart(this);
    }
    public void Hover(IHoverVisitor visitor, InputOptions options){
        visitor.Hover(this);
    }
    public void HoverEnd(IHoverVisitor visitor){
        visitor.HoverEnd(this);
    }
    #endregion
    #region Interface: ISelectable.
    public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions){
        selectionVisitor.Select(this);
    }
    #endregion
}
