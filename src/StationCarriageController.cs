/*
 * Binds a carriage model to its station view and makes it pickable. On init it adds a
 * TappableHolder that routes drag, hover, visit, select and interact input back to this
 * controller, and it adds two box colliders: a drag collider sized from the carriage length, and a
 * bound collider that encloses the prefab's cell colliders. InternalSetColliders switches the
 * holder's visit and interact targets between the carriage and a grid adapter, and it reshapes the
 * drag collider between those two boxes. Because it needs both shapes recorded, InitWithModel
 * calls it last, after LoadCarriageComponents. LoadCarriageComponents also places turret,
 * heal-zone and fix-point views.
 */
using UnityEngine;

public class StationCarriageController : BaseController<Carriage, StationCarriageView, CarriageContext>, IDraggable, IHoverable, IVisitable, ICoursable, IDirectionProvider, IMovable, IPositionProvider, IInteractable, ISelectable
{
    /// <summary>
    /// Drives the collider sizes: a sixth of it (0.5) raises the box centre, and the tender-style
    /// box adds that sixth to its height and depth.
    /// </summary>
    private const float DefaultCarriageHeight = 3;
    private const float DefaultCarriageAltitude = 3;
    public static readonly Vector3 DefaultCarriageOffsetOnDrag = new Vector3(0, 5, 0);

    private BoxCollider _dragCollider;

    /// <summary>
    /// Keeps two independent caches. The first is value: true sends visit and interact to the
    /// carriage and enables the drag collider and tooltip, while false sends them to the grid
    /// adapter. The second is carryMode: true gives the drag collider the cell-bounds shape, false
    /// gives it the length-based shape. Each part is skipped when unchanged unless force is set,
    /// and the whole call does nothing when no view was supplied at init.
    /// </summary>
    public void InternalSetColliders(bool value, bool carryMode, bool force = false)
    {
        if (_dragCollider != null)
        {
            if (_prevActiveState != value || force)
            {
                _prevActiveState = value;

                // Only the drag collider is toggled here; the bound collider added in
                // LoadCarriageComponents keeps whatever state it has.
                _tappableHolder.visitableItem = value ? _carriageVisitableItem : _gridVisitableItem;
                _tappableHolder.interactableItem = value ? _carriageInteractableItem : _gridInteractableItem;

                _dragCollider.enabled = value;
                View.carriageToolTip.enabled = value;
            }

            if (_prevMode != carryMode || force)
            {
                _prevMode = carryMode;

                _dragCollider.center = carryMode ? _carryCenter : _originCenter;
                _dragCollider.size = carryMode ? _carrySize : _originSize;
            }
        }
    }

    /// <summary>
    /// Origin values come from the carriage length in InitWithModel; carry values are the union of
    /// the prefab cell colliders in the view's local space.
    /// </summary>
    private Vector3 _originCenter,
        _originSize,
        _carryCenter,
        _carrySize;

    private TappableHolder _tappableHolder;
    private IVisitable _carriageVisitableItem, _gridVisitableItem;
    private IInteractable _carriageInteractableItem, _gridInteractableItem;

    /// <summary>
    /// Both flags start false, the same as the state InitWithModel requests. That is why the init
    /// call passes force; without it both branches would be skipped, leaving the holder pointing at
    /// the carriage and the freshly added collider enabled.
    /// </summary>
    private bool _prevActiveState, _prevMode;

    public override void InitWithModel(Carriage carriage, StationCarriageView view = null, GameObject go = null)
    {
        base.InitWithModel(carriage, view, go);

        // With no view nothing is wired, _dragCollider stays null, and later InternalSetColliders
        // calls have no effect.
        if (view != null) {
            _tappableHolder = view.gameObject.AddComponent<TappableHolder>();

            _carriageVisitableItem = this;
            _carriageInteractableItem = this;

            _tappableHolder.dragableItem = this;
            _tappableHolder.visitableItem = _carriageVisitableItem;
            _tappableHolder.hoverableItem = this;
            _tappableHolder.selectableItem = this;
            _tappableHolder.interactableItem = this;

            // init drag collider

            _dragCollider = view.gameObject.AddComponent<BoxCollider>();

            // When the carriage has both an Engine and a ContainableCarriage, the box spans both
            // lengths and shifts back by the contained one. For example, lengths 10 and 6 give
            // size (16, 3.5, 3.5) and centre (-6, 0.5, 0).
            if (carriage.Engine != null && carriage.ContainableCarriage != null)
            {
                float carriageLength = carriage.Length + carriage.ContainableCarriage.Length;

                _dragCollider.center = _originCenter =
                    new Vector3(-carriage.ContainableCarriage.Length, DefaultCarriageHeight / 6, 0);
                _dragCollider.size = _originSize =
                    new Vector3(carriageLength, DefaultCarriageHeight + DefaultCarriageHeight / 6,
                        DefaultCarriageHeight + DefaultCarriageHeight / 6);
            }
            else
            {
                // Otherwise the box is as long as the carriage, with a 3 by 3 cross-section,
                // raised by 0.5. A length of 12 gives size (12, 3, 3).
                _dragCollider.center = _originCenter = new Vector3(0, DefaultCarriageHeight / 6, 0);
                _dragCollider.size = _originSize =
                    new Vector3(carriage.Length, DefaultCarriageHeight, DefaultCarriageHeight);
            }

            // The collider sits on the view's own GameObject, so this sets the view's layer;
            // LoadCarriageComponents sets the same layer again.
            _dragCollider.gameObject.layer = LayerMask.NameToLayer("Clickable");

            LoadCarriageComponents(carriage, view);

            view.InitCarriageLabel(this);

            // Runs after LoadCarriageComponents so that the carry shape is already recorded, and
            // forces both branches to apply.
            InternalSetColliders(false, false, true);
        }
    }

