/*
 * Connects a TacticalPoint model to its view. Its clickable colliders get click routing and
 * highlighting. Its wall colliders get damage routing to the model's Wall, and their combined
 * bounds give a collision radius. InitWithModel subscribes to the model's HP changes. When a point
 * with death states enabled reaches zero HP, the controller and view are destroyed and a new pair
 * is built with the Stripped view.
 */
using UnityEngine;
using System.Linq;

public class TacticalPointController : BaseController<TacticalPoint, TacticalPointView, TacticalPointContext>, IHoverable,
    IVisitable, ICollideProvider, IPositionProvider, IInteractable, ISelectable
{
    /// <summary>
    /// This is half the diagonal of the box enclosing all walls, computed once at init and returned
    /// by Radius.
    /// </summary>
    float _boundRadius;

    /// <summary>
    /// The property is write-only and passes the flag straight to the view.
    /// </summary>
    public bool Selected
    {
        set { View.Selected = value; }
    }

    public override void InitWithModel( TacticalPoint model, TacticalPointView view, GameObject go )
    {
        base.InitWithModel( model, view, go );
        // OnHpChanged removes this subscription itself before tearing down the controller.
        model.OnHpChanged += OnHpChanged;
        Collider[] colliders = View.GetComponentsInChildren<Collider>( true );
        for (int i = 0, size = colliders.Length; i < size; i++)
        {
            Collider collider = colliders[i];
            if (collider.gameObject.layer == LayerMask.NameToLayer( "Clickable" ))
            {
                TappableHolder holder = collider.gameObject.AddComponent<TappableHolder>();
                holder.visitableItem = this;
                holder.hoverableItem = this;
                holder.interactableItem = this;
                holder.selectableItem = this;
                // Every clickable collider also gets a Highlighting component next to its
                // TappableHolder.
                collider.gameObject.AddComponent<Highlighting>();
            }
        }

        //initing damageable walls
        Bounds targetBounds = new Bounds();
        // A new Bounds is centred at the origin, so the first wall replaces it rather than being
        // merged with it. With no walls the radius stays 0.
        for (int i = 0, size = view.wallsGameObjects.Length; i < size; i++)
        {
            GameObject go1 = view.wallsGameObjects[i];
            // Each wall object must carry a Collider; its world-space bounds are merged into the
            // total.
            Bounds wallBounds = go1.GetComponent<Collider>().bounds;
            if (i == 0) targetBounds = wallBounds;
            targetBounds.Encapsulate( wallBounds );
            go1.AddComponent<DamageableHolder>().damageableItem = model.Wall;
        }
        
        // Distance from centre to max corner is half the diagonal. For example, extents (1, 2, 2)
        // give a radius of 3.
        _boundRadius = Vector3.Distance( targetBounds.center, targetBounds.max );
        
    }

    public void Accept( IVisitor visitor, Vector3 hitPoint )
    {
        visitor.Visit( this );
    }

    void OnHpChanged( float newHp, bool isCritical )
    {
        var model = Model;
        var view = View;
        // The view is swapped only if death states are enabled, the model has a Stripped view URI
        // and HP is zero or below. It is also skipped when the Stripped view is already shown, so
        // the swap happens once.
        if (model.DeathStateEnabled && 
            model.ViewUris != null && 
            model.ViewUris.Length > ( int ) ETacticalPointView.Stripped &&
            model.Hp <= 0
            && view.Index != (int) ETacticalPointView.Stripped)
        {
            // The handler is removed before destroying, so the old controller cannot react again.
            // The factory then builds a fresh controller and view for the same model.
            model.OnHpChanged -= OnHpChanged;
            Destroy();
            View.Destroy();
            TacticalPoint.Factory.Instance.CreateVCFromModel( model, ( int ) ETacticalPointView.Stripped );
        }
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

    #region ICollideProvider implementation

    public float Radius
    {
        get
        {
            return _boundRadius;
        }
    }

    #endregion

    #region IInteractable implementation

    public void Action( IActionVisitor actionVisitor, InputOptions inputOptions )
    {
        actionVisitor.Interact( this );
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

    #region ISelectable implementation

    public void Set( ISelectionVisitor selectionVisitor, InputOptions inputOptions )
    {
        selectionVisitor.Select( this );
    }

    #endregion
}
