/*
 * Builds the scene side of a carriage from its model. Walls, floors and element slots are tagged
 * as damageable. The per-cell colliders are replaced by one clickable box routed to the cell grid.
 * Views and controllers are created for whichever tender, engine, heal zone, turrets and device
 * the model holds. Each part is mounted on a named bone or grid cell; a missing bone or cell only
 * logs a warning.
 */
using UnityEngine;

public class CarriageController : BaseController<Carriage, CarriageView, CarriageContext>
{
    
    private GameObject _rootObject;

    public CarriageController(){
    }

    /// <summary>
    /// DestroyImmediate removes the root view object within this call, before base teardown, rather
    /// than at the end of the frame.
    /// </summary>
    protected override void OnDestroyController(){
        GameObject.DestroyImmediate(_rootObject);
        base.OnDestroyController();
    }

    public override void InitWithModel(Carriage model, CarriageView view, GameObject go){
        _rootObject = view.gameObject;
        base.InitWithModel(model, view, go);
        // Collected from the view's parent, inactive objects included. The bounds step below reads
        // index 0, so at least one holder is required, and every holder needs a BoxCollider.
        CellContextHolder[] cellHolders = view.transform.parent.GetComponentsInChildren<CellContextHolder>(true);
        foreach (GameObject wall in view.wallsGameObjects){
            if (wall != null)
            {
                DamageableHolder holder = wall.AddComponent<DamageableHolder>();
                holder.damageableItem = model.Wall;
            }
        }
        foreach (GameObject floor in view.floorGameObjects){
            if (floor != null)
            {
                DamageableHolder holder = floor.AddComponent<DamageableHolder>();
                holder.damageableItem = model.Floor;
            }
        }
        // Slot i is bound to CarriageElementList[i], so the element list must be at least as long
        // as the slot array. A null slot is skipped but still uses up its index.
        if (view.carriageElementSlots != null) {
            for (int i = 0; i < view.carriageElementSlots.Length; i++) {
                FixSlot fixSlot = view.carriageElementSlots[i];
                if (fixSlot != null) {
                    DamageableHolder holder = fixSlot.collider.gameObject.AddComponent<DamageableHolder>();
                    holder.damageableItem = model.CarriageElementList[i];
                }
            }
        }
        // fill box collider
        var boxCollider = cellHolders[0].GetComponent<BoxCollider>();
        // Unions every cell's box into one Bounds. Each box is centred at its collider centre plus
        // the holder's position, and its size is used as is. For example, two unit cells with zero
        // centre at x 0 and x 2 give x from -0.5 to 2.5, so centre 1 and size 3.
        var bounds = new Bounds(boxCollider.center + cellHolders[0].transform.position, boxCollider.size);
        for (int i = 1; i < cellHolders.Length; i++){
            boxCollider = cellHolders[i].GetComponent<BoxCollider>();
            bounds.Encapsulate(new Bounds(boxCollider.center + cellHolders[i].transform.position, boxCollider.size));
        }
        // The single box becomes the click target. The root goes on the Clickable layer, and its
        // holder sends visits and interactions to an adapter over the model's grid.
        _rootObject.layer = LayerMask.NameToLayer("Clickable");
        var boundsCollider = _rootObject.AddComponent<BoxCollider>();
        boundsCollider.center = bounds.center;
        boundsCollider.size = bounds.size;
        var holderComponent = _rootObject.AddComponent<TappableHolder>();
        var cellAdapter = new CellVisitorAdapter(model.Grid);
        holderComponent.visitableItem = cellAdapter;
        holderComponent.interactableItem = cellAdapter;
        // Removes the object that holds the cell holders. Destroy is deferred to the end of the
        // frame, so the holders still exist for the rest of this method.
        GameObject.Destroy(cellHolders[0].transform.parent.gameObject);

        Tender tender = model.Tender;
        if (tender != null) {
            // The tender view is added to CoalBone, pointed at it and initialized before the
            // controller is bound to the same bone. The engine below follows the same order on
            // EngineBone.
            var bone = view.transform.parent.GetTransformInChildren("CoalBone");
            if (bone != null) {
                TenderController tenderController = new TenderController();
                TenderView tenderView = bone.gameObject.AddComponent<TenderView>();
                tenderView.coalTransform = bone;
                tenderView.InitView(tender);
                tenderController.InitWithModel(tender, tenderView, bone.gameObject);
            } else {
                Debug.LogWarning("Carriage " + Model.Name + " have tender but not have bone for install model!");
            }
        }

        TrainEngine engine = model.Engine;
        if (engine != null){
            Transform bone = view.transform.parent.GetTransformInChildren("EngineBone");
            if (bone != null){
                TrainEngineController engineController = new TrainEngineController();
                TrainEngineView engineView = bone.gameObject.AddComponent<TrainEngineView>();
                engineView.InitView(engine);
                engineController.InitWithModel(engine, engineView, bone.gameObject);
            }else{
                Debug.LogWarning("Fix engine bone in " + view.transform.name);
            }
        }

        HealZone healZone = model.HealZone;
        if (healZone != null) {
            Transform healBone = view.transform.parent.GetTransformInChildren("healingRoom");
            if (healBone != null) {
                HealZoneController healController;
                HealZoneView healView;
                HealZone.Factory.Instance.CreateViewController(healZone, out healView, out healController);
                // Slots are wired before the view's parent is moved onto the healing room bone.
                // The slot cell lookups therefore use the zone's position from when it was
                // created.
                healController.InitSlotsController(Model, healBone);
                // The view's parent object is placed under the bone and moved onto it. The model
                // is then given the same position.
                healView.transform.parent.parent = healBone;
                healView.transform.parent.position = healBone.position;
                healZone.AdjustPosition(healBone.position);
            } else {
                Debug.LogWarning("Carriage " + Model.Name + " have healZone but not have bone for install model!");
            }
        }

        if (model.TurretSlots != null && model.TurretSlots.Length > 0){
            // Each turret slot is resolved to a grid cell. A slot without a cell logs a warning
            // and is skipped, and an empty slot is skipped silently. The slot item is cast
            // directly to Turret, so a non-turret item there throws.
            for (int i = 0; i < model.TurretSlots.Length; i++){
                Cell mountPoint = model.Grid.GetCell(model.TurretSlots[i].CellPosition);
                if (mountPoint != null){
                    var turret = (Turret) model.TurretSlots[i].Current;
                    if (turret != null){
                        TurretController controller;
                        TurretView turretView;
                        Turret.Factory.Instance.CreateViewController(turret, out turretView, out controller);
                        turretView.transform.parent.parent = view.transform; 
                        // The offset is relative to the carriage, e.g. a cell at (12, 0, 3) on a
                        // carriage at (10, 0, 0) gives (2, 0, 3), placed from the carriage view.
                        turretView.transform.position = view.transform.TransformPoint(mountPoint.Position - model.Position);
                        turretView.transform.forward = mountPoint.ActionDirection;
                    }
                }
                else{
                    Debug.LogWarning("Carriage " + Model.Name + " have turret but not have mount point for install model!");
                }
            }
        }

        if (model.DeviceSlot != null && model.DeviceSlot.Current != null){
            Cell mountPoint = model.Grid.GetCell(model.DeviceSlot.CellPosition);
            if (mountPoint != null){
                // WaterTank and any type without a case create nothing. Only BigTurret builds a
                // view, mounted like the slot turrets above, and its as-cast skips an item that is
                // not a Turret.
                switch (model.DeviceSlot.Current.Type){
                    case EItemType.WaterTank:
                        break;

                    case EItemType.BigTurret:
                        Turret turret = model.DeviceSlot.Current as Turret;
                        if (turret != null) {
                            TurretController controller;
                            TurretView turretView;
                            Turret.Factory.Instance.CreateViewController(turret, out turretView, out controller);
                            turretView.transform.parent.parent = view.transform;
                            turretView.transform.position = view.transform.TransformPoint(mountPoint.Position - model.Position);
                            turretView.transform.forward = mountPoint.ActionDirection;
                        }
                        break;
                }
            }
            else{
                Debug.LogWarning("Carriage " + Model.Name + " have turret but not have mount point for install model!");
            }
        }

        Model.ShowItemViews(true);

        // Fix points
        var fixPointEntityList = Singleton<FixManager>.instance.Entities(Model.Id);
        foreach (FixPoint fixPoint in fixPointEntityList) {
            fixPoint.allowPlaySoundOnCreate = false;
            view.OnSpawnFixPoint(fixPoint, fixPoint.Position - Model.Position, true);
        }

        // Runs last, after every child view and fix point above has been attached.
        View.InitRenderers();
    }
}
