/*
 * Connects an EconomyPile model to its view and routes clicks, drags, hovers, selection and
 * interaction on the view to visitors. InitWithModel wires this controller into the view's
 * colliders through InitColliders with no damageable target, then adds a tooltip chosen by the
 * pile's goods type. Moves write position and direction into the model, and the provider
 * properties read them back. Hover start and end reach the visitor only without a station or in
 * MarketManager mode.
 */
using UnityEngine;
using System.Linq;

public class EconomyPileController : ItemController<EconomyPile, EconomyPileView, EconomyPileContext>, IDraggable, IHoverable, IVisitable, ICoursable, IDirectionProvider
, IMovable, IPositionProvider, IInteractable, ISelectable
{
    public override void InitWithModel( EconomyPile model, EconomyPileView view, GameObject go )
    {
        base.InitWithModel(model, view, go);

        // Colliders and the tooltip are only set up when a view is supplied; otherwise the base
        // setup alone runs.
        if (view != null)
        {
            // Passing null as the damageable makes InitColliders skip both damage steps. A pile
            // therefore gets no damage collider and no DamageableHolder.
            base.InitColliders(view, this, this, this ,null,this,this);

            NUToolTip tt = view.gameObject.AddComponent<NUToolTip>();
            tt.isLocalized = true;
            // The tooltip text comes from the goods type, not from the model's name or
            // description.
            tt.text = UIHelper.GetEconomyGoodsToolTipByType(model.goodsType);
            tt.isLocalized = true;
        }
    }

    public void Accept( IVisitor visitor, Vector3 hitPoint )
    {
        visitor.Visit( this );
    }

    #region IDraggable implementation

    public void DragStart( IDragVisitor visitor, Vector3 hitPoint )
    {
        visitor.DragStart( this, hitPoint );
    }

    public void Drag( IDragVisitor visitor, Vector3 hitPoint )
    {
        visitor.Drag( this, hitPoint );
    }

    public void DragEnd( IDragVisitor visitor, Vector3 hitPoint )
    {
        visitor.DragEnd( this, hitPoint );
    }

    public void SetPosition( Vector3 position )
    {
        // Dragging moves the pile only through this model field, which the Position getter
        // returns.
        Model.Position = position;
    }

    public void SetDirection( Vector3 direction )
    {
        Model.Direction = direction;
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

    public Vector3 Direction
    {
        get
        {
            return Model.Direction;
        }
    }

    #endregion

    #region IDraggable implementation

    public bool IsDraggable
    {
        get
        {
            return true;
        }
    }

    public bool IsDragged
    {
        get;
        set;
    }

    #endregion

    #region IHoverable implementation

    public void HoverStart( IHoverVisitor visitor )
    {
        // Without a station this check passes. Inside one, hover start is forwarded only in
        // MarketManager mode.
        if(Station.Instance != null && Station.Instance.StationMode != EStationMode.MarketManager )
            return;

        visitor.HoverStart( this );
    }

    /// <summary>
    /// The ongoing hover call has no mode guard and always reaches the visitor.
    /// </summary>
    public void Hover( IHoverVisitor visitor, InputOptions options )
    {
        visitor.Hover( this );
    }

    public void HoverEnd( IHoverVisitor visitor )
    {
        // This matches the HoverStart guard, so start and end are forwarded under the same
        // condition.
        if (Station.Instance != null && Station.Instance.StationMode != EStationMode.MarketManager)
            return;

        visitor.HoverEnd( this );
    }

    #endregion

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
}
