/*
 * Defines the serializable data types behind the person pool: references to persons, weighted
 * random choices, town, NPC and train placements, and random town, area and person definitions.
 * Probable<T> and its subclasses pair a value with a weight. Probable.GetRandom and
 * PersonSet.GetRandom draw from such lists by walking the normalized weights. Placement types
 * record where a person stands, and PersonTownLocation and PersonTrainLocation add and remove
 * those places while keeping the pool's homeless set in step through Game.personPool. RandomTown,
 * RandomArea, RandomPerson and PersonRandomTownLocation make their random choice on first read and
 * store it in a serialized field, so the choice stays fixed afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class PersonQuotaGroup
{
    [EnumFlag]
    public Person.EGroup flags;
    public FactionRef faction;

    public PersonQuotaGroup()
    {
        flags = Person.EGroup.None;
        faction = new FactionRef();
    }

    public PersonQuotaGroup(PersonQuotaGroup other)
    {
        flags = other.flags;
        faction = new FactionRef(other.faction);
    }
}

[Serializable]
public class PossiblePersonQuotaGroup : Probable<PersonQuotaGroup>
{
    /// <summary>
    /// A new entry has no group and weight 1.
    /// </summary>
    public PossiblePersonQuotaGroup() : base(null, 1f)
    {
    }
}

[Serializable]
public class PersonQuota
{
    public List<PossiblePersonQuotaGroup> groups;
    public ProbsArray probsCount;

    public PersonQuota()
    {
        groups = new List<PossiblePersonQuotaGroup>();
        probsCount = new ProbsArray();
    }

    public PersonQuota(PersonQuota other)
    {
        // The list is copied, but its PossiblePersonQuotaGroup items are shared with other.
        groups = new List<PossiblePersonQuotaGroup>(other.groups);
        probsCount = new ProbsArray(other.probsCount);
    }

    /// <summary>
    /// Weighted pick over groups; returns null when groups is empty or null.
    /// </summary>
    public PersonQuotaGroup GetRandom()
    {
        return Probable<PersonQuotaGroup>.GetRandom(groups);
    }
}

[Serializable]
public class PersonRef : ICloneable
{
    public int personUID;
    /// <summary>
    /// Last known name. Name and LocalizedName refresh it from the pool while the person exists, so
    /// after the person is gone they still return the last known name.
    /// </summary>
    public string personName;

    public PersonRef()
    {
        personUID = -1;
    }

    public PersonRef(int personUID)
    {
        this.personUID = personUID;
    }

    public PersonRef(PersonRef other)
    {
        personUID = other.personUID;
        personName = other.personName;
    }

    public PersonRef(Person person)
    {
        personUID = person.UID;
        personName = person.name;
    }

    /// <summary>
    /// JsonIgnore keeps these pool-backed properties out of Newtonsoft JSON; only the fields are
    /// written.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public bool PersonExists
    {
        get { return Game.personPool.PersonExists(personUID); }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string Name
    {
        get
        {
            if (Game.personPool.PersonExists(personUID))
            {
                Person person = Game.personPool.PersonById(personUID);
                personName = person.name;
            }
            return personName;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string LocalizedName
    {
        get
        {
            if (Game.personPool.PersonExists(personUID))
            {
                Person person = Game.personPool.PersonById(personUID);
                personName = person.name;
            }
            // Falls back to the stored personName, which stays null for a ref built from a UID
            // alone until a refresh succeeds.
            return UIHelper.LocalizedPersonName(personName);
        }
    }

    public object Clone()
    {
        return new PersonRef(this);
    }
}

[Serializable]
public class Probable<T>
{
    public T value;
    /// <summary>
    /// The inspector keeps the weight between 0 and 1; GetRandom divides by the sum of all weights,
    /// so the weights need not add up to 1.
    /// </summary>
    [Range(0, 1)]
    public float possibility;

    public Probable(T defaultvalue = default(T), float defaultPossibility = 1)
    {
        value = defaultvalue;
        possibility = defaultPossibility;
    }

    /// <summary>
    /// Roulette selection: each weight is divided by the sum and subtracted from one random draw
    /// until the remainder reaches zero. With weights 1 and 3 (sum 4), a draw of 0.2 drops to -0.05
    /// at the first item and picks it; a draw of 0.6 drops to 0.35, then to -0.4, and picks the
    /// second. If no step reaches zero, the first item's value is returned. An empty or null list
    /// gives default(T).
    /// </summary>
    public static T GetRandom<TT>(List<TT> list) where TT : Probable<T>
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }
        float pSum = 0;
        list.ForEach(x => pSum += x.possibility);
        float rnd = Game.random.Value;
        T result = list[0].value;
        foreach (TT item in list)
        {
            rnd -= item.possibility / pSum;
            if (rnd <= 0)
            {
                result = item.value;
                break;
            }
        }
        return result;
    }
}

[Serializable]
public class WeaponDef
{
    public EWeaponType type;
    public OptFloatParam minCost;
    public OptFloatParam maxCost;
}

[Serializable]
public class PossibleSkill : Probable<ESkillKind>
{
    /// <summary>
    /// ESkillKind.None with weight 1 until set in data.
    /// </summary>
    public PossibleSkill() : base(ESkillKind.None, 1f)
    {
    }
}

[Serializable]
public class PossibleSprite : Probable<SpriteRef>
{
    public PossibleSprite() : base(null, 1f)
    {
    }
}

[Serializable]
public class PossibleContext : Probable<PrefabRef>
{
    public PossibleContext() : base(null, 1f)
    {
    }
}

[Serializable]
public class PossibleWeapon : Probable<WeaponDef>
{
    /// <summary>
    /// The defaults give a revolver with minimum cost 50, maximum cost 150 and weight 1.
    /// </summary>
    public PossibleWeapon(EWeaponType type = EWeaponType.Revolver, float minPrice = 50, float maxPrice = 150, float probability = 1)
        : base(new WeaponDef { type = type, minCost = new OptFloatParam(minPrice, 0f, 0f), maxCost = new OptFloatParam(maxPrice, 0f, 0f) }, probability)
    {
    }
}

[Serializable]
public class PersonSet
{
    public string name;
    [EnumFlag]
    public Person.EGroup group;
    public OptFloatParam hirePrice;
    public OptIntParam attributePointsToSpend = new OptIntParam(10, 0.25f, 2.0f);
    
    public List<PossibleSkill> skills;
    public List<PossibleWeapon> rangedWeapons;
    public List<PossibleWeapon> meleeWeapons;
    public List<PossibleSprite> portraits;
    public List<PossibleContext> contexts;

    public PersonSet(){}
    
    /// <summary>
    /// Draws each output independently, with one random draw per list and the same roulette walk as
    /// Probable.GetRandom. When a list is empty or no step reaches zero, the output keeps its
    /// fallback: ESkillKind.None for skill, a new PrefabRef or SpriteRef for context and portrait,
    /// and null for either weapon. Probable.GetRandom falls back to the first item instead.
    /// </summary>
    public void GetRandom(out ESkillKind skill, out SpriteRef portrait, out PrefabRef context, out WeaponDef rangedWeapon,
        out WeaponDef meleeWeapon)
    {
        float pSum = 0;
        skills.ForEach(x => pSum += x.possibility);
        float rnd = Game.random.Value;
        skill = ESkillKind.None;
        foreach (PossibleSkill sk in skills)
        {
            rnd -= sk.possibility / pSum;
            if (rnd <= 0)
            {
                skill = sk.value;
                break;
            }
        }

        pSum = 0;
        contexts.ForEach(x => pSum += x.possibility);
        rnd = Game.random.Value;
        context = new PrefabRef();
        foreach (PossibleContext ctx in contexts)
        {
            rnd -= ctx.possibility / pSum;
            if (rnd <= 0)
            {
                context= ctx.value;
                break;
            }
        }

        pSum = 0;
        portraits.ForEach(x => pSum += x.possibility);
        rnd = Game.random.Value;
        portrait = new SpriteRef();
        foreach (PossibleSprite port in portraits)
        {
            rnd -= port.possibility / pSum;
            if (rnd <= 0)
            {
                portrait = port.value;
                break;
            }
        }

        pSum = 0;
        rangedWeapons.ForEach(x => pSum += x.possibility);
        rnd = Game.random.Value;
        rangedWeapon = null;
        foreach (PossibleWeapon rWpn in rangedWeapons)
        {
            rnd -= rWpn.possibility / pSum;
            if (rnd <= 0)
            {
                rangedWeapon = rWpn.value;
                break;
            }
        }

        pSum = 0;
        meleeWeapons.ForEach(x => pSum += x.possibility);
        rnd = Game.random.Value;
        meleeWeapon = null;
        foreach (PossibleWeapon mWpn in meleeWeapons)
        {
            rnd -= mWpn.possibility / pSum;
            if (rnd <= 0)
            {
                meleeWeapon = mWpn.value;
                break;
            }
        }
    }
}

[Serializable]
public class PersonTownLocation : ICloneable
{
    public string id;
    public bool isNpc;
    public PersonTownPlaceFList places;
    public PersonTownLocation()
    {
        places = new PersonTownPlaceFList();
    }

    /// <summary>
    /// Create location for town or NPC on the map
    /// </summary>
    /// <param name="name">town name or NPC guid</param>
    /// <param name="_isNpc">will it be an NPC on the map or town</param>
    public PersonTownLocation(string name, bool _isNpc = false)
    {
        id = name;
        isNpc = _isNpc;
        places = new PersonTownPlaceFList();
    }

    public PersonTownLocation(PersonTownLocation other)
    {
        id = other.id;
        isNpc = other.isNpc;
        places = new PersonTownPlaceFList(other.places);
    }

    /// <summary>
    /// Upserts by person UID. An existing place for the same person gets the new type and a copy of
    /// the new cell position, and the method returns early without touching the homeless set or
    /// bandits. A new place is appended and, if setHomeless is true, clears the person's homeless
    /// flag. Bandits are refreshed only when this location's id is the player's current town,
    /// Game.IsStation is true and updateTimedViews is true.
    /// </summary>
    public void AddPlace(PersonTownPlace place, bool updateTimedViews = true, bool setHomeless = true)
    {
        foreach (PersonTownPlace existing in places)
        {
            if (existing.personUID == place.personUID)
            {
                existing.type = place.type;
                existing.cellPosition = new CellPositionContext(place.cellPosition);
                return;
            }
        }
        
        places.Add(place);
        if (setHomeless) {
        	Game.personPool.SetHomeless(place.personUID, false);
        }
        if(id == Game.player.CurrentTownName) {
            if(Game.IsStation && updateTimedViews) {
                Game.personPool.UpdateBanditsInTown();
            }
        }
    }
    
    /// <summary>
    /// Returns an existing place for the person unchanged and ignores the cell arguments.
    /// </summary>
    public PersonTownPlace CreatePlace(PersonRef personRef, int cellCol = -1, int cellRow = -1, bool updateTimedViews = true)
    {
        // check for existing
        foreach (PersonTownPlace existing in places)
        {
            if (existing.personUID == personRef.personUID)
            {
                return existing;
            }
        }
        // The cast relies on enum order: a player-controlled person gets 1, PlayerPlatform, and
        // anyone else gets 0, TownPlatform.
        PersonTownPlace newPlace = new PersonTownPlace(personRef, cellCol, cellRow, (PersonTownPlace.EType) (Game.personPool.PersonIsPlayerControlled(personRef.personUID) ? 1 : 0));
        places.Add(newPlace);
        // Unlike AddPlace, this always clears the homeless flag.
        Game.personPool.SetHomeless(newPlace.personUID, false);
        if(id == Game.player.CurrentTownName) {
            if(Game.IsStation && updateTimedViews) {
                Game.personPool.UpdateBanditsInTown();
            }
        }
        
        return newPlace;
    }

    /// <summary>
    /// Check whether this location is where player stays
    /// </summary>
    public bool IsCurrentTown
    {
        // An NPC location matches when its NPC is the one holding the player's current node, and a
        // town location matches when its town is the current world-map town. A missing NPC or town
        // is logged and counts as not current.
        get {
            // npc
            if (isNpc) {
                WMNpc npc = Game.wmNpcManager.GetNpcByGuid(id);
                if (npc != null) {
                    WMNpc holdedNode = Game.wmNpcManager.GetNpcHoldedNode(Game.player.CurrentNodeId);
                    if (holdedNode == npc) {
                        return true;
                    }
                } else {
                    Debug.LogError("Could not find NPC " + id);
                }
            } else {
            // town
                WorldMapTown town = Game.wmNodeManager.GetTown(id);
                if (town != null) {
                    WorldMapTown currentTown = Game.wmNodeManager.CurrentTown;
                    if (currentTown == town) {
                        return true;
                    }
                } else {
                    Debug.LogError("Rotation: Could not find town " + id);
                }
            }
            return false;
        }
    }

    public object Clone()
    {
        return new PersonTownLocation(this);
    }
}

[Serializable]
public class PersonRandomTownLocation : ICloneable
{
    public enum EEditionType
    {
        All,
        Trainium,
        NonTrainium
    }
    
    public EEditionType editionType;
    public TownRefFList randomTowns;
    /// <summary>
    /// Serialized cache of the chosen town name, hidden in the inspector but written by both Unity
    /// and Newtonsoft, so the choice survives saving.
    /// </summary>
    [SerializeField] [Newtonsoft.Json.JsonProperty] [HideInInspector] string _townName;
    public RandomPersonTownPlaceFList places;

    public PersonRandomTownLocation()
    {
        randomTowns = new TownRefFList();
        places = new RandomPersonTownPlaceFList();
    }

    public PersonRandomTownLocation(PersonRandomTownLocation other)
    {
        randomTowns = new TownRefFList(other.randomTowns);
        places = new RandomPersonTownPlaceFList();
    }

    /// <summary>
    /// The first read with no cached name and a non-empty list picks a random town and caches it,
    /// and later reads return the cached name. With an empty list the name stays null or empty.
    /// </summary>
    public string townName
    {
        get {
            if (string.IsNullOrEmpty(_townName) && randomTowns.Count > 0)
            {
                int rnd = Game.random.Range(0, randomTowns.Count);
                _townName = randomTowns[rnd].TownName;
            }
            return _townName;
        }
    }

    public object Clone()
    {
        return new PersonRandomTownLocation(this);
    }
}

[Serializable]
public class TownPlacement : ICloneable
{
    public string id;
    /// <summary>
    /// PersonPoolData skips the whole placement when this reports CanBeUsed as false.
    /// </summary>
    public GameUsage gameUsage;
    /// <summary>
    /// A town name starting with '#' names a RandomTown id that PersonPoolData resolves through its
    /// cache.
    /// </summary>
    public TownRef town;
    public PersonTownPlaceFList places;

    public TownPlacement()
    {
        gameUsage = new GameUsage();
        town = new TownRef();
        places = new PersonTownPlaceFList();
    }

    public TownPlacement(TownPlacement other)
    {
        id = other.id;
        gameUsage = new GameUsage(other.gameUsage);
        town = new TownRef(other.town);
        places = new PersonTownPlaceFList(other.places);
    }

    public object Clone()
    {
        return new TownPlacement(this);
    }
}

[Serializable]
public class PersonTimeDirector
{
    public TownRefFList towns;
    public PersonRefFList persons;
    public DateTimeUnityEditor startTime;

    [HideInInspector]
    public float lastDirectTime;
    /// <summary>
    /// Game days that must pass, strictly exceeded, between two direction runs.
    /// </summary>
    public float cycleDays = 30;

    public PersonTimeDirector()
    {
        towns = new TownRefFList();
        persons = new PersonRefFList();
        lastDirectTime = -1;
    }

    /// <summary>
    /// Does nothing before startTime. The first run, or any run more than cycleDays after the last
    /// one, records the current game day and calls RemovePlace on each listed person that still
    /// exists. With cycleDays 30 and a last run at day 10, the next one happens on the first update
    /// after day 40.
    /// </summary>
    [JetBrains.Annotations.UsedImplicitlyAttribute]
    void Update()
    {
        if (Game.timeLine.Date < startTime.SystemDateTime) return;
        float days = Game.timeLine.GameDays;
        if (lastDirectTime < 0 || days > lastDirectTime + cycleDays)
        {
            lastDirectTime = days;
            foreach (PersonRef pref in persons)
            {
                Person person = Game.personPool.PersonById(pref.personUID);
                if (person == null) continue;
                person.RemovePlace();
            }
        }
    }
}

[Serializable]
public class PersonTownPlace : PersonGridPlace, ICloneable
{
    public enum EType
    {
        TownPlatform,
        PlayerPlatform
    }
    public EType type;

    public PersonTownPlace()
    {
        type = EType.TownPlatform;
    }

    public PersonTownPlace(PersonTownPlace other) : base(other)
    {
        type = other.type;
    }

    /// <summary>
    /// Built from a live character: AI-controlled characters get TownPlatform and all others get
    /// PlayerPlatform. A character still connected to a carriage only triggers a warning, and the
    /// place is built anyway.
    /// </summary>
    public PersonTownPlace(Character character) : base(character)
    {
        if (character.IsConnectedToCarriage) {
            Debug.LogWarning("[PersonPool] :: Character " + character.Name + " on save in station characters is connected to carriage!");
        }
        type = character.IsAIControlled ? EType.TownPlatform : EType.PlayerPlatform;
    }

    public PersonTownPlace(Person person, int col, int row, EType platformType) : base(person, col, row)
    {
        type = platformType;
    }

    public PersonTownPlace(PersonRef personRef, int col, int row, EType platformType) : base(personRef, col, row)
    {
        type = platformType;
    }

    public object Clone()
    {
        return new PersonTownPlace(this);
    }
}

[Serializable]
public class RandomPersonTownPlace : RandomPersonGridPlace, ICloneable
{
    public enum EType
    {
        TownPlatform,
        PlayerPlatform
    }
    public EType type;

    public RandomPersonTownPlace()
    {
        type = EType.TownPlatform;
    }

    public RandomPersonTownPlace(RandomPersonTownPlace other) : base(other)
    {
        type = EType.TownPlatform;
    }

    public object Clone()
    {
        // The base fields come from the copy constructor, and type is carried over afterwards.
        return new RandomPersonTownPlace(this) { type = this.type };
    }
}

[Serializable]
public class PersonTrainLocation
{
    public List<PersonTrainPlace> persons;

    public PersonTrainLocation()
    {
        persons = new List<PersonTrainPlace>();
    }

    public PersonTrainLocation(PersonTrainLocation reference)
    {
        persons = new List<PersonTrainPlace>(reference.persons);
    }

    /// <summary>
    /// A new set on every read, listing each UID in persons once.
    /// </summary>
    public HashSet<int> PersonIds
    {
        get
        {
            HashSet<int> ret = new HashSet<int>();
            for (int i = 0, c = persons.Count; i != c; ++i) {
                PersonTrainPlace trainPlace = persons[i];
                ret.Add(trainPlace.personUID);
            }
            return ret;
        }
    }

    public List<PersonTrainPlace> Places
    {
        get { return persons; }
    }

    public bool HasPerson(int UID)
    {
    	return TrainPlace(UID) != null;
    }

    public PersonTrainPlace TrainPlace(int UID)
    {
        foreach (PersonTrainPlace place in persons) {
            if (place.personUID == UID) {
                return place;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Appends without a duplicate check, unlike AddPerson.
    /// </summary>
    public void AddPlace(PersonTrainPlace place, bool setHomeless = true)
    {
        persons.Add(place);
        if (setHomeless) {
            Game.personPool.SetHomeless(place.personUID, false);
        }
    }

    /// <summary>
    /// Logs and refuses a UID that is already in the train; otherwise appends a new place and
    /// clears the homeless flag.
    /// </summary>
    public void AddPerson(int UID, int carriageUid, int assignedCarriageUid, int col = -1, int row = -1)
    {
        if (HasPerson(UID))
        {
            Debug.LogError("PP: Person " + UID + " is already in train!");
            return;
        }
        persons.Add(new PersonTrainPlace(UID, carriageUid, assignedCarriageUid, col, row));
        Game.personPool.SetHomeless(UID, false);
    }

    /// <summary>
    /// Frees the grid cell that the person's character holds in its spawn carriage, but only if the
    /// carriage, grid, valid cell and character all exist. Then it removes the place and marks the
    /// person homeless. An unknown UID is logged and nothing changes.
    /// </summary>
    public void RemovePerson(int UID)
    {
        if (!HasPerson(UID))
        {
            Debug.LogError("PP: Person " + UID + " is not in train!");
            return;
        }

        foreach (PersonTrainPlace place in persons)
        {
            if (place.personUID == UID)
            {
                Person person = Game.personPool.PersonById(UID);
                Carriage carriage = Train.userTrain.GetCarriageByUID(place.spawnCarriageUID);
                Grid grid = carriage != null ? carriage.Grid : null;
                Cell cell = grid != null && place.cellPosition.IsValid ? grid.GetCell(place.cellPosition) : null;
                if (cell != null && person.character != null)
                {
                    cell.Release(person.character);
                }
                persons.Remove(place);
                Game.personPool.SetHomeless(UID, true);
                // Returning right after List.Remove stops the foreach from continuing over the
                // modified list, which would throw.
                return;
            }
        }
    }
}

[Serializable]
public class PersonTrainPlace : PersonGridPlace, IComparable<PersonTrainPlace>
{
    public int spawnCarriageUID;
    public int assignedCarriageUID;

    PersonTrainPlace()
    {
    }
    
    public PersonTrainPlace(Character character, Carriage carriage) : base(character)
    {
        spawnCarriageUID = carriage.UID;
        assignedCarriageUID = character.AssignedCarriageUID;
        // The cell is the carriage cell under the character's position, paired with the
        // character's facing direction.
        cellPosition = new CellPositionContext(carriage.GetCellForPos(character.Position), character.Direction);
    }

    public PersonTrainPlace(int personUid, int carriageUid, int assignedCarriageUid, int col, int row)
    {
        personUID = personUid;
        spawnCarriageUID = carriageUid;
        assignedCarriageUID = assignedCarriageUid;
        cellPosition = new CellPositionContext(col, row);
    }

    public PersonTrainPlace(PersonTrainPlace other)
    {
        personUID = other.personUID;
        spawnCarriageUID = other.spawnCarriageUID;
        assignedCarriageUID = other.assignedCarriageUID;
        cellPosition = new CellPositionContext(other.cellPosition);
    }

    /// <summary>
    /// Orders by personUID ascending; comparing instead of subtracting can't overflow for extreme
    /// UIDs.
    /// </summary>
    public int CompareTo(PersonTrainPlace other)
    {
        return personUID < other.personUID ? -1 : (personUID == other.personUID ? 0 : 1);
    }
}

[Serializable]
public class QuestPersonToEscort
{
    public string townName;
    public PersonTownPlace townPlace;
    public string targetTownName;
}

[Serializable]
public class QuestPersonToKill
{
    public string areaName;
    public PersonAreaPlace areaPlace;
}

[Serializable]
public class QuestPersonToTalk
{
    public string townName;
    public PersonTownPlace townPlace;
}

[Serializable]
public class RandomArea
{
    public string id;
    public AreaRefFList areas;
    [Newtonsoft.Json.JsonProperty] [HideInInspector] [SerializeField] string _areaName;
    
    /// <summary>
    /// Default id RA0; when several areas share an id, PersonPoolData keeps only the first.
    /// </summary>
    public RandomArea() {
        id = "RA0";
    }

    public RandomArea(RandomArea other) {
        id = other.id;
        areas = new AreaRefFList(other.areas);
        _areaName = other._areaName;
    }
    
    /// <summary>
    /// Picks one area at random on the first read with a non-empty list and keeps that choice.
    /// </summary>
    public string AreaName
    {
        get {
            if(string.IsNullOrEmpty(_areaName) && areas.Count > 0) {
                int rnd = Game.random.Range(0, areas.Count);
                _areaName = areas[rnd].name;
            }
            return _areaName;
        }
    }
}

[Serializable]
public class RandomPerson
{
    /// <summary>
    /// Shared counter that gives each new RandomPerson a distinct negative id: the first gets -2
    /// and id RP2, the next -3 and RP3.
    /// </summary>
    private static int _nextId = -2;

    public string id;
    public int numericId;
    public PersonRefFList persons;
    /// <summary>
    /// Serialized together with _personUID so the random choice is kept across saves.
    /// </summary>
    [HideInInspector] [Newtonsoft.Json.JsonProperty] [SerializeField] bool _initialized = false;
    [Newtonsoft.Json.JsonProperty] [SerializeField] [HideInInspector] int _personUID = -1;

    public RandomPerson() {
        numericId = _nextId--;
        id = "RP" + (-numericId);
    }

    public RandomPerson(RandomPerson other) {
        numericId = other.numericId;
        id = other.id;
        persons = new PersonRefFList(other.persons);
        _personUID = other._personUID;
        _initialized = other._initialized;
    }
    
    /// <summary>
    /// The first read picks a random entry of persons and fixes it. _initialized is set even when
    /// persons is empty, so that case returns -1 from then on.
    /// </summary>
    public int personUID {
        get {
            if (!_initialized) {
                if (persons.Count > 0) {
                    int rnd = Game.random.Range(0, persons.Count);
                    _personUID = persons[rnd].personUID;
                }
                _initialized = true;
            }
            return _personUID;
        }
    }

    /// <summary>
    /// Goes through the parameterless constructor, which also takes a value from _nextId before id
    /// and numericId are overwritten with this object's values.
    /// </summary>
    public RandomPerson Clone()
    {
        return new RandomPerson {
            id = id,
            numericId = numericId,
            persons = persons.Clone(),
            _personUID = _personUID,
            _initialized = _initialized
        };
    }
}

[Serializable]
public class RandomTown
{
    public string id;
    public TownRefFList towns;
    [Newtonsoft.Json.JsonProperty] [HideInInspector] [SerializeField] string _townName;

    /// <summary>
    /// Default id RT0; placements refer to it as '#RT0'.
    /// </summary>
    public RandomTown() {
        id = "RT0";
    }

    public RandomTown(RandomTown other) {
        id = other.id;
        towns = new TownRefFList(other.towns);
        _townName = other._townName;
    }

    /// <summary>
    /// Picks one town at random on the first read with a non-empty list and keeps that choice.
    /// </summary>
    public string TownName
    {
        get {
            if (string.IsNullOrEmpty(_townName) && towns.Count > 0) {
                int rnd = Game.random.Range(0, towns.Count);
                _townName = towns[rnd].TownName;
            }
            return _townName;
        }
    }

    /// <summary>
    /// Copies the cached name, so the clone resolves to the same town as the original.
    /// </summary>
    public RandomTown Clone()
    {
        return new RandomTown {
            id = id,
            towns = towns.Clone(),
            _townName = _townName
        };
    }
}

[Serializable]
public class SkillToCharContext
{
    public ESkillKind skill;
    public List<PrefabRef> maleContexts;
    public List<PrefabRef> femaleContexts;
    
    /// <summary>
    /// The inspector keeps the balance between 0 and 1.
    /// </summary>
    [Range(0, 1)]
    public float maleFemaleBalance = 0.5f;
}