    /// <summary>
    /// Expects at least one CellContextHolder (inactive ones included) under the view, each with a
    /// BoxCollider. With none, indexing the first element throws. Bounds are read before the cells'
    /// parent is destroyed.
    /// </summary>
    private void LoadCarriageComponents(Carriage carriage, StationCarriageView view)
    {
        var cellContexes = view.transform.GetComponentsInChildren<CellContextHolder>(true);


        // Seeds the union with the first cell's collider; the others are encapsulated by the loop
        // below.
        var colider = cellContexes[0].GetComponent<BoxCollider>();
        // The box centre is taken through the cell's transform into the view's local space, where
        // the carry collider lives.
        Bounds carryBoun = new Bounds(view.transform.InverseTransformPoint(cellContexes[0].transform.TransformPoint(colider.center)), colider.size);

        for (int i = 1; i < cellContexes.Length; i++)
        {
            colider = cellContexes[i].GetComponent<BoxCollider>();
            carryBoun.Encapsulate(new Bounds(view.transform.InverseTransformPoint(cellContexes[i].transform.TransformPoint(colider.center)), colider.size));
        }

        // init right click visitor
        view.gameObject.layer = LayerMask.NameToLayer("Clickable");

        // init bound collider
        BoxCollider carryCollider = view.gameObject.AddComponent<BoxCollider>();
        // Stored as the carry shape so that carry mode gives the drag collider this same
        // cell-covering box.
        carryCollider.center = _carryCenter = carryBoun.center;
        carryCollider.size = _carrySize = carryBoun.size;

        // init visitors

        var gridVisitor = new CellVisitorAdapter(carriage.Grid);

        // One adapter over the carriage grid serves both visit and interact whenever
        // InternalSetColliders is called with value false.
        _gridVisitableItem = gridVisitor;
        _gridInteractableItem = gridVisitor;

        // destroy prefab cells
        var parentToDestroy = cellContexes[0].transform.parent.gameObject;
        // Destroys the object holding the first cell after all bounds have been read. Unity defers
        // Destroy to the end of the frame.
        Object.Destroy(parentToDestroy);

        // A turret in the device slot uses the big-turret factory and stands at the slot's grid
        // cell, facing that cell's action direction.
        if (carriage.DeviceSlot != null && carriage.DeviceSlot.Current != null)
        {
            var mortar = carriage.DeviceSlot.Current as Turret;

            if (mortar != null)
            {
                // If the slot's cell is missing, nothing spawns and no warning is logged, unlike
                // the turret-slot loop below.
                var cell = Model.Grid.GetCell(carriage.DeviceSlot.CellPosition);
                if (cell != null)
                {
                    BigTurretController skin;
                    TurretView skinView;
                    Turret.BigTurretFactory.Instance.CreateViewController(mortar, out skinView, out skin, true);
                    skinView.HideLabels();
                    skinView.transform.position = cell.Position;
                    skinView.transform.forward = cell.ActionDirection;

                    // Every animator in the spawned skin is disabled, so the turret is shown
                    // static in the station.
                    var animators = skinView.GetComponentsInChildren<Animator>(true);
                    if (animators != null && animators.Length > 0)
                    {
                        foreach (var animator in animators)
                        {
                            animator.enabled = false;
                        }
                    }
                }
            }
        }
        if (carriage.TurretSlots != null)
        {
            for (int i = 0; i < Model.TurretSlots.Length; i++)
            {
                var cell = Model.Grid.GetCell(Model.TurretSlots[i].CellPosition);
                if (cell != null)
                {
                    // An empty slot gives null and is skipped silently; only a missing cell
                    // produces the warning further down.
                    var turret = (Turret)Model.TurretSlots[i].Current;
                    if (turret != null)
                    {
                        TurretController skin;
                        TurretView skinView;
                        Turret.Factory.Instance.CreateViewController(turret, out skinView, out skin, true);
                        skinView.HideLabels();
                        skinView.transform.position = cell.Position;
                        skinView.transform.forward = cell.ActionDirection;

                        var animators = skinView.GetComponentsInChildren<Animator>(true);
                        if (animators != null && animators.Length > 0)
                        {
                            foreach (var animator in animators)
                            {
                                animator.enabled = false;
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("Carriage " + Model.Name + " have turret but not have mount point for install model!");
                }
            }
        }

        var healZone = carriage.HealZone;
        if (healZone != null)
        {
            // The heal zone view is attached only if the view has a child transform named
            // healingRoom; otherwise just a warning is logged.
            var healBon = view.transform.GetTransformInChildren("healingRoom");
            if (healBon != null)
            {
                HealZoneController healZoneController;
                HealZoneView healZoneView;
                HealZone.Factory.Instance.CreateViewController(healZone, out healZoneView, out healZoneController, true);
                healZoneController.InitSlotsController(Model, healBon);

                // Moves the heal zone view's grandparent chain under the bone: its parent is
                // re-parented, then aligned to the bone's position and facing, and the model's
                // position is set to match.
                healZoneView.transform.parent.parent = healBon;
                healZoneView.transform.parent.position = healBon.position;
                healZoneView.transform.parent.forward = healBon.forward;
                healZone.Position = healBon.position;
            }
            else
            {
                Debug.LogWarning(view.transform.name + " does not have heal room bone! Expected name: 'healingRoom'");
            }
        }

        carriage.ShowItemViews(true);

        // Fix points stored for this carriage id are spawned at offsets relative to the carriage
        // model's position.
        var fixPoints = Singleton<FixManager>.instance.Entities(Model.Id);
        foreach (var p in fixPoints)
        {
            view.OnSpawnFixPoint(p, p.Position - Model.Position);
        }
    }

    public void OnEnableInteraction(bool value, bool carryMode)
    {
        InternalSetColliders(value, carryMode);
    }

    public void Accept(IVisitor visitor, Vector3 hitPoint)
    {
        visitor.Visit(this);
    }

    public void DragStart(IDragVisitor visitor, Vector3 hitPoint)
    {
        // The flag is raised before the visitor's DragStart and cleared only after its DragEnd, so
        // the model reads as dragging through every visitor callback.
        Model.IsDragging = true;

        visitor.DragStart(this, hitPoint);
    }

    public void Drag(IDragVisitor visitor, Vector3 hitPoint)
    {
        visitor.Drag(this, hitPoint);
    }

    public void DragEnd(IDragVisitor visitor, Vector3 hitPoint)
    {
        visitor.DragEnd(this, hitPoint);

        Model.IsDragging = false;
    }

    public void SetPosition(Vector3 position)
    {
        // The position goes through ModelInterpolator instead of being written to the model, while
        // SetDirection below writes Model.Direction directly.
        ModelInterpolator.MoveTo(Model, position);
    }

    public Vector3 Position
    {
        get { return Model.Position; }
    }

    public void SetDirection(Vector3 direction)
    {
        Model.Direction = direction;
    }

    public Vector3 Direction
    {
        get { return Model.Direction; }
    }

    public bool IsDraggable
    {
        get { return Model.CanBeDragged; }
    }

    /// <summary>
    /// A plain auto-property, not linked to Model.IsDragging.
    /// </summary>
    public bool IsDragged { get; set; }

    public void HoverStart(IHoverVisitor visitor)
    {
        // Hover starts only in the default station mode, for a carriage that can be dragged and is
        // not IsSepareateTender. HoverEnd checks only the mode, so it also fires for carriages
        // that never started a hover.
        if (Station.Instance.StationMode == EStationMode.Default
            && !Model.IsSepareateTender
            && Model.CanBeDragged)
        {
            visitor.HoverStart(this);
        }
    }

    public void Hover(IHoverVisitor visitor, InputOptions options)
    {
        visitor.Hover(this);
    }

    public void HoverEnd(IHoverVisitor visitor)
    {
        if (Station.Instance.StationMode == EStationMode.Default)
        {
            visitor.HoverEnd(this);
        }
    }

    public void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions)
    {
        selectionVisitor.Select(this);
    }

    public void Action(IActionVisitor actionVisitor, InputOptions inputOptions)
    {
        actionVisitor.Interact(this);
    }
}
