/*
 * Connects a BigItem model and its view to the input system. Initialization registers colliders
 * and a localized tooltip. Each interface method forwards to the visitor it is given and passes
 * this controller as the target. Position and direction are read from and written to the model
 * directly, so only IsDragged is stored here.
 */
using System;
using UnityEngine;

public class BigItemController : ItemController<BigItem, BigItemView, BigItemContext>, IDraggable, IHoverable, IVisitable, ICoursable, IDirectionProvider, IMovable, IPositionProvider, IInteractable, ISelectable
{
    public BigItemController(){
    }

    /// <summary>
    /// The base setup runs first. Only when a view exists does it pass this controller, in several
    /// roles, plus the model to InitColliders. It then adds a tooltip: the item name in the
    /// highlight colour, a line break, and the description, both localized from the Items category.
    /// </summary>
    public override void InitWithModel(BigItem model, BigItemView view, GameObject go){
        base.InitWithModel(model, view, go);
        if (view != null){
            InitColliders(view, this, this, this, model, this, this);
            var tt = view.gameObject.AddComponent<NUToolTip>();
            tt.isLocalized = true;
            tt.text = model.Name.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight) + Environment.NewLine + model.Description.Localize(ELCategory.Items);
        }
    }
    #region Implementation: IVisitable
    public void Accept(IVisitor visitor, Vector3 hitPoint){
        visitor.Visit(this);
    }
    #endregion
    #region Implementation: IDraggable
    public void DragStart(IDragVisitor visitor, Vector3 hitPoint){
        visitor.DragStart(this, hitPoint);
    }
    public void Drag(IDragVisitor visitor, Vector3 hitPoint){
        visitor.Drag(this, hitPoint);
    }
    public void DragEnd(IDragVisitor visitor, Vector3 hitPoint){
        visitor.DragEnd(this, hitPoint);
    }
    #endregion
    #region Implementation: IMovable
    public void SetPosition(Vector3 position){
        Model.Position = position;
    }
    #endregion
    #region Implementation: IDirectionProvide
    public void SetDirection(Vector3 direction){
        Model.Direction = direction;
    }
    #endregion
    #region Implementation: IPositionProvider
    public Vector3 Position{
        get { return Model.Position; }
    }
    #endregion
    #region Implementation: IDirectionProvider
    public Vector3 Direction{
        get { return Model.Direction; }
    }
    #endregion
    #region Implementation: IDraggableItem
    /// <summary>
    /// Big items can always be dragged. IsDragged is plain storage with no logic, and this
    /// controller never writes it.
    /// </summary>
    public bool IsDraggable{
        get { return true; }
    }
    public bool IsDragged { get; set; }
    #endregion

    #region Interface: IHoverable.
    /// <summary>
    /// HoverStart and HoverEnd reach the visitor only when there is no Station or the Station is in
    /// MarketManager mode. In any other mode they are dropped, while Hover itself always forwards.
    /// </summary>
    public void HoverStart(IHoverVisitor visitor){
        if (Station.Instance != null && Station.Instance.StationMode != EStationMode.MarketManager){
            return;
        }
        visitor.HoverStart(this);
    }
    public void Hover(IHoverVisitor visitor, InputOptions options){
        visitor.Hover(this);
    }
    public void HoverEnd(IHoverVisitor visitor){
        if (Station.Instance != null && Station.Instance.StationMode != EStationMode.MarketManager){
            return;
        }
        visitor.HoverEnd(this);
    }
    #endregion
    #region Interface: ISelectable.
    public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions){
        selectionVisitor.Select(this);
    }
    #endregion
    #region Implementation: IInteractable.
    public void Action(IActionVisitor actionVisitor, InputOptions inputOptions){
        actionVisitor.Interact(this);
    }
    #endregion
}
