/*
 * Represents a station on the world map. The Factory builds it through InitWithContext, which
 * copies the static XML data, creates repair and heal services according to building flags,
 * registers those services with the time line, and builds Economy, Depo and Arsenal. Saved state
 * is then layered on by ApplyModifiers, and GetModifiersContext writes the same fields back, so
 * the two must stay in step. Destroy unregisters the time-line listeners. Update ticks the depot
 * and arsenal only for enabled towns the player is not at. Epidemy switches Morbidity between its
 * maximum and the base value.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldMapTown : TypedModel<WorldMapTownContext, WorldMapTown>
{
	public class Factory : BaseFactory<WorldMapTown, WorldMapTownView, WorldMapTownController, WorldMapTownContext, WorldMapTownHolder, WorldMapTown.Factory>
	{
		protected override WorldMapTown InternalCreateModel(WorldMapTownContext cnt)
		{
			return new WorldMapTown().InitWithContextMain(cnt);
		}

        /// <summary>
        /// CreateModel has already run InitWithContext, so the name given here overrides the
        /// context name, and the NPC flag is set afterwards.
        /// </summary>
        public WorldMapTown CreateNpcTownModel(WorldMapTownContext cnt, string name)
        {
            WorldMapTown t = CreateModel(cnt);
            t.Name = name;
            t.IsNpcTown = true;

			// The economy is randomized by player difficulty except during the preface.
			if (!Game.IsPreface)
			{
                t.Economy.Randomize(Game.player.Difficulty01);
			}
            return t;
        }
	}

	/// <summary>
	/// The morbidity value that Epidemy treats as a full epidemic.
	/// </summary>
	public const float MaxMorbidity = 1f;

    /// <summary>
    /// Buildings on station with persons
    /// </summary>
    public List<BuildingData> stationBuildingsData;

    public List<string> historyEventList = new List<string>();

    #region SceneData
    [NonLocalizable]
    public string stationSceneName;
    #endregion

    #region Services
    public CarriageRepairService CarriageRepairService { get; private set; }
    public CharacterHealService CharacterHealService { get; private set; }

    /// <summary>
    /// Derived from the station type during InitWithContext.
    /// </summary>
    public string StationContextHolderURI { get; private set; }
    #endregion

#region IWorldMapTownData
	public bool IsVisited { get; set; }
	public int VisitCount { get; set; }

	public Economy Economy { get; private set; }
    // Как ни странно, для шопа в тюрьме эта инфа нужна. По-другому не получилось. Инфа в NodeOptionenuTown.IsTwoEnabled
    public Jail Jail { get; private set; }

#endregion
    
	#region New Morbidity

	/// <summary>
	/// Starts at the base value from the context and is overwritten from the save by
	/// ApplyModifiers.
	/// </summary>
	public float Morbidity { get; private set; }

	// Базовый показатель того, как сильно на станции эпидемия.
	private float _morbidityBase;

	public bool Epidemy
	{
		// Epidemy is true only when Morbidity equals 1 within float tolerance; with base 0.3,
		// setting it true gives 1 and setting it false gives 0.3, dropping any other saved value.
		get { return MathHelper.AreFloatsEqual(Morbidity, MaxMorbidity); }
		set { Morbidity = value ? MaxMorbidity : _morbidityBase; }
	}
	
	#endregion

    public EStationType StationType {get; private set;}
    public EGameContentFlags ContentFlag { get; private set; }
    public EStationMode StationMode { get; set; }

	public ETownBuilding Buildings { get; private set; }

    public ECaptionState CaptionState { get; private set; }

    public bool IsDirty { get; set; }
    
    public WariantFList questWArgs;
    public List<QuestSpawner> questSpawners;

	#region Xml methods

	protected override WorldMapTown InitWithContext(WorldMapTownContext context)// эта функция только при инициализации
	{
		// The view URIs are replaced only when the context supplies a non-empty array, so the
		// defaults stay otherwise.
		if (context.viewUri != null && context.viewUri.Length > 0)
		{
			ViewUris = context.viewUri;
		}
		
		Name = context.name;
		StationType = context.stationType;
        ContentFlag = context.contentFlag;
        // An NPCStation type maps to NPCStation mode and every other type maps to SmallStanion;
        // ApplyModifiers can later override this.
        StationMode = StationType == EStationType.NPCStation ? EStationMode.NPCStation : EStationMode.SmallStanion;
        StationContextHolderURI = WorldMapTownContext.GetStationURIByType(context.stationType);
		Position = context.position;
		EulerAngle = context.eulerAngle;
        IsJailPresent = context.isJailPresent;
		LocalScale = context.localScale;
		_morbidityBase = context.morbidityBase;
        government = context.government;
        FlagPos = context.flagPos;
        SmokePos = context.smokePos;
        buildingIconPos = context.buildingIconPos;
        // Falls back to a fixed text when the context has no scene asset.
        stationSceneName = context.sceneAsset != null ? context.sceneAsset.name : "Empty name";
        Buildings = context.townBuildings;

        Morbidity = context.morbidityBase;

        // The context's questWArgs must be non-null here.
        questWArgs = context.questWArgs.Clone();
        // One QuestSpawner is built per context spawner; a null source list gives an empty list,
        // so later Find and foreach calls need no null checks.
        questSpawners = new List<QuestSpawner>();
        if (context.questSpawners != null)
        {
            context.questSpawners.ForEach(spawner => 
                { 
                    questSpawners.Add(new QuestSpawner(spawner)); 
                });
        }

        // Buildings is tested as a bit mask. The Depot bit creates the repair service as an hourly
        // listener, and the Hospital bit creates the heal service as both an hourly and a daily
        // listener. Without the bit the service stays null, and ApplyModifiers,
        // GetModifiersContext and Destroy check for that.
        if ((Buildings & ETownBuilding.Depot) != 0)
        {
            CarriageRepairService = new CarriageRepairService(this);
            CarriageRepairService.Init(context.depotServiceContext);
            Game.timeLine.RegisterOneHourListener(CarriageRepairService);
        }
        if ((Buildings & ETownBuilding.Hospital) != 0)
        {
            CharacterHealService = new CharacterHealService(this);
            CharacterHealService.Init(context.hospitalServiceContext);
            Game.timeLine.RegisterOneHourListener(CharacterHealService);
            Game.timeLine.RegisterOneDayListener(CharacterHealService);
        }

		// Economy, Depo and Arsenal are created unconditionally, and ApplyModifiers,
		// GetModifiersContext and Update dereference them without checks, so those calls require
		// this method to have run first.
		Economy = new Economy(this);
		Economy.InitWithContext(context.economyEntityContext);

		Depo = new StationDepo();
		Depo.InitWithContext(context, this);

        Arsenal = new StationArsenal();
        Arsenal.InitWithContext(context);

		// Copies the context's building list into a new list, so entries later added by
		// BuildingData do not change the context.
		FirstInitialize(context);// и только тогда, когда делается новый регион

		return this;
	}

    public void FirstInitialize(WorldMapTownContext context)
    {
        // A null context list gives an empty list, so BuildingData can iterate and add without a
        // null check.
        stationBuildingsData =(context.stationBuildingsData != null ? new List<BuildingData>(context.stationBuildingsData) : new List<BuildingData>());
    }

    public void ApplyModifiers(WorldMapTownModifiersContext modContext)
    {
        // TownEffectList is assigned only here, so it stays null until saved state is applied and
        // is reset to empty on each apply.
        TownEffectList = new List<NUTownEffect>();
        IsVisited = modContext.isVisited;
        VisitCount = modContext.visitCount;
        // The NPC flag is recomputed from the station type, which also covers towns loaded from a
        // save without going through CreateNpcTownModel.
        IsNpcTown = StationType == EStationType.NPCStation;
        Morbidity = modContext.morbidity;
        Name = modContext.name;
        StationMode = modContext.stationMode;

        Economy.ApplyModifiers(modContext.economyModifiersContext);

        Depo.ApplyModifier(modContext.stationDepoModifier);
        // A jail is rebuilt only when the save holds jail data; otherwise any existing Jail is
        // kept.
        if (modContext.jailModifier != null)
            CreateJail(modContext.jailModifier);
        Arsenal.ApplyModifier(modContext.arsenalModifier);

        // The saved building list must be non-null, because the List copy constructor rejects
        // null.
        stationBuildingsData = new List<BuildingData>(modContext.stationBuildingData);
         
        // NPC towns always take the saved government, and other towns take it only when theirs is
        // missing or invalid. With no saved value, a reference is built from Name, which at this
        // point already holds the saved name.
        bool reviveGovernment = (government == null || !government.IsValid);
        if (IsNpcTown || reviveGovernment)
        {
            government = modContext.government ?? new OrganizationRef(Name);
        }

        // Services are refreshed from the save only if the building flags created them during
        // InitWithContext.
        if (CarriageRepairService != null) CarriageRepairService.Init(modContext.depotServiceContext);
        if (CharacterHealService != null) CharacterHealService.Init(modContext.hospitalServiceContext);

        if (modContext.questSpawnerDataList != null)
        {
            foreach (QuestSpawnerData qsd in modContext.questSpawnerDataList)
            {
                // Saved spawner data is matched by id; entries with no matching spawner are
                // ignored.
                QuestSpawner spawner = questSpawners.Find(spawn => spawn.id == qsd.id);
                if (spawner != null)
                {
                    qsd.Apply(spawner);
                }
            }
        }
        IsDirty = true;
    }

    /// <summary>
    /// Mirror of ApplyModifiers: every field read there is written here. The building list is
    /// copied so that later additions do not alter the snapshot. questSpawnerDataList is appended
    /// to without being created here, so the context must provide it non-null.
    /// </summary>
    public WorldMapTownModifiersContext GetModifiersContext()
    {
        WorldMapTownModifiersContext modContext = new WorldMapTownModifiersContext
        {
            isVisited = IsVisited, 
            visitCount = VisitCount,
            economyModifiersContext = Economy.GetModifier(),
            stationDepoModifier = Depo.GetModifier(),
            arsenalModifier = Arsenal.GetModifier(),
            stationBuildingData = new List<BuildingData>(stationBuildingsData),
            government = government
        };
        // Jail and service data are written only when those objects exist, matching the null
        // checks on load.
        if (Jail != null)
            modContext.jailModifier = Jail.GetModifier();
        if (CarriageRepairService != null) modContext.depotServiceContext = CarriageRepairService.GetContext();
        if (CharacterHealService != null) modContext.hospitalServiceContext = CharacterHealService.GetContext();
        modContext.morbidity = Morbidity;
        modContext.name = Name;
        modContext.stationMode = StationMode;

        foreach (QuestSpawner spawner in questSpawners)
        {
            modContext.questSpawnerDataList.Add(new QuestSpawnerData(spawner));
        }
        return modContext;
    }
	#endregion

    /// <summary>
    /// Finds the entry whose id is the enum text of the mask; on a miss it creates one with a new
    /// person, a wanted person for Haunt and a clerk otherwise, and stores it so the next call
    /// finds it.
    /// </summary>
    public BuildingData BuildingData(ETownBuilding buildingMask)
    {
        string id = buildingMask.ToString();

        foreach (BuildingData b in stationBuildingsData)
        {
            if(b.id == id) return b;
        }
        var result = new BuildingData{id = id};
        
        Person wanted;
        if ((buildingMask & ETownBuilding.Haunt) != 0)
            wanted = Game.personPool.CreateWanted(1); 
        else
            wanted = Game.personPool.CreateClerc(1);

        result.person = new PersonRef(wanted);
        stationBuildingsData.Add(result);
        return result;
    }

    public bool HasStationScene()
    {
        return !string.IsNullOrEmpty(stationSceneName);
    }

    public override void Destroy()
    {
        // Unregistering is skipped when the time line is already gone.
        if (CarriageRepairService != null && Game.timeLine != null)
            Game.timeLine.UnregisterOneHourListener(CarriageRepairService);
        if (CharacterHealService != null && Game.timeLine != null)
        {
            Game.timeLine.UnregisterOneHourListener(CharacterHealService);
            Game.timeLine.UnregisterOneDayListener(CharacterHealService);
        }
        base.Destroy();
    }

    public OrganizationRef government; // ссылка на организацию станции (НПС)
    public Vector3 EulerAngle { get; private set; }
    public Vector3 LocalScale { get; private set; }
    public Vector3 ArrowPos { get; set; }
    public Vector3 FlagPos { get; private set; }
    public Vector3 SmokePos { get; private set; }
    public Vector3 buildingIconPos {get; private set;}

    public bool IsEnabled
    {
        get
        {
            // Content without the Dlc1 flag is always enabled; Dlc1 content is enabled in sandbox
            // mode with enableDLC1 set, or when the feature check on DLC_1_AdventureStarted
            // passes.
            return (ContentFlag & EGameContentFlags.Dlc1) == 0 ||
                ((Game.Instance.IsSandBox && BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.enableDLC1) ||
                Game.featureManager.FeatureValue(Game.player.DLC_1_AdventureStarted, true));
        }
    }

    public bool IsJailPresent { get; set; }
    public StationDepo Depo { get; set; }
    public StationArsenal Arsenal { get; set; }

    public List<NUTownEffect> TownEffectList { get; private set; }

	public void Update()
	{
        if (!IsEnabled) return;

		// The depot and arsenal advance only while the player is at another node, and the arsenal
		// receives the current date.
		if (ParentId != Game.wmNodeManager.CurrentNodeId)
		{
            Depo.Update();
            Arsenal.Update(Game.timeLine.Date);

        }
	}

    public bool PlayerIsInside
    {
        // True when the player's current node is this town and the contraband record does not
        // point at this node.
        get { return Game.wmNodeManager.CurrentNodeId == ParentId && Game.economyManager.contraband.NodeId != ParentId; }
    }

    public void UpdateCaption(int playerNodeId, float maxPosibleDistance)
    {
        // Example with maxPosibleDistance 100: a way of length 60 gives Near, 150 gives Far, and
        // exactly 100 also gives Far because the test is strict; no way at all gives NoWay.
        if (ParentId == playerNodeId)
        {
            CaptionState = ECaptionState.PlayerPresent;
        }
        else
        {
            var way = WorldMap.WayMapMatrix.Get(ParentId, playerNodeId);
            if (way == null)
                CaptionState = ECaptionState.NoWay;
            else
                CaptionState = way.length < maxPosibleDistance ? ECaptionState.Near : ECaptionState.Far;
        }
    }

    // jailModifier is null if we create new jail, othewise nonnull
    public void CreateJail(JailModifier jailModifier = null)
    {
        // Replaces any previous Jail with a new one.
        Jail = new Jail(this, jailModifier);
    }

    /// <summary>
    /// Moves the government's organization under the U.S. or C.S. organization, looked up by name,
    /// with connection weight 1, and resets its attitude. The link to the old head organization is
    /// removed first when that organization exists. Requires government and its Org to be non-null.
    /// </summary>
    public void SetFraction(EFraction fraction)
	{
		switch (fraction)
		{
			case EFraction.Union:
				Organization gov = Game.orgManager.OrgById(government.Org.head.id);
				if (gov != null)
					gov.RemoveConnection(government.id);
				Organization usGov = Game.orgManager.OrgByName("U.S.");

                government.Org.head.id = usGov.id;
				usGov.AddConnection(government.id, 1f);
                government.Org.SetAttitude(0f,0, true);
				break;

			case EFraction.Confederate:
                Organization govRel = Game.orgManager.OrgById(government.Org.head.id);
                if (govRel != null)
                    govRel.RemoveConnection(government.id);


				Organization csGov = Game.orgManager.OrgByName("C.S.");

				government.Org.head.id = csGov.id;
				csGov.AddConnection(government.id, 1f);
				government.Org.SetAttitude(0f,0, true);
                
				break;

			default:
				// An unsupported fraction is only logged; the government is left as it was.
				Debug.LogError("Unsupported town fraction " + fraction);
				break;
        }
        // Set after the switch, so it is raised even for an unsupported fraction.
        IsNewFraction = true;
	}
    public bool IsNewFraction { get; set; }

    public bool IsNpcTown { get; private set; }
}
