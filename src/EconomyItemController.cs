/*
 * Connects an EconomyItem model to its view and routes input on that view to visitor objects.
 * InitWithModel runs the base setup and then, when a view exists, registers this controller
 * through InitColliders and adds a localized tooltip. InitColliders gets this controller for every
 * input role and the model as the damageable target. Each input method hands this controller to
 * the matching visitor. Drag moves write position and direction into the model, and the provider
 * properties read them back.
 */
using UnityEngine;
using System.Linq;

public class EconomyItemController : ItemController<EconomyItem, EconomyItemView,EconomyItemContext>, IDraggable, IHoverable, IVisitable, ICoursable, IDirectionProvider
, IMovable, IPositionProvider, IInteractable, ISelectable
{
    public override void InitWithModel( EconomyItem model, EconomyItemView view, GameObject go )
    {
        base.InitWithModel(model, view, go);

        // Without a view there is nothing to hang colliders or a tooltip on, so only the base
        // setup runs.
        if (view != null)
        {
            base.InitColliders(view, this, this, this, model, this, this);

            NUToolTip tt = view.gameObject.AddComponent<NUToolTip>();
            tt.isLocalized = true;
            // The tooltip joins the localized name and description with a full stop and a line
            // break. If both localize unchanged, "Coal" and "Fuel" give "Coal.\nFuel".
            tt.text = Model.Name.Localize() + ".\n" +  Model.Description.Localize();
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
        // The drag visitor moves the item only through this model field, which the Position getter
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
        // A missing station passes this check, so hovering works outside a station. Inside one,
        // hover start reaches the visitor only in MarketManager mode.
        if(Station.Instance != null && Station.Instance.StationMode != EStationMode.MarketManager )
            return;

        visitor.HoverStart( this );
    }

    /// <summary>
    /// Unlike start and end, the ongoing hover call is passed on in every station mode.
    /// </summary>
    public void Hover( IHoverVisitor visitor, InputOptions options )
    {
        visitor.Hover( this );
    }

    public void HoverEnd( IHoverVisitor visitor )
    {
        // This is the same guard as HoverStart, so start and end reach the visitor under the same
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
