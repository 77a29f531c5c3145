/*
 * Holds the runtime state of one world-map NPC, built from a WMNpcContext and saved through Unity
 * and Json.NET serialization. Init copies the context's settings and resolves the station scene.
 * It then gathers persons and places station persons, turns the three scene asset arrays into
 * scene names, and picks one action per kind for the player's level plus the manager's fight
 * offset. TakePlaceInArea then sets the finish and next-update dates, makes sure a leading person
 * exists and creates the npc town on a node. Update is polled to reschedule, MakeMeeting counts
 * meetings down, and Destroy releases persons and the npc location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class WMNpc
{
	#region Serialized and its alternatives

	/// <summary>
	/// Set to true when the NPC takes its place in an area.
	/// </summary>
	[JsonProperty]
	[SerializeField]
	bool        _isOnRoad;
	public bool IsOnRoad
	{
		get { return _isOnRoad; }
		private set { _isOnRoad = value; }
	}

	/// <summary>
	/// When true, NeedUpdateByPlayerLevel returns false, so only updateDate can trigger Update;
	/// WMNpcArea.WakeUp sets it when it gives the NPC a fixed duration.
	/// </summary>
	[SerializeField]
	[JsonProperty]
	bool _disableUpdateByGameLevel;

	public PersonRefFList Persons
	{
		get { return _persons; }
	}
	[JsonProperty]
	[SerializeField]
	PersonRefFList _persons;

	[SerializeField]
	[JsonProperty]
	string _description;

	[JsonProperty]
	[SerializeField]
	string _shortDescription;
	#endregion

	public WMNpc()
	{
		uid = new GuidContext();
	}

	public GuidContext uid;

	#region From the vanilla 

	public float passPriceMin;
	public float passPriceMax;
	public float activeTimeFactor;
	[NonLocalizableAttribute]
	public string name;
	[NonLocalizableAttribute]
	public string sguid;
	
	public OrganizationRef organization;
	public ConversationData conversation;
	public PrefabRef wmNpcView;
	public string toolTip;
	/// <summary>
	/// Base and random spread passed to MathHelper.GetTimeSpanWithSpread to compute updateDate;
	/// lifeTime and lifeRndTime do the same for finishDate.
	/// </summary>
	public TimeSpan updateTime;
	public TimeSpan updateRndTime;
	public TimeSpan lifeTime;
	public TimeSpan lifeRndTime;
	/// <summary>
	/// WMNpcArea.Update puts the area to sleep once the timeline date reaches this value.
	/// </summary>
	public DateTime finishDate;
	public DateTime updateDate;
	public int dialogSeed;

	[JsonProperty]
	[SerializeField]
	string[] _actionSceneArray;

	[JsonProperty]
	[SerializeField]
	string[] _actionSceneObstacleArray;

	[JsonProperty]
	[SerializeField]
	string[] _actionSceneChaseArray;

	[SerializeField]
	[JsonProperty]
	bool _isFinished;

	[HideInInspector]
	public bool isReusable = true;

	[SerializeField]
	[JsonProperty]
	bool _isVisibleOnMap;

	[SerializeField]
	[JsonProperty]
	bool _isAggressive;

	/// <summary>
	/// Meetings left before the NPC counts as finished; a starting value of zero never finishes it,
	/// because MakeMeeting returns early on zero.
	/// </summary>
	[SerializeField]
	[JsonProperty]
	int _meetCounter;

	/// <summary>
	/// station comes from the station prefab in SetStation, action is the level-picked name from
	/// _actionSceneArray; CurrentScene and CurrentSceneRacing both return this same instance.
	/// </summary>
	[SerializeField]
	[JsonProperty]
	SceneWithKind _actionScene = new SceneWithKind();
	[SerializeField]
	[JsonProperty]
	SceneWithKind _actionSceneObstacle = new SceneWithKind();
	[SerializeField]
	[JsonProperty]
	SceneWithKind _actionSceneChase = new SceneWithKind();


    /// <summary>
    /// Distinct scene levels gathered by _FillActionSceneList from all three arrays and kept sorted
    /// ascending; entries are only ever added.
    /// </summary>
    [JsonProperty]
    [SerializeField]
    public List<int> _levelList = new List<int>();

    /// <summary>
    /// Both default tables are indexed by casting EFraction to int, so they hold one slot per enum
    /// name.
    /// </summary>
    private static readonly int _fractionQuantity = Enum.GetNames(typeof(EFraction)).Length;
    private static readonly string[] _defDescriptionList = new string[_fractionQuantity];
    private static readonly string[] _defShortDescriptionList = new string[_fractionQuantity];

    #endregion

    #region My

    [Serializable]
	public class SceneWithKind
	{
		public string station;
		public string action;
	}

	/// <summary>
	/// Relies on the array having been set; _FillActionSceneList returns an empty array rather than
	/// null.
	/// </summary>
	public bool IsActionSceneArrayEmpty
	{
		get { return _actionSceneArray.Length == 0; }
	}

	public SceneWithKind CurrentScene
	{
		get
		{
			return _actionScene;
		}
	}

	public SceneWithKind CurrentSceneObstacle
	{
		get { return _actionSceneObstacle; }
	}

	public SceneWithKind CurrentSceneChase
	{
		get { return _actionSceneChase; }
	}

	public SceneWithKind CurrentSceneRacing
	{
		get { return _actionScene; }
	}

	

	public bool IsFinished
	{
		get { return _isFinished; }
	}

	public bool IsAggressive
	{
		get { return _isAggressive; }
	}

	public bool IsVisibleOnMap
	{
		get { return _isVisibleOnMap; }
	}

	public int MeetCounter
	{
		get { return _meetCounter; }
	}

	public bool IsReusable
	{
		get { return isReusable; }
		set { isReusable = value; }
	}

	public bool DisableUpdateByGameLevel
	{
		get { return _disableUpdateByGameLevel; }
		set { _disableUpdateByGameLevel = value; }
	}

	public string ShortDescription
	{
		get { return _shortDescription; }
	}

	public string Description
	{
		get
		{
			return _description;
		}
	}

	public bool HasPersons
	{
		get { return Persons != null && Persons.Count > 0; }
	}

	/// <summary>
	/// Both dates are measured from the current timeline date. The leading person is ensured before
	/// the node's npc town is created, and only then is the NPC marked as on the road.
	/// </summary>
	public void TakePlaceInArea(int nodeId, WMNpcContext npcContext)
	{
		var now = Game.timeLine.Date;
		finishDate = now + MathHelper.GetTimeSpanWithSpread(lifeTime, lifeRndTime);
		updateDate = now + MathHelper.GetTimeSpanWithSpread(updateTime, updateRndTime);

		CreatePersonIfNeed();
		Game.wmNodeManager.CreateNpcTown(nodeId, npcContext);

		IsOnRoad = true;
	}

	/// <summary>
	/// Every meeting makes the NPC visible. Example: a counter of 2 drops to 1 on the first
	/// meeting; the second sets _isFinished and drops it to 0, and later meetings change nothing.
	/// </summary>
	public void MakeMeeting()
	{
		_isVisibleOnMap = true;
		if (_meetCounter == 0) { return; }
		if (_meetCounter == 1) { _isFinished = true; }
		_meetCounter--;
	}

	/// <summary>
	/// Drops leading refs whose persons no longer exist in the pool, stopping at the first one that
	/// exists, so later entries are not checked. If the list ends up empty, it generates one person
	/// from a set chosen by organization, Trader when none matches, gives it this NPC's
	/// organization and adds its reference.
	/// </summary>
	public void CreatePersonIfNeed()
	{
		while (HasPersons)
		{
			var uid = Persons[0].personUID;
			if (!Game.personPool.PersonExists(uid)) { Persons.Remove(Persons[0]); }
			else
				break;
		}
		if (!HasPersons)
		{
			var set = "Trader";
			if (organization.IsPartOf("U.S."))
				set = "UnionBoss";
			else if (organization.IsPartOf("C.S."))
				set = "ConfederateBoss";
			else if (organization.IsPartOf("Bandits"))
				set = "BanditBoss";
			else if (organization.IsPartOf("Indians"))
				set = "IndianBoss";
			var person = Game.personPool.GeneratePersonBySet(set, GameLevel.CurrentLevel, 200);
			person.org = new OrganizationRef(organization);
            Persons.Add(new PersonRef(person.UID));
		}
	}

	/// <summary>
	/// Reschedules from now and only logs when the leading person is missing; the list is left as
	/// it is.
	/// </summary>
	void _Update()
	{
		updateDate = Game.timeLine.Date + MathHelper.GetTimeSpanWithSpread(updateTime, updateRndTime);
		if (HasPersons && !Game.personPool.PersonExists(Persons[0].personUID))
			Debug.LogError("Person " + Persons[0].personUID + " doesn't exist!");
	}

	void _CheckIsOnRoad()
	{
		IsOnRoad = activeTimeFactor > Game.random.Value;
	}

	/// <summary>
	/// Copies the context first; SetStation must run before the station check below because it
	/// fills _actionScene.station. The passed persons are cloned, or a new list is made, and the
	/// context's persons are appended. Station persons are placed in this NPC's location in the
	/// person pool, keyed by uid. A non-aggressive NPC with a station also places extra persons
	/// taken by the context's quota.
	/// </summary>
	public void Init(
		WMNpcContext context,
		PersonRefFList persons = null,
		bool strictLevelChoice = true)
	{
		name = context.name;
		organization = context.organization;
		activeTimeFactor = context.activeTimeFactor;
		lifeTime = context.lifeTime.SystemTimeSpan;
		lifeRndTime = context.lifeRndTime.SystemTimeSpan;
		updateTime = context.updateTime.SystemTimeSpan;
		updateRndTime = context.updateRndTime.SystemTimeSpan;

		conversation = context.conversation;
		wmNpcView = context.wmNpcView;
		toolTip = context.toolTip;
		passPriceMin = context.passPriceMin;
		passPriceMax = context.passPriceMax;
		_meetCounter = context.meetCounter;
		_isVisibleOnMap = context.isVisibleOnMap;
		_isAggressive = context.isAggressive;

		sguid = context.sguid;
		_description = context.description;

		_shortDescription = context.shortDescription;

		SetStation(context, name);

		// Persons
		_persons = _persons = persons != null ? 
			persons.Clone() : 
			new PersonRefFList();

		_persons.AddRange(context.persons.Clone());

		var stationPersons = context.stationPersons.Clone();

		if (!IsAggressive &&
			!string.IsNullOrEmpty(_actionScene.station))
		{
			List<PersonRef> personInPool = Game.personPool.GetPersonsByQuota(context.personQuota);
			stationPersons.AddRange(personInPool);
		}

		PersonTownLocation itemLocation = Game.personPool.GetNpcLocation(uid.strGuid);
		foreach (PersonRef pr in stationPersons)
		{
			itemLocation.CreatePlace(pr);
		}

		// Filling the arrays also adds their levels to _levelList.
		_actionSceneArray = _FillActionSceneList(context.actionSceneArray);
		_actionSceneObstacleArray = _FillActionSceneList(context.actionSceneArrayObstacle);
		_actionSceneChaseArray = _FillActionSceneList(context.actionSceneArrayChase);

		// With strictLevelChoice, a kind with no scene at exactly this level gets an empty action,
		// which makes its HasBattle check return false.
		int level = Game.player.Level + Game.wmNpcManager.FightLevelOffset;

		_actionScene.action = _GetActionSceneByLevel(level, _actionSceneArray, strictLevelChoice);
		_actionSceneObstacle.action = _GetActionSceneByLevel(level, _actionSceneObstacleArray, strictLevelChoice);
		_actionSceneChase.action = _GetActionSceneByLevel(level, _actionSceneChaseArray, strictLevelChoice);

		// Falls back to the first person's localized name when the context gave no tooltip.
		if (string.IsNullOrEmpty(toolTip) && (_persons != null && _persons.Count > 0))
			toolTip = _persons[0].LocalizedName;
	}

	/// <summary>
	/// Does nothing when the node id resolves to no node.
	/// </summary>
	public void ClearNpcTown(int nodeId)
	{
		var node = Game.wmNodeManager.GetNode(nodeId);
		if (node == null) { return; }
		node.ClearNpcTown();
	}

	/// <summary>
	/// Only persons still in the pool and not dead are destroyed; dead ones stay in the pool. The
	/// reference list is then cleared and the npc location keyed by this uid is removed.
	/// </summary>
	public void Destroy()
	{
		foreach (var p in Persons)
		{
			if (!Game.personPool.PersonExists(p.personUID))
			{
				continue;
			}
            var person = Game.personPool.PersonById(p.personUID);
			if (person == null || person.status == Person.EStatus.Dead) { continue; }
			Game.personPool.DestroyPerson(p.personUID);
		}
		Persons.Clear();
		Game.personPool.RemoveNpcLocation(uid.strGuid);
	}

	/// <summary>
	/// A null array yields an empty array; null items and assets without a scene context are
	/// skipped. Each kept scene's level is added once to _levelList, which is re-sorted, and names
	/// come back in input order as SceneNameOrPrefabPath.
	/// </summary>
	string[] _FillActionSceneList(GameActionSceneAsset[] sceneArray)
	{
		List<string> retList = new List<string>();
		if (sceneArray == null)
		{
			return retList.ToArray();
		}

		int cnt = sceneArray.Length;
		for (int i = 0; i < cnt; i++)
		{
			GameActionSceneAsset item = sceneArray[i];
			if (item == null) { continue; }

			GameSceneContext context = Game.sceneDescription.GetSceneContext(item.name);
			if (context == null) { continue; }
			int sceneLevel = context.level;

			int levelIndex = _levelList.FindIndex(x => x == sceneLevel);
            if (levelIndex == -1)
                _levelList.Add(sceneLevel);

			retList.Add(context.SceneNameOrPrefabPath);
		}
        _levelList.Sort();

		return retList.ToArray();
	}

	public bool HasBattleOldVersion()
	{
		return !string.IsNullOrEmpty(CurrentScene.action);
	}

	public bool HasBattleObstacle()
	{
		return !string.IsNullOrEmpty(CurrentSceneObstacle.action);
	}

	public bool HasBattleChase()
	{
		return !string.IsNullOrEmpty(CurrentSceneChase.action);
	}

	/// <summary>
	/// Returns true and reschedules once updateDate is reached, or earlier when the current action
	/// scene has fallen behind the player level; otherwise returns false and changes nothing.
	/// </summary>
	public bool Update()
	{
		if (updateDate > Game.timeLine.Date && !NeedUpdateByPlayerLevel())
		{
			return false;
		}
		_Update();
		return true;
	}

	/// <summary>
	/// Example: with player level 5, a scene of level 3 forces an update (3 &lt; 4) but level 4
	/// does not. An action with no scene context also forces an update.
	/// </summary>
	private bool NeedUpdateByPlayerLevel()
	{
		if (_disableUpdateByGameLevel) { return false; }
		if (_actionScene == null || string.IsNullOrEmpty(_actionScene.action)) { return false; }
		var sceneContext = Game.sceneDescription.GetSceneContext(_actionScene.action);
		if (sceneContext == null) { return true; }
		return sceneContext.level < Game.player.Level - 1;
	}

    /// <summary>
    /// An empty uri leaves the station unchanged; otherwise the scene asset name comes from the
    /// loaded prefab's WorldMapTownHolder context.
    /// </summary>
    void SetStation(WMNpcContext context, string npcName)
	{
        string uri = context.stationNpcAsset.uri;
        if (string.IsNullOrEmpty(uri))
            return;

        GameObject go = Preloader.LoadPrefab(uri, npcName);
        if (go)
        {
            WorldMapTownContext wmTownContext = go.GetComponent<WorldMapTownHolder>().Context;
            _actionScene.station = wmTownContext.sceneAsset.name;
        }
    }

    /// <summary>
    /// Retries one level lower when the first pick is empty and level is above zero. Example: at
    /// level 3 with strict choice and only level-2 scenes, a level-2 scene is returned; with only
    /// level-1 scenes the result is empty.
    /// </summary>
    public string GetActionScene(int level, EActionSceneType type = EActionSceneType.Obstacle, bool strictLevelChoice = true)
	{
		string[] scenes = null;
		switch (type)
		{
		case EActionSceneType.Obstacle:
			scenes = _actionSceneObstacleArray;
			break;
		case EActionSceneType.Chase:
			scenes = _actionSceneChaseArray;
			break;
		}

		string str = _GetActionSceneByLevel(level, scenes, strictLevelChoice);
		if (str != string.Empty) { return str; }
		if (level > 0)
		{
			str = _GetActionSceneByLevel(level - 1, scenes, strictLevelChoice);
			if (str != string.Empty) { return str; }
		}
		return str;
	}

	/// <summary>
	/// Returns a random scene whose level equals level. If none match, strict mode returns empty;
	/// otherwise it returns the nearest level. On ties the earliest wins, since only a strictly
	/// smaller distance replaces it. Example: levels [2, 5] at level 4, non-strict, gives index 1
	/// (distance 1).
	/// </summary>
	string _GetActionSceneByLevel(int level, string[] sceneArray, bool strictLevelChoice = true)
	{
		int levelPriority = -1;
		int difference = int.MaxValue;
		int playerLevel = level;

		List<string> levelList = new List<string>();

		int cnt = sceneArray.Length;
		for (int i = 0; i < cnt; i++)
		{
			GameSceneContext context = Game.sceneDescription.GetSceneContext(sceneArray[i]);
			if (context == null) { continue; }

			if (context.level == level) { levelList.Add(sceneArray[i]); }

			int contextLevel = context.level;
			int diff = Mathf.Abs(playerLevel - contextLevel);
			if (diff < difference)
			{
				difference = diff;
				levelPriority = i;
			}
		}

		if (levelList.Count == 0)
		{
			if (levelPriority != -1 && !strictLevelChoice)
			{
				return sceneArray[levelPriority];
			}
			return string.Empty;
		}
		
		int idRnd = (int) Mathf.Floor(Game.random.Value * levelList.Count);
		// The clamp keeps the index in range even if the random value reaches 1.
		idRnd = Mathf.Clamp(idRnd, 0, levelList.Count - 1);
		return levelList[idRnd];
	}

	/// <summary>
	/// Fractions not assigned here keep a null entry.
	/// </summary>
	public static void FillDefaultDescriptionList(GameSceneContextListHolder holder)
	{
		_defDescriptionList[(int)EFraction.Civil] = holder.civilDescr;
		_defDescriptionList[(int)EFraction.Natives] = holder.nativesDescr;
		_defDescriptionList[(int)EFraction.Bandits] = holder.banditsDescr;
		_defDescriptionList[(int)EFraction.UnionArmy] = holder.unionsDescr;
		_defDescriptionList[(int)EFraction.ConfedericatArmy] = holder.confDescr;

		_defShortDescriptionList[(int)EFraction.Civil] = holder.civilDescrShort;
		_defShortDescriptionList[(int)EFraction.Natives] = holder.nativesDescrShort;
		_defShortDescriptionList[(int)EFraction.Bandits] = holder.banditsDescrShort;
		_defShortDescriptionList[(int)EFraction.UnionArmy] = holder.unionsDescrShort;
		_defShortDescriptionList[(int)EFraction.ConfedericatArmy] = holder.confDescrShort;
	}

	public enum EActionSceneType
	{
		[Obsolete] OldVersion,
		Obstacle,
		Chase
	}

	#endregion
}
