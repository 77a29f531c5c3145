/*
 * Connects a carriage joint model to its view. It makes the joint clickable when enabled, and
 * removes every collider object from the view when disabled. The click holders route visits and
 * interaction back to this controller.
 */
using UnityEngine;

public class JointController : BaseController<CarriageJoint, CarriageJointView, JointContext>, IVisitable, IInteractable
{
    public override void InitWithModel(CarriageJoint model, CarriageJointView view, GameObject go)
    {
        base.InitWithModel(model, view, go);

        var colliders = view.GetComponentsInChildren<Collider>(true);
        foreach (var collider in colliders)
        {
            // Model.Enabled is checked per collider. When it is false, the whole GameObject
            // carrying each collider is destroyed, not just the collider component.
            if (Model.Enabled)
            {
                if (collider.gameObject.layer == LayerMask.NameToLayer("Clickable"))
                {
                    // A new holder is added on each init; no existing TappableHolder is looked up
                    // first.
                    TappableHolder holder = collider.gameObject.AddComponent<TappableHolder>();
                    holder.visitableItem = this;
                    holder.interactableItem = this;
                }
            }
            else
            {
                Object.Destroy(collider.gameObject);
            }
        }
    }

    public void Accept(IVisitor visitor, Vector3 hitPoint)
    {
        visitor.Visit(this);
    }

    

    #region IInteractable implementation

    public void Action( IActionVisitor actionVisitor, InputOptions inputOptions )
    {
        actionVisitor.Interact( this );
    }

    #endregion
}
