/*
 * Base for item controllers that adds one helper, InitColliders, to the shared controller setup.
 * Subclasses call it from InitWithModel after the base setup. It uses the "Clickable" and
 * "Damageable" layers to find, or create, the colliders that input and damage lookups rely on.
 */
using UnityEngine;
    
public class ItemController<TModel, TView, TContext> : BaseController<TModel, TView, TContext> 
    where TModel : TypedModel<TContext, TModel>
    where TView : BaseView<TModel, TContext>
    where TContext : BaseContext
{
    /// <summary>
    /// Subclasses pass themselves for each input role, and the damageable may be null. The
    /// clickable box gets a TappableHolder naming the handlers, and the damage box gets a
    /// DamageableHolder.
    /// </summary>
    protected void InitColliders(TView view, IVisitable visitable, IDraggable draggable, IHoverable hoverable, IDamageable damageable, ISelectable selectable, IInteractable interactable)
    {
        BoxCollider clickableCollider = null;
        BoxCollider damageableCollider= null;
        // Inactive children are searched too. If several boxes share a layer, the last one found
        // is kept.
        foreach (var collider in view.GetComponentsInChildren<BoxCollider>(true))
        {
            if (collider.gameObject.layer == LayerMask.NameToLayer("Clickable"))
            {
                clickableCollider = collider;
            }
            else if (collider.gameObject.layer == LayerMask.NameToLayer("Damageable"))
            {
                damageableCollider = collider;
            }
        }

        // A kinematic body without gravity gives the view a Rigidbody that physics forces and
        // gravity do not move.
        Rigidbody rigidbody = view.gameObject.AddComponent<Rigidbody>();
        rigidbody.useGravity = false;
        rigidbody.isKinematic = true;

        // In action mode no default clickable box is added and no TappableHolder is wired, even
        // when the view has its own clickable collider.
        if (clickableCollider == null && !Game.IsAction)
        {
            clickableCollider = view.gameObject.AddComponent<BoxCollider>();
            // The default box is 1 unit on each side with its centre at y 0.5, so it spans from
            // the pivot up to 1 unit above it.
            clickableCollider.center  = new Vector3(0,0.5f,0);
            clickableCollider.size = new Vector3(1,1,1);
            clickableCollider.gameObject.layer = LayerMask.NameToLayer("Clickable");
        }

        if (clickableCollider != null && !Game.IsAction)
        {
            // An existing holder is reused, so calling this again only reassigns the handlers
            // instead of stacking components.
            TappableHolder holder = clickableCollider.gameObject.GetComponent<TappableHolder>();
            if (holder == null) holder = clickableCollider.gameObject.AddComponent<TappableHolder>();
            holder.visitableItem = visitable;
            holder.hoverableItem = hoverable;
            holder.dragableItem = draggable;
            holder.selectableItem = selectable;
            holder.interactableItem = interactable;
        }

        // The fallback damage box sits on a new child object with the same 1-unit size. It is
        // created only when a damageable target was given.
        if (damageableCollider == null && damageable != null)
        {
            GameObject go=new GameObject("Damageable_holder");
            go.transform.parent = view.transform;
            damageableCollider = go.AddComponent<BoxCollider>();
            damageableCollider.center = new Vector3(0, 0.5f, 0);
            damageableCollider.size = new Vector3(1, 1, 1);
            damageableCollider.gameObject.layer = LayerMask.NameToLayer("Damageable");
        }

        if (damageableCollider != null && damageable != null)
        {
            DamageableHolder holder = damageableCollider.gameObject.GetComponent<DamageableHolder>();
            if (holder == null) holder = damageableCollider.gameObject.AddComponent<DamageableHolder>();
            holder.damageableItem = damageable;
        }
    }
}
