/*
 * Runs the station scene of the current town. It builds the station and player grids from a
 * context, places saved turrets and big turrets on them, moves the player train between the crew,
 * depot and market positions, and writes turret placement back to the town arsenal. The factory
 * creates it through InitWithContext, which sets the static Instance, the grids and Context. Init
 * must then run with the town before any mode change or Update, because it creates the train mover
 * they use. Destroy removes the turrets found on both grids, shuts down the station singletons and
 * clears Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Station : TypedModel<StationContext, Station>
{
    /// <summary>
    /// These ids tag the items placed on each grid; the save methods and Destroy find items through
    /// the item manager by these ids.
    /// </summary>
    public const int PlayerGridId = -11;
	public const int StationGridId = -12;
    private const float DefaultStationCellSize = 2f;
    /// <summary>
    /// The feature keys decide in Init whether turrets and devices are loaded at all.
    /// </summary>
    private readonly WhatKey _turretsFeatureKey = new CustomWhatKey("Turrets");
    private readonly WhatKey _devicesFeatureKey = new CustomWhatKey("Devices");
    
    /// <summary>
    /// Set by InitWithContext and cleared by Destroy and DestroyForTests; the repair service reads
    /// it to compare the station's town with the player's node.
    /// </summary>
    public static Station Instance { get; private set; }

    public WorldMapTown CurrentTown
    {
        get
        {
            // Read from the world map node manager on every access rather than stored.
            return Game.wmNodeManager.CurrentTown;
        }
    }

    public StationContext Context { get; private set; }
    public Vector3 MarketTrainPoint
    {
        get
        {
            return _marketTrainPoint;
        }
        // Only x is taken from the new value, and y and z keep their earlier values; for example,
        // setting (5, 2, 9) over (0, 1, 3) gives (5, 1, 3).
        set
        {
            _marketTrainPoint = new Vector3(value.x, _marketTrainPoint.y, _marketTrainPoint.z);
        }
    }
	
	public Grid PlayerGrid { get; private set; }
    public Grid StationGrid { get; private set; }
    public bool CanEnterBuildings { get; set; }
    public bool CanCharactersInteraction { get; set; }

    public ETownDistrict District
    {
        get
        {
            return _district;
        }
    }

    public EStationMode StationMode
    {
        get
        {
            return _stationMode;
        }
        set {
            // Assigning the current mode again returns early, so the camera, train position and
            // district are not reset.
            if (_stationMode == value)
            {
                return;
            }
            // A mode whose building feature is off is refused without notice, and the old mode
            // stays.
            if (value == EStationMode.MarketManager && !Game.featureManager.FeatureValue(new BuildingWhatKey(ETownBuilding.Market), true))
            {
                return;
            }
            if (value == EStationMode.CarriageManager && !Game.featureManager.FeatureValue(new BuildingWhatKey(ETownBuilding.Depot), true))
            {
                return;
            }
            WorldMapTown worldMapTown = Game.wmNodeManager.CurrentTown;
            StationCameraController.Instance.SetMode(value);
            switch (value)
            {
                case EStationMode.CarriageManager:
                {
                    SimpleCharacterMover.CompleteMove();
                    UIManager.instance.CharacterPanel.topPanel.SetActive(false);
                    // Each entry into the depot starts a new DepotSession, which is ended when
                    // crew mode is entered.
                    _depotSession = new DepotSession();
                    _depotSession.StartSession();
                    Singleton<StationCrewManager>.instance.Deactivate();
                    Singleton<StationCarriageManager>.instance.Activate();

                    Train.userTrain.EnableInteraction(true, false);
                    // The train is turned to the hangar rotation, and the mover takes it to the
                    // hangar position with a move time of 0.7.
                    Train.userTrain.Direction = Context.hangarTrainBoneRotation * DefaultConstants.RailroadDirection;
                    _trainMover.MoveTime = 0.7f;
                    _trainMover.MoveTo(Context.hangarTrainBonePosition);
                    ClickVisitorHolder.CurrentClickVisitor.Reset(false);
                    // Unlike crew and market mode, depot mode does not copy the mode into the
                    // town's StationMode.
                    _district = ETownDistrict.Depot;
                } break;
                case EStationMode.CrewManager:
                {
                    SimpleCharacterMover.CompleteMove();
                    // Ends any open depot session, passing false for silenceMode.
                    CompleteDepotSession(false);
                    UIManager.instance.CharacterPanel.topPanel.SetActive(true);
                    // The carriage manager is only set up in a real station by Init, so it is only
                    // deactivated there.
                    if (BaseGameScene<StationSceneController>.instance.IsRealStation)
                    {
                        Singleton<StationCarriageManager>.instance.Deactivate();
                    }
                    Train.userTrain.EnableInteraction(false, false);
                    Train.userTrain.UpdateJoints();
                    Singleton<StationCrewManager>.instance.Activate();

                    Train.userTrain.Direction = Context.crewTrainBoneRotation * DefaultConstants.RailroadDirection;
                    _trainMover.MoveTime = 0.7f;
                    _trainMover.MoveTo(Context.crewTrainBonePosition);
                    ClickVisitorHolder.CurrentClickVisitor.Reset(false);
                    // Entering crew mode marks the town as visited and records it as the last
                    // visited town.
                    CheckFirstVisit();
                    _district = ETownDistrict.Station;
                    if (worldMapTown != null)
                    {
                        worldMapTown.StationMode = value;
                    }
                } break;
                case EStationMode.MarketManager:
                {
                    SimpleCharacterMover.CompleteMove();
                    UIManager.instance.CharacterPanel.topPanel.SetActive(true);
                    if (BaseGameScene<StationSceneController>.instance.IsRealStation)
                    {
                        Singleton<StationCarriageManager>.instance.Deactivate();
                    }
                    Singleton<StationCrewManager>.instance.Activate();
                    
                    Train.userTrain.Direction = Context.crewTrainBoneRotation * DefaultConstants.RailroadDirection;
                    // The market point is reset from the context on every entry into market mode,
                    // replacing any x set earlier by SetTrainInMarketPosition.
                    MarketTrainPoint = Context.marketTrainBonePosition;
                    Train.userTrain.EnableInteraction(true, true);
                    _trainMover.MoveTime = 0.7f;
                    _trainMover.MoveTo(MarketTrainPoint);
                    ClickVisitorHolder.CurrentClickVisitor.Reset(false);
                    _district = ETownDistrict.Market;
                    if (worldMapTown != null)
                    {
                        worldMapTown.StationMode = value;
                    }
                } break;
            }

            // _stationMode is assigned only after these calls, so anything they read through
            // StationMode still sees the old mode, while District already holds the new one.
            Game.questManager.OnMinuteUpdate(0);
            Game.featureManager.OnHourUpdate(0);
			UIManager.instance.UpdateEventPanel(false);
            _stationMode = value;
        }
    }

    /// <summary>
    /// Does nothing when no session is open; clearing the field afterwards means a session is
    /// completed only once.
    /// </summary>
    public void CompleteDepotSession(bool silenceMode = false)
    {
        if (_depotSession != null)
        {
            _depotSession.CompleteSession(silenceMode);
            _depotSession = null;
        }
    }

    public void CheckFirstVisit()
    {
        if (!CurrentTown.IsVisited)
        {
            CurrentTown.IsVisited = true;
        }
        // The last visited town id is updated on every call, not only on the first visit.
        Game.wmNodeManager.LastVisitedTownId = CurrentTown.ParentId;
    }

    /// <summary>
    /// Resets the train to the crew position and rotation, loads arsenal items onto the grids, and
    /// creates the train mover. It reads Context and the grids, so it must run after
    /// InitWithContext.
    /// </summary>
    public void Init(WorldMapTown town)
    {
        CanEnterBuildings = true;
        CanCharactersInteraction = true;
        Train.userTrain.ResetMoveables();
        Train.userTrain.InitStationPosition(Context.crewTrainBonePosition);
        Train.userTrain.PositionOnStation = Context.crewTrainBonePosition;
        for (int i = 0; i < Train.userTrain.CarriagesCount; i++)
        {
            Train.userTrain.Carriages[i].Direction = Context.crewTrainBoneRotation * DefaultConstants.RailroadDirection;
        }
        Train.Factory.Instance.InitStationViewController(Train.userTrain);
        // Station-grid items are loaded before player-grid items in both branches.
        if (Game.featureManager.FeatureValue(_turretsFeatureKey, true))
        {
            LoadAndCreateTurrets(town.Arsenal.StationTurretsData, StationGrid);
            LoadAndCreateTurrets(town.Arsenal.playerTurretsData, PlayerGrid);
        }
        if (Game.featureManager.FeatureValue(_devicesFeatureKey, true))
        {
            LoadAndCreateDevices(town.Arsenal.stationDevicesData, StationGrid);
            LoadAndCreateDevices(town.Arsenal.playerDevicesData, PlayerGrid);
        }
        _marketTrainPoint = Context.marketTrainBonePosition;
        _trainMover = new SimpleTrainMover(Train.userTrain);
        // The carriage manager exists only in a real station, while the crew manager is always
        // initialized.
        if (BaseGameScene<StationSceneController>.instance.IsRealStation)
        {
            Singleton<StationCarriageManager>.Init();
            Singleton<StationCarriageManager>.instance.Prepare(CurrentTown, Context);
        }
		Singleton<StationCrewManager>.Init();
    }

    private void LoadAndCreateTurrets(List<TurretSaveData> data, Grid grid)
    {
        if (grid == null)
        {
            return;
        }
        // Collects the grid's turret cells once; on the station grid they are handed out in order
        // as turrets load.
        List<Cell> cells = grid.GetCells(ECellType.Turret, null);
        foreach (TurretSaveData turretSaveData in data)
        {
            // Saved entries that do not create a Turret are skipped before anything is registered.
            Turret turret = ItemManager.CreateItem(turretSaveData) as Turret;
            if (turret == null)
            {
                continue;
            }
            turret.Weapon.ApplyModifiers(turretSaveData.weaponModifiers);
            Game.itemManager.RegisterItem(turret);
            TurretView turretView;
            TurretController turretController;
            Turret.Factory.Instance.CreateViewController(turret, out turretView, out turretController, true, 0, null);
            turretView.HideLabels();
            Cell cell;
            // On the station grid, turrets take cells in list order and ignore their saved
            // position. Once those cells run out, or on the player grid, the saved position is
            // used. With no cell, the turret stays registered with a view but is not placed.
            if (grid.Id == StationGridId && cells.Count > 0)
            {
                cell = cells[0];
                cells.RemoveAt(0);
            }
            else
            {
                cell = grid.GetCell(turretSaveData.position);
            }
            if (cell != null)
            {
                turret.Init(cell.Position, cell.ActionDirection, grid, grid.Id);
                cell.Occupy(turret);
            }
        }
    }

    /// <summary>
    /// Like the turret loader, this method returns without doing anything when grid is null.
    /// </summary>
    private void LoadAndCreateDevices(List<DeviceSaveData> data, Grid grid)
    {
        if (grid == null)
        {
            return;
        }
        for (int i = 0; i < data.Count; i++)
        {
            DeviceSaveData deviceSaveData = data[i];
            // Big turrets rebuild their weapon modifiers from the two saved integers; water tanks
            // and any other types are created but not placed.
            IItemable item = ItemManager.CreateItem(deviceSaveData);
            switch (item.Type)
            {
                case EItemType.BigTurret:
                {
                    Turret turret = item as Turret;
                    if (turret != null)
                    {
                        WeaponModifierContext context = new WeaponModifierContext(deviceSaveData.deviceIntSaveVariable1, deviceSaveData.deviceIntSaveVariable2);
                        turret.Weapon.ApplyModifiers(context);
                        Game.itemManager.RegisterItem(turret);
                        TurretView turretView;
                        BigTurretController bigTurretController;
                        Turret.BigTurretFactory.Instance.CreateViewController(turret, out turretView, out bigTurretController, true, 0, null);
                        turretView.HideLabels();
                        Cell cell = grid.GetCell(deviceSaveData.position);
                        if (cell != null)
                        {
                            cell.Occupy(turret);
                            turret.Init(cell.Position, cell.ActionDirection, grid, grid.Id);
                        }
                    }
                    break;
                }
                case EItemType.WaterTank:
                    break;
            }
        }
    }

    public void RefillCharactersConsumableItems()
    {
        // Only persons controlled by the player are considered.
        HashSet<int> controlledIds = Game.personPool.data.controlled;
        foreach (int pid in controlledIds)
        {
            Person person = Game.personPool.PersonById(pid);
            if (person.character == null)
            {
                continue;
            }
            // A character is refilled when connected to a carriage, or when TownIdIfNotInTrain
            // matches this town.
            if (!person.character.IsConnectedToCarriage && person.TownIdIfNotInTrain() != CurrentTown.ParentId)
            {
                continue;
            }
            // Kits with a base HP of 0 are skipped, and a full kit is neither recharged nor
            // reported.
            if (person.character.MedkitBaseHp > 0f && person.character.MedkitHp < person.character.MedkitBaseHp)
            {
                person.character.RechargeMedicalKit(1f);
                UIManager.instance.InfoPanel.AddText(string.Concat(new string[] {
                    UIHelper.LocalizedPersonName(person.name).SetColor(UIHelper.ClrHighlight),
                    " ",
                    "RECHARGE_MEDICAL_KIT_NOTIFICATION".Localize(ELCategory.GameLogic)
                }), false);
            }
            if (person.character.RepairKitBaseHp > 0f && person.character.RepairKitHp < person.character.RepairKitBaseHp)
            {
                person.character.RechargeRepairKit(1f);
                UIManager.instance.InfoPanel.AddText(string.Concat(new string[] {
                    UIHelper.LocalizedPersonName(person.name).SetColor(UIHelper.ClrHighlight),
                    " ",
                    "RECHARGE_REPAIR_KIT_NOTIFICATION".Localize(ELCategory.GameLogic)
                }), false);
            }
        }
    }

    public void RefillTrainConsumables()
    {
        // Walks every carriage and recharges small turrets in its turret slots, a big turret in
        // its device slot and its heal zone, posting one message per recharge.
        for (int i = 0; i < Train.userTrain.Carriages.Count; i++)
        {
            Carriage carriage = Train.userTrain.Carriages[i];
            if (carriage.TurretSlots != null)
            {
                for (int j = 0; j < carriage.TurretSlots.Length; j++)
                {
                    TurretSlot turretSlot = carriage.TurretSlots[j];
                    if (turretSlot == null)
                    {
                        continue;
                    }
                    if (turretSlot.Current is Turret)
                    {
                        Turret turret = (Turret)turretSlot.Current;
                        // Turrets that need no recharge are skipped without a message.
                        if (!turret.IsNeedRecharge)
                        {
                            continue;
                        }
                        turret.RechargeAmmo();
                        UIManager.instance.InfoPanel.AddText(turret.Name.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight) + " " + "RECHARGE_SMALL_TURRET_NOTIFICATION".Localize(ELCategory.GameLogic), false);
                    }
                }
            }
            if (carriage.DeviceSlot != null && carriage.DeviceSlot.Current is Turret)
            {
                Turret bigTurret = (Turret)carriage.DeviceSlot.Current;
                if (bigTurret.IsNeedRecharge)
                {
                    bigTurret.RechargeAmmo();
                    UIManager.instance.InfoPanel.AddText(bigTurret.Name.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight) + " " + "RECHARGE_BIG_TURRET_NOTIFICATION".Localize(ELCategory.GameLogic), false);
                }
            }
            // The heal zone is recharged whenever its relative repair kit HP is below full.
            if (carriage.HealZone != null && carriage.HealZone.RelativeRepairKitHp < 1f)
            {
                carriage.HealZone.RechargeRepairKit(1f);
                UIManager.instance.InfoPanel.AddText(carriage.HealZone.Name.SetColor(UIHelper.ClrHighlight) + " " + "RECHARGE_HEAL_ZONE_NOTIFICATION".Localize(ELCategory.GameLogic), false);
            }
        }
    }

    public void SetTrainInMarketPosition(Vector3 position)
    {
        // Acts only in market mode, otherwise the position is dropped. Its move time of 0.5 is
        // shorter than the 0.7 used on mode changes.
        if (StationMode == EStationMode.MarketManager)
        {
            MarketTrainPoint = position;
            _trainMover.MoveTime = 0.5f;
            _trainMover.MoveTo(MarketTrainPoint);
        }
    }

    protected override Station InitWithContext(StationContext context)
    {
        // Instance is set before the grids are built, and Context only after them.
        Instance = this;
        CreateGrids(context);
        if (PlayerGrid != null)
        {
            PlayerGrid.AdjustPosition(context.playerGridPosition);
        }
        // The player grid may be absent, but the station grid is used unchecked, so the context
        // must supply station cells.
        StationGrid.AdjustPosition(context.stationGridPosition);
        Context = context;
        return this;
    }

    /// <summary>
    /// Builds a 1×1 station grid with the default cell size and no player grid, without touching
    /// the train, the town or the managers.
    /// </summary>
    public static void CreateStationForUnitTests()
    {
        Instance = new Station();
        StationContext stationContext = new StationContext();
        stationContext.stationGridPosition = Vector3.zero;
        stationContext.stationGridCells = new CellContext[1];
        stationContext.stationGridColCount = 1;
        stationContext.stationGridRowCount = 1;
        CellContext cellContext = new CellContext();
        cellContext.cellSize = DefaultStationCellSize;
        stationContext.stationGridCells[0] = cellContext;
        Instance.Context = stationContext;
        Instance.CreateGrids(stationContext);
    }

    private void CreateGrids(StationContext context)
    {
        // The station grid reuses the player grid's first cell size, and without player cells both
        // use the default of 2; for example, player cells of size 1.5 also make the station cells
        // 1.5.
        float cellSize = DefaultStationCellSize;
        if (context.playerGridCells != null && context.playerGridCells.Length > 0)
        {
            cellSize = context.playerGridCells[0].cellSize;
			PlayerGrid = new Grid(context.playerGridCells, context.playerGridColCount, context.playerGridRowCount, PlayerGridId, 0, cellSize);
        }
        if (context.stationGridCells != null)
        {
			StationGrid = new Grid(context.stationGridCells, context.stationGridColCount, context.stationGridRowCount, StationGridId, 0, cellSize);
        }
    }

    public void UpdatePlayerCharacters()
    {
        if (Train.userTrain != null)
        {
            Train.userTrain.UpdateAssignedCharacters();
        }
        UpdatePersonModifiers();
        if (UIManager.IsAlive)
        {
            UIManager.instance.CharacterPanel.Rebuild(false);
        }
    }

    public void UpdatePersonModifiers()
    {
        List<Character> characters = Singleton<CharacterManager>.instance.Entities();
        for (int i = 0; i < characters.Count; i++)
        {
            Character character = characters[i];
            if (character == null || character.IsRemoved)
            {
                continue;
            }
            Person person = Game.personPool.PersonById(character.UID);
            if (person != null && person.characterController != null)
            {
                person.ApplyCharacter();
                Game.personPool.UpdateLocation(character, this);
            }
        }
    }

    public void UpdateTurretsData()
    {
        List<TurretSaveData> turretsData = new List<TurretSaveData>();
        // Saves each ordinary turret on the station grid with the cell under its position, then
        // does the same for the player grid; big turrets are handled by UpdateDevicesData.
        List<int> stationItemIds = Game.itemManager.ItemsByGridId(StationGridId);
        for (int i = 0; i < stationItemIds.Count; i++)
        {
            IItemable item = Game.itemManager.ItemById(stationItemIds[i]);
            if (item.Type == EItemType.Turret)
            {
                Turret turret = (Turret)item;
                TurretSaveData turretSaveData = new TurretSaveData(turret);
                Cell cellForPos = StationGrid.GetCellForPos(turret.Position, false);
                turretSaveData.position = new CellPositionContext(cellForPos);
                turretsData.Add(turretSaveData);
            }
        }
        // Station turrets go through ApplyTurretSaveData, while the player list replaces the
        // arsenal field directly.
        CurrentTown.Arsenal.ApplyTurretSaveData(turretsData);
        turretsData = new List<TurretSaveData>();
        List<int> playerItemIds = Game.itemManager.ItemsByGridId(PlayerGridId);
        for (int l = 0; l < playerItemIds.Count; l++)
        {
            IItemable item = Game.itemManager.ItemById(playerItemIds[l]);
            if (item.Type == EItemType.Turret)
            {
                Turret turret = (Turret)item;
                TurretSaveData turretSaveData = new TurretSaveData(turret);
                Cell cellForPos = PlayerGrid.GetCellForPos(turret.Position, false);
                turretSaveData.position = new CellPositionContext(cellForPos);
                turretsData.Add(turretSaveData);
            }
        }
        CurrentTown.Arsenal.playerTurretsData = turretsData;
    }

    public void UpdateDevicesData()
    {
        List<DeviceSaveData> devicesData = new List<DeviceSaveData>();
        // Mirrors UpdateTurretsData for big turrets, storing both lists directly on the arsenal.
        List<int> stationItemIds = Game.itemManager.ItemsByGridId(StationGridId);
        for (int i = 0; i < stationItemIds.Count; i++)
        {
            IItemable item = Game.itemManager.ItemById(stationItemIds[i]);
            if (item.Type == EItemType.BigTurret)
            {
                Turret turret = (Turret)item;
                DeviceSaveData deviceSaveData = new DeviceSaveData(turret);
                Cell cellForPos = StationGrid.GetCellForPos(turret.Position, false);
                deviceSaveData.position = new CellPositionContext(cellForPos);
                devicesData.Add(deviceSaveData);
            }
        }
        CurrentTown.Arsenal.stationDevicesData = devicesData;
        devicesData = new List<DeviceSaveData>();
        List<int> playerItemIds = Game.itemManager.ItemsByGridId(PlayerGridId);
        for (int l = 0; l < playerItemIds.Count; l++)
        {
            IItemable item = Game.itemManager.ItemById(playerItemIds[l]);
            if (item.Type == EItemType.BigTurret)
            {
                Turret turret = (Turret)item;
                DeviceSaveData deviceSaveData = new DeviceSaveData(turret);
                Cell cellForPos = PlayerGrid.GetCellForPos(turret.Position, false);
                deviceSaveData.position = new CellPositionContext(cellForPos);
                devicesData.Add(deviceSaveData);
            }
        }
        CurrentTown.Arsenal.playerDevicesData = devicesData;
    }

    /// <summary>
    /// Advances the train mover each frame and moves characters only in crew mode once the train
    /// has arrived; the carriage sliders update whenever the carriage manager exists.
    /// </summary>
    public override void Update(float dt)
    {
        if (_trainMover != null)
        {
            _trainMover.Update(dt);
        }
        if (StationMode == EStationMode.CrewManager && _trainMover != null && _trainMover.IsTargetReached)
        {
            SimpleCharacterMover.Update(dt);
        }
        if (Singleton<StationCarriageManager>.instance != null)
        {
            Singleton<StationCarriageManager>.instance.MarketCarriageSlider.Update();
            Singleton<StationCarriageManager>.instance.PlayerCarriageSlider.Update();
        }
    }

    /// <summary>
    /// Clears only the static Instance, leaving grids, items and singletons untouched.
    /// </summary>
    public void DestroyForTests()
    {
        Instance = null;
    }

    public override void Destroy()
    {
        SimpleCharacterMover.CompleteMove();
        // Turrets are removed by grid id before the grids are destroyed, since the lookup relies
        // on the items still being tagged with those ids.
        List<int> stationTurrets = Game.itemManager.ItemsByGridId(StationGridId);
        foreach (int stationTurretId in stationTurrets)
        {
            Turret turretStationTurret = Game.itemManager.ItemById(stationTurretId) as Turret;
            if (turretStationTurret != null)
            {
                turretStationTurret.DestroyViewController();
                Game.itemManager.Remove(turretStationTurret);
            }
        }
        List<int> playerTurrets = Game.itemManager.ItemsByGridId(PlayerGridId);
        foreach (int playerTurretId in playerTurrets)
        {
            Turret turretplayerTurrets = Game.itemManager.ItemById(playerTurretId) as Turret;
            if (turretplayerTurrets != null)
            {
                turretplayerTurrets.DestroyViewController();
                Game.itemManager.Remove(turretplayerTurrets);
            }
        }
        if (PlayerGrid != null)
        {
            PlayerGrid.Destroy();
            PlayerGrid = null;
        }
        if (StationGrid != null)
        {
            StationGrid.Destroy();
            StationGrid = null;
        }
        if (BaseGameScene<StationSceneController>.instance.IsRealStation)
        {
            Singleton<StationCarriageManager>.Fini();
        }
        Singleton<StationCrewManager>.instance.Visitor = null;
        Singleton<StationCrewManager>.Fini();
        Context = null;
        // The mover is used unchecked here, so Destroy expects Init to have run.
        _trainMover.Destroy();
        _trainMover = null;
        if (Train.userTrain != null)
        {
            Train.userTrain.DestroyViewController();
        }
        Instance = null;
        base.Destroy();
    }

    /// <summary>
    /// Maps each station type to a three-letter code; any other value gives "?".
    /// </summary>
    public static string StationTypeToString(EStationType type)
    {
        switch (type)
        {
            case EStationType.BigStation:
            {
                return "BIG";
            }
            case EStationType.MediumStation:
            {
                return "MED";
            }
            case EStationType.SmallStation:
            {
                return "SML";
            }
            case EStationType.NPCStation:
            {
                return "NPC";
            }
            case EStationType.WashingtonStation:
            {
                return "WSH";
            }
            case EStationType.Tutorial:
            {
                return "TUT";
            }
            default:
            {
                return "?";
            }
        }
    }

    /// <summary>
    /// Creates a fresh Station and initializes it from the context through InitWithContextMain.
    /// </summary>
    public class Factory : BaseFactory<Station, StationView, StationController, StationContext, StationContextHolder, Station.Factory>
    {
        protected override Station InternalCreateModel(StationContext context)
        {
            return new Station().InitWithContextMain(context);
        }
    }

    /// <summary>
    /// Non-null only while a depot session opened by depot mode is still running.
    /// </summary>
    private DepotSession _depotSession;
    private Vector3 _marketTrainPoint;
    private SimpleTrainMover _trainMover;
    /// <summary>
    /// Set only by the StationMode setter, so it keeps its default until a mode is first entered.
    /// </summary>
    private ETownDistrict _district;
    private EStationMode _stationMode;
}
