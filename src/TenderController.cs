using UnityEngine;

/// <summary>
/// Connects a Tender model to its view through a separate "Tender_clickable" object found next to
/// the tender's own object. When that object has a box collider on the Clickable layer, it gets a
/// TappableHolder that routes hovers, visits and interaction to this controller. Otherwise only a
/// warning is logged.
/// </summary>
public class TenderController : BaseController<Tender, TenderView, TenderContext>, IHoverable,
    IVisitable, IInteractable
{

    public override void InitWithModel(Tender model, TenderView view, GameObject go)
    {
        base.InitWithModel(model, view, go);

        // The clickable object is looked up under the parent of go, not under the view, so it must
        // be a sibling of the tender object.
        Transform clickableTransform = go.transform.parent.FindChild("Tender_clickable");

        if (clickableTransform != null)
        {
            BoxCollider collider = clickableTransform.GetComponent<BoxCollider>();

            // The holder is added only for a box collider on the Clickable layer. Tenders get no
            // selection handler.
            if (collider != null && collider.gameObject.layer == LayerMask.NameToLayer("Clickable"))
            {
                TappableHolder holder = collider.gameObject.AddComponent<TappableHolder>();
                holder.hoverableItem = this;
                holder.visitableItem = this;
                holder.interactableItem = this;
            }
        }
        else
        {
            // The warning covers only a missing child; a child without a suitable collider is
            // skipped silently.
            Debug.LogWarning(go.name+ " does not contain Tender_clickable object with collider");
        }
        
    }
    public void Accept(IVisitor visitor, Vector3 hitPoint)
    {
        visitor.Visit(this);
    }

    #region IInteractable implementation

    public void Action(IActionVisitor actionVisitor, InputOptions inputOptions)
    {
        actionVisitor.Interact(this);
    }

    #endregion

    #region IHoverable implementation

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
}
