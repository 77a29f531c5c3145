/*
 * Serializable data for a town on the world map: its scene asset, government, station type, repair
 * services, saved turrets, carriages, devices and buildings, quest settings, depot limits and
 * economy data. The constructor fills every list and sub-context, so a fresh instance has no null
 * collections. GetCopy returns a copy in which the carriage, turret and device lists and both
 * repair contexts are new, while all other references are shared with the source. SetTransform
 * records a Transform's placement, and GetStationURIByType maps a station type to a resource path.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WorldMapTownContext : BaseContext
{
	public GameStationSceneAsset sceneAsset;

	public string name;
	public OrganizationRef government;
	public EStationType stationType;
	public List<QuestSpawner> questSpawners;
	[Header("Services")]
	public RepairServiceContext depotServiceContext;
	public RepairServiceContext hospitalServiceContext;
    [HideInInspector]
	public Vector3 eulerAngle;
	[HideInInspector]
	public Vector3 position;

	[HideInInspector]
	public Vector3 localScale;
	[HideInInspector]
	public Vector3 flagPos;
	[HideInInspector]
	public Vector3 smokePos;
	[HideInInspector]
	public Vector3 buildingIconPos;

	public List<TurretSaveData> stationTurretsData;
	public List<CarriageDataContainer> townCarriagesData;
	public List<DeviceSaveData> stationDevicesData;

	public List<BuildingData> stationBuildingsData;

	[Header("Arsenal params")]
    public int maxTurretCount;
	/// <summary>
	/// This flags field can hold several buildings at once, and starts with only the town hall.
	/// </summary>
	[EnumFlag]
	public ETownBuilding townBuildings = ETownBuilding.TownHall;

    public bool isJailPresent = true;
    public EGameContentFlags contentFlag = EGameContentFlags.Base;

    [Header("Quests")]
    public WariantFList questWArgs = new WariantFList();


    // фактор всяких свалок в городе, на который расходуется фосфор
    [Range(0f, 1f)]
    public float morbidityBase = 0.3f;
    /// <summary>
    /// On these int fields, Range sets the inspector slider to 0 to 100.
    /// </summary>
    [Header("Depo params")]
    [Range(0f, 100f)]
    public int maxLocomotiveCount = 1;
    [Range(0f, 100f)]
    public int maxCarriageCount = 4;

    public EconomyEntityContext economyEntityContext;

	public WorldMapTownContext()
	{
		government = new OrganizationRef();
		questWArgs = new WariantFList();
		questSpawners = new List<QuestSpawner>();
		townCarriagesData = new List<CarriageDataContainer>();
		stationTurretsData = new List<TurretSaveData>();
		stationDevicesData = new List<DeviceSaveData>();
		stationBuildingsData = new List<BuildingData>();
		depotServiceContext = new RepairServiceContext();
		hospitalServiceContext = new RepairServiceContext();
		economyEntityContext = new EconomyEntityContext();
	}
		
	public WorldMapTownContext GetCopy()
	{
		// MemberwiseClone copies fields shallowly. The quest spawners, building data, quest
		// arguments, government, scene asset and economy context therefore stay shared, and
		// editing them in one instance changes both. The lists copied below are new, but their
		// elements are shared.
		WorldMapTownContext context = (WorldMapTownContext)this.MemberwiseClone();
		context.townCarriagesData = new List<CarriageDataContainer>(townCarriagesData);
		context.stationTurretsData = new List<TurretSaveData>(stationTurretsData);
		context.stationDevicesData = new List<DeviceSaveData>(stationDevicesData);
		context.depotServiceContext = new RepairServiceContext(depotServiceContext);
		context.hospitalServiceContext = new RepairServiceContext(hospitalServiceContext);

		return context;
	}
	
	public void SetTransform(Transform transform)
	{
		// Position and rotation are taken in world space, while the scale is the local one.
		position = transform.position;
		eulerAngle = transform.eulerAngles;
		localScale = transform.localScale;
	}

	public bool IsScenePresent
    {
		// A scene counts as present when the asset has a non-empty name.
		get { return !string.IsNullOrEmpty(sceneAsset.name); }
    }

	public static string GetStationURIByType(EStationType station)
    {
        // Station types not listed in the switch return an empty string.
        string uri = string.Empty;
        switch (station)
        {
            case EStationType.BigStation:
                uri = "Database/System/Station/Model/BigStationContext";
                break;
            case EStationType.MediumStation:
                uri = "Database/System/Station/Model/MediumStationContext";
                break;
            case EStationType.SmallStation:
                uri = "Database/System/Station/Model/SmallStationContext";
                break;
            case EStationType.NPCStation:
                uri = "Database/System/Station/Model/NPCStationContext";
                break;
            case EStationType.WashingtonStation:
                uri = "Database/System/Station/Model/WashingtonStationContext";
                break;
            case EStationType.Tutorial:
                uri = "Database/System/Station/Model/TutorialStationContext";
                break;
        }

        return uri;
    }

}
