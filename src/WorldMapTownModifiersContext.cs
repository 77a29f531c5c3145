/*
 * Modifier state for one world map town: visit stats, morbidity, government, services, buildings,
 * station mode, quest spawners, and depot and arsenal modifiers. The default constructor fills
 * most collections and services with empty instances. The copy constructor builds new objects for
 * most references, but it changes one station mode and leaves some fields unset.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WorldMapTownModifiersContext : BaseModifiersContext
{	
	public float morbidity = 0;

    public string name;
	public bool isVisited;
	public int visitCount = 0;

	public EconomyModifiersContext economyModifiersContext;
	public StationDepoModifier stationDepoModifier;
    public StationArsenalModifier arsenalModifier;
	
	public JailModifier jailModifier;

	public OrganizationRef government;
	
	public List<BuildingData> stationBuildingData;
	
	public EStationMode stationMode;
	
	public List<QuestSpawnerData> questSpawnerDataList;

	public RepairServiceContext depotServiceContext;
	public RepairServiceContext hospitalServiceContext;

	/// <summary>
	/// arsenalModifier, economyModifiersContext and jailModifier are left unset here and start as
	/// null.
	/// </summary>
	public WorldMapTownModifiersContext()
	{
		stationBuildingData = new List<BuildingData>();
		stationMode = EStationMode.CrewManager;
		depotServiceContext = new RepairServiceContext();
		hospitalServiceContext = new RepairServiceContext();
		government = new OrganizationRef();
		questSpawnerDataList = new List<QuestSpawnerData>();

		stationDepoModifier = new StationDepoModifier();
	}

    public WorldMapTownModifiersContext(WorldMapTownModifiersContext old)
    {
		isVisited = old.isVisited;
		visitCount = old.visitCount;
		morbidity = old.morbidity;
        name = old.name;
		government = new OrganizationRef(old.government);
		depotServiceContext = new RepairServiceContext(old.depotServiceContext);
		hospitalServiceContext = new RepairServiceContext(old.hospitalServiceContext);
		stationBuildingData = new List<BuildingData>(old.stationBuildingData.Count);
		foreach (var item in old.stationBuildingData)
		{
			stationBuildingData.Add(new BuildingData(item));
		}
		// A copied CrewManager mode becomes QuasiCrewManager; any other mode is kept as it is.
		stationMode = old.stationMode == EStationMode.CrewManager ? EStationMode.QuasiCrewManager : old.stationMode;
		// This is a new list, but it holds the same QuestSpawnerData items as the source.
		questSpawnerDataList = new List<QuestSpawnerData>(old.questSpawnerDataList);
		stationDepoModifier = new StationDepoModifier(old.stationDepoModifier);
		// economyModifiersContext and jailModifier are not copied, so they stay null in the new
		// context.
		arsenalModifier = new StationArsenalModifier(old.arsenalModifier);
	}
}
