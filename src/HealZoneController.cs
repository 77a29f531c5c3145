/*
 * Wires a heal zone into input in two ways. The zone's own Clickable colliders report hover and
 * interaction to this controller. InitSlotsController gives each slot child its own collider,
 * whose holder sends visits and interactions to an adapter tied to the carriage cell under that
 * slot.
 */
using UnityEngine;

public class HealZoneController : BaseController<HealZone, HealZoneView, HealZoneContext>, IHoverable, IVisitable, IInteractable {
    
    public HealZoneController()
    {
    }

    public override void InitWithModel(HealZone model, HealZoneView view, GameObject go)
    {
        base.InitWithModel(model, view, go);
        var colliders = View.GetComponentsInChildren<Collider>(true);
        foreach (var collider in colliders)
        {
            if (collider.gameObject.layer == LayerMask.NameToLayer("Clickable"))
            {
                // Only the hover and interact roles are set on these holders; no visit or select
                // role is assigned here.
                var holder = collider.gameObject.AddComponent<TappableHolder>();
                holder.hoverableItem = this;
                holder.interactableItem = this;
            }
        }
    }

    public void InitSlotsController(Carriage carriage, Transform parentTransform) {
        for (int i = 0; i < View.transform.childCount; i++)
        {
            Transform child = View.transform.GetChild(i);
            // Only direct children of the view qualify, and only when their name contains the
            // lowercase text slot; the match is case-sensitive.
            if (child.name.Contains("slot"))
            {
                BoxCollider healSlotCollider = child.gameObject.AddComponent<BoxCollider>();
                healSlotCollider.transform.localPosition = child.localPosition;
                // A 1 by 0.5 by 1 box centred 0.25 up spans heights 0 to 0.5 above the slot's
                // origin, so it rests on that point instead of straddling it.
                healSlotCollider.size = new Vector3(1f, 0.5f, 1f);
                healSlotCollider.center = new Vector3(0, 0.25f, 0);
                healSlotCollider.gameObject.layer = LayerMask.NameToLayer("Clickable");
                // The slot's world position is offset by the carriage position before
                // GetCellForPos picks the cell the adapter will act on.
                Cell cell = carriage.GetCellForPos(healSlotCollider.transform.position + carriage.Position);
                HealZoneVisitorAdapter healAdapter = new HealZoneVisitorAdapter(cell, carriage, this);
                var holder = healSlotCollider.gameObject.AddComponent<TappableHolder>();
                holder.visitableItem = healAdapter;
                holder.interactableItem = healAdapter;
            }
        }
    }

    #region Interface: IVisitable.
    public void Accept(IVisitor visitor, Vector3 hitPoint)
    {
        visitor.Visit(this);
    }
    #endregion

    #region Interface: IHoverable.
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

    #region Implementation: IInteractable.

    public void Action(IActionVisitor actionVisitor, InputOptions inputOptions)
    {
        actionVisitor.Interact(this);
    }
    #endregion
}
