/*
 * Makes a fire's clickable colliders route hover, visit, selection and interaction to this
 * controller. Each of those methods hands the controller to the visitor passed in.
 */
using UnityEngine;

public class FireController : BaseController<Fire, FireView, FireContext>, IHoverable, IVisitable, IInteractable, ISelectable {

    public FireController()
    {
    }

    public override void InitWithModel(Fire model, FireView view, GameObject go){
        base.InitWithModel(model, view, go);
        // Every collider under the view is checked, inactive ones included. Only those on the
        // Clickable layer get a holder, and each holder points all four roles at this controller.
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
    #region Interface: ISelectable.
    public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions){
        selectionVisitor.Select(this);
    }
    #endregion
    #region Interface: IInteractable.
    public void Action(IActionVisitor actionVisitor, InputOptions inputOptions){
        actionVisitor.Interact(this);
    }
    #endregion
    #region Interface: IHoverable.
    /// <summary>
    /// Hover calls are forwarded in every state, with no station mode check.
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
}
