/*
 * Connects a Transport model to its view and builds the views of the characters it carries.
 * InitWithModel routes clickable colliders to this controller and damage colliders to the model.
 * It creates a view and controller for each character registered under the transport's id, then
 * adds the transport to the minimap. OnDestroyController removes it from the minimap after the
 * base teardown. The collision radius is fixed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;

public class TransportController : BaseController<Transport, TransportView, TransportContext>, IHoverable,
    IVisitable, ICollideProvider, IPositionProvider, IInteractable, ISelectable
{
    public override void InitWithModel( Transport model, TransportView view, GameObject go )
    {
        base.InitWithModel( model, view, go );
        
        Collider[] colliders = View.GetComponentsInChildren<Collider>( true );
        foreach (Collider collider in colliders)
        {
            if (collider.gameObject.layer == LayerMask.NameToLayer( "Clickable" ))
            {
                TappableHolder holder = collider.gameObject.AddComponent<TappableHolder>();
                holder.hoverableItem = this;
                holder.visitableItem = this;
                holder.interactableItem = this;
                holder.selectableItem = this;
            }
            else if (collider.gameObject.layer == LayerMask.NameToLayer( "Damageable" ) ||
                     collider.gameObject.layer == LayerMask.NameToLayer( "Enemy" ) ||
                     collider.gameObject.layer == LayerMask.NameToLayer( "Ally" ))
            {
                // Damage on any of these three layers is routed to the model, whatever the current
                // affiliation.
                collider.gameObject.AddComponent<DamageableHolder>().damageableItem = model;
                
            }
        }

        // Characters are looked up by this transport's id, and every one found gets its own view
        // and controller.
        List<Character> characters = CharacterManager.instance.Entities( model.Id );
		foreach (var characterModel in characters )
		{
		    CharacterView newCharView;
		    PersonController newCharController;
		    // The created view and controller are not kept here; the factory call alone produces
		    // them.
		    Character.Factory.Instance.CreateViewController(characterModel, out newCharView, out newCharController, true);
        }

        // The minimap entry added here is removed in OnDestroyController.
        UIManager.instance.MiniMap.AddHorse( model );
    }

    public void Accept( IVisitor visitor, Vector3 hitPoint )
    {
        visitor.Visit( this );
    }

    #region ISelectable implementation

    public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions)
    {
        selectionVisitor.Select(this);
    }

    #endregion

    #region IInteractable implementation

    public void Action( IActionVisitor actionVisitor, InputOptions inputOptions )
    {
        actionVisitor.Interact( this );
    }

    #endregion

    protected override void OnDestroyController()
    {
        base.OnDestroyController();

        // Removal runs after the base teardown and still reads Model.
        UIManager.instance.MiniMap.RemoveHorse( Model );
    }

    #region IHoverable implementation

    public void HoverStart( IHoverVisitor visitor )
    {
        visitor.HoverStart( this );
    }

    public void Hover( IHoverVisitor visitor, InputOptions options )
    {
        visitor.Hover( this );
    }

    public void HoverEnd( IHoverVisitor visitor )
    {
        visitor.HoverEnd( this );
    }

    #endregion

    #region IPositionProvider implementation

    public Vector3 Position
    {
        get
        {
            return Model.Position;
        }
    }

    #endregion

    #region ICollideProvider implementation

    public float Radius
    {
        get
        {
            // Every transport reports the same radius of 2, whatever its view's size.
            return 2f;
        }
    }

    #endregion
}
