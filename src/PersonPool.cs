/*
 * Keeps the game's registry of people: a PersonPoolData that maps numeric ids to Person records,
 * together with the team, player-controlled, homeless, train-place and town-place collections.
 * Load installs saved data, merges in editor-authored prefabs and lookup caches, and trims people
 * who hold more skills than the slot limit. The generator methods build new people from named
 * generation sets and register them through _addPerson, which assigns an id and marks them
 * homeless. The spawn methods turn placement records into Character views on train and platform
 * grids. Destruction is deferred through a pending set that the minute tick and Save flush, while
 * the hour and day ticks show or hide bandits, regenerate people and rotate mercenaries and
 * traders between towns and camps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The constructor registers this instance with the time line and the localization helper, and Load
/// registers it with the feature manager once per group value; Destroy undoes all of these
/// registrations.
/// </summary>
public class PersonPool : IFeatureToggleObserver, ITimeMinuteUpdateable, ITimeHourUpdateable, ITimeDayUpdateable, ILocalized
{
	#region Constants
	/// <summary>
	/// Resources folder shared by the pool prefab loaded in InitialEditorData and by the name-list
	/// text assets loaded in RandomName.
	/// </summary>
	public const string ppFolder = "Database/System/PersonPool";
	public const string PersonPoolPrefabName = "PersonPool";
	public const string skillToCharContextPrefabPath = "Database/System/Characters/SkillToCharContext";
    /// <summary>
    /// Asset names of the name lists. Each is loaded from ppFolder as a TextAsset and split into
    /// one entry per non-empty line.
    /// </summary>
    const string EnglishMaleNames = "EnglishMaleNames";
    const string EnglishFemaleNames = "EnglishFemaleNames";
    const string englishSurnames = "EnglishSurnames";
    const string indianMaleNames = "IndianMaleNames";
    const string indianFemaleNames = "IndianFemaleNames";
    const string mexicanMaleNames = "MexicanMaleNames";
    const string mexicanFemaleNames = "MexicanFemaleNames";
    const string mexicanSurnames = "MexicanSurnames";


    /// <summary>
    /// Sprite atlases used by RandomPortrait. The atlas path also prefixes the stored SpriteRef
    /// path, in the form "atlas:spriteName".
    /// </summary>
    const string MalePortraitsAtlas = "UI/Atlas/PassengerPortraitMAtlas";
    const string FemalePortraitsAtlas = "UI/Atlas/PassengerPortraitFAtlas";

    #endregion

    /// <summary>
    /// Name arrays shared by all instances. They are filled together on the first RandomName call,
    /// and only _englishMaleNames is tested to decide whether that load has happened.
    /// </summary>
    static string[] _englishMaleNames;
    static string[] _englishFemaleNames;
    static string[] _englishSurnames;
    static string[] _indianMaleNames;
    static string[] _indianFemaleNames;
    static string[] _mexicanMaleNames;
    static string[] _mexicanFemaleNames;
    static string[] _mexicanSurnames;

    /// <summary>
    /// Splitting on both CR and LF with RemoveEmptyEntries lets files with "\r\n" endings yield no
    /// blank entries, so every remaining element is one name.
    /// </summary>
    static readonly char[] delims = new char[] { '\r', '\n' };
    /// <summary>
    /// Weapon types pooled together by GenerateMeleeWeaponData when a melee sidearm is needed.
    /// </summary>
    static readonly EWeaponType[] AlloweedMeleeWeapons = new EWeaponType[] { EWeaponType.Axe, EWeaponType.Fists, EWeaponType.Knife, EWeaponType.Cudgel };
    /// <summary>
    /// Static and shared by all instances; InitialEditorData replaces it with the prefab's options
    /// on every successful prefab load.
    /// </summary>
    public static Options options = new Options();
    /// <summary>
    /// Guards id allocation in _addPerson, so two callers can't read and advance _incNewId at the
    /// same time.
    /// </summary>
    static readonly object syncLock = new object();

    public PersonPoolData data
    {
        get; private set;
    }
    /// <summary>
    /// Next id that _addPerson hands out. Zero means it has not been computed since the last Load.
    /// </summary>
    int _incNewId;
    /// <summary>
    /// Ids queued by DestroyPerson and removed from personMap by UpdateDeadPersons. _addPerson also
    /// counts them when choosing the next id, so a queued id is not given to a new person.
    /// </summary>
    readonly HashSet<int> _aboutToDestroy = new HashSet<int>();

    /// <summary>
    /// data stays null until Load runs, and the log helpers read data.personMap.Count, so Load has
    /// to come before other use of the pool.
    /// </summary>
    public PersonPool()
    {
        _showDebug = BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.personPoolConsoleMessages;
        Game.timeLine.RegisterOneMinuteListener(this);
        Game.timeLine.RegisterOneHourListener(this);
        Game.timeLine.RegisterOneDayListener(this);
        LocalizationHelper.RegisterLocalized(this);
    }

    #region ConsoleMessages

    /// <summary>
    /// Static, so the most recently constructed pool decides whether _log and _logWarning print.
    /// </summary>
    static bool _showDebug;
	/// <summary>
	/// Prefixes each message with the current number of people in the map, wrapped in a teal
	/// rich-text tag for the Unity console.
	/// </summary>
	void _log(string s)
	{
		if(!_showDebug)
			return;
		Debug.Log("<color=teal>[PP " + data.personMap.Count + "]</color> " + s);
	}
	void _logWarning(string s)
	{
		if(!_showDebug)
			return;
		Debug.LogWarning("<color=teal>[PP " + data.personMap.Count + "]</color> " + s);
	}
	/// <summary>
	/// Unlike the other two helpers, this one does not check _showDebug.
	/// </summary>
	void _logError(string s)
	{
		Debug.LogError("<color=teal>[PP " + data.personMap.Count + "]</color> " + s); // should always be shown
	}
	#endregion ConsoleMessages

	/// <summary>
	/// Lower bound for ids made by _addPerson, so generated people never get an id below this
	/// value, even when all authored ids are small.
	/// </summary>
	public static int firstGeneratedId = 10000;

    #region Loading

    /// <summary>
    /// On the first call after Load, the id counter is set to one past the largest id found in
    /// personMap and in _aboutToDestroy, and raised to firstGeneratedId if that is lower. For
    /// example, with ids {5, 120} the result is 121, which is raised to 10000; with a pending id of
    /// 10002 the first id is 10003. Each later call takes the next number. The person is then
    /// stored under that id and added to the homeless set.
    /// </summary>
    void _addPerson(Person person)
	{
        lock (syncLock)
        {
            if (_incNewId == 0) // fist time use
            {
                foreach (Person p in data.personMap.Values)
                {
                    if (p.UID > _incNewId)
                        _incNewId = p.UID;
                }
                foreach (int puid in _aboutToDestroy)
                {
                    if (puid > _incNewId)
                        _incNewId = puid;
                }
                _incNewId++;
                if (_incNewId < firstGeneratedId)
                    _incNewId = firstGeneratedId;
            }
            // Post-increment returns the current value and advances the counter for the next
            // person.
            int id = _incNewId++;
            person.UID = id;
            // Dictionary.Add throws on a duplicate key. Ids here start above every id seen at
            // initialization, so a clash is only possible with entries added afterwards by some
            // other path.
            data.personMap.Add(id, person);
            data.homeless.Add(id);
        }
    }

    /// <summary>
    /// Static caches of the three skill-to-character context arrays, all read from one instance of
    /// the SkillToCharContext prefab.
    /// </summary>
    static SkillToCharContext[] _civilianContextCache;
    static SkillToCharContext[] _wantedContextCache;
    static SkillToCharContext[] _mercContextCache;
    /// <summary>
    /// Loads the arrays only while the civilian cache is null. If the prefab can't be loaded, the
    /// error is logged and all three caches stay null, so the accessors return null and the next
    /// call tries again.
    /// </summary>
    static void _ensureCharContextsCached()
    {
        if (_civilianContextCache == null)
        {
            var prefab = Preloader.LoadGameObject(skillToCharContextPrefabPath);
            if (prefab == null)
            {
                // A static method, so it logs through the global Game.personPool instance.
                Game.personPool._logError("Can't load prefab: 'Database/System/Characters/SkillToCharContext'");
                return;
            }
            GameObject obj = UnityEngine.Object.Instantiate(prefab);
            SkillToCharContextHolder context = obj.gameObject.GetComponent<SkillToCharContextHolder>();
            _civilianContextCache = context.skills;
            _wantedContextCache = context.wantedSkills;
            _mercContextCache = context.mercSkills;
        }
    }
    /// <summary>
    /// Each accessor makes sure the caches are filled before returning its array.
    /// </summary>
    static SkillToCharContext[] SkillToCivilianContexts()
    {
        _ensureCharContextsCached();
        return _civilianContextCache;
    }
    static SkillToCharContext[] SkillToMercContexts()
    {
        _ensureCharContextsCached();
        return _mercContextCache;
    }
    static SkillToCharContext[] SkillToWantedContexts()
    {
        _ensureCharContextsCached();
        return _wantedContextCache;
    }
	/* 
	 * Creates usedPersons list and registers in featureManager.
	 */
	public void Load(PersonPoolData _data)
	{
        // Load must run before the pool is used. Resetting the counter to 0 makes _addPerson
        // recompute the next id from the newly loaded map, and clearing the pending set drops
        // destructions queued against the previous data.
        _incNewId = 0;
        _aboutToDestroy.Clear();
        data = _data;

        // Casting the Enum.GetValues result to int[] relies on the group enum having int as its
        // underlying type.
        List<int> personGroupValues = new List<int>((int[])Enum.GetValues(typeof(Person.EGroup)));
        foreach (int pgv in personGroupValues)
        {
            // One observer registration per group value. OnFeatureToggled reacts to any of them by
            // respawning the person views.
            Game.featureManager.RegisterFeatureObserver(new FeatureRef(new PersonGroupWhatKey((Person.EGroup)pgv)), this);
        }

        // Loading the editor holder also refreshes the static options as a side effect.
        PersonPoolInitialDataHolder holder = InitialEditorData();

        // The three name and id caches only receive keys that are missing, so values already
        // present in the saved data are kept.
        holder.randomTowns.ForEach(rt => { if (!data.randomTownNameCache.ContainsKey(rt.id)) data.randomTownNameCache.Add(rt.id, rt.TownName); });
        foreach (var ra in holder.randomAreas)
        {
            if (!data.randomAreaNameCache.ContainsKey(ra.id))
            {
                data.randomAreaNameCache.Add(ra.id, ra.AreaName);
            }
        }
        foreach (var rp in holder.randomPersons)
        {
            if (!data.randomPersonUIDCache.ContainsKey(rp.id))
            {
                data.randomPersonUIDCache.Add(rp.id, rp.personUID);
            }
        }
        // This pass also fills randomPersonUIDCache2, which maps numeric ids to person UIDs.
        // PersonExists and PersonById use it to resolve negative ids.
        foreach (var rp in holder.randomPersons)
        {
            if (!data.randomPersonUIDCache.ContainsKey(rp.id))
            {
                data.randomPersonUIDCache.Add(rp.id, rp.personUID);
            }
            if (!data.randomPersonUIDCache2.ContainsKey(rp.numericId))
            {
                data.randomPersonUIDCache2.Add(rp.numericId, rp.personUID);
            }
        }
        // A saved person is patched from its authored prefab only when the prefab's version number
        // is higher. For example, prefab version 3 against saved version 2 patches the person;
        // equal versions leave it alone.
        foreach (Person p in data.personMap.Values)
        {
            foreach (var per in holder.personPrefabs)
            {
                if (per.person.UID == p.UID)
                {
                    if (per.person.version > p.version)
                    {
                        _patchPerson(p, per.person);
                    }
                }
            }
        }
        
        // Authored people missing from the save are added under their own prefab UID rather than
        // through _addPerson, and they start homeless.
        foreach (PHolder pholder in holder.personPrefabs)
        {
            if (data.personMap.ContainsKey(pholder.person.UID))
                continue;
            data.personMap.Add(pholder.person.UID, new Person(pholder.person));
            data.homeless.Add(pholder.person.UID);
            Debug.Log("<color=blue>New person " + pholder.person.name + " added</color>");
        }

        // fix people with excessive skills
        int maxSkillsCount = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.maxSkillSlots;
        // Collects the people whose skills were trimmed, only so their names can be logged.
        HashSet<Person> fixedPerson = new HashSet<Person>();
        // Collects each person's non-zero skills in a list ordered so that the main ability tends
        // to come first, then higher levels. When the count exceeds maxSkillSlots, the skills past
        // the first maxSkillSlots in that order are zeroed along with their experience.
        foreach (Person key in data.personMap.Values)
        {
            List<SkillCreationContext> sortedByLevel = new List<SkillCreationContext>();
            List<ESkillKind> sortedByLevelSkillKind = new List<ESkillKind>();
            SkillCreationContext iter = null;

            while (true)
            {
                ESkillKind kind;
                // Next walks the person's skill contexts one at a time, taking the previous
                // context as the cursor. A null result ends the walk.
                iter = key.modifier.skillContext.Next(out kind, iter);
                if (iter == null)
                    break;
                // Skills at level 0 don't take up a slot, so they are left out of the ordering.
                if (iter.level == 0)
                    continue;
                bool inserted = false;
                foreach (var con in sortedByLevel)
                {
                    // Because the loop breaks right after inserting, the list is never changed
                    // while the foreach is still enumerating it, which would otherwise throw.
                    int idx = sortedByLevel.IndexOf(con);
                    // && binds tighter than ||, so the new skill goes before an entry if it is the
                    // main ability, or if the entry is lower-level and is not the main ability.
                    // With main ability Rifle 2, adding Revolver 5 gives [Rifle2, Revolver5],
                    // since Rifle is main and Revolver is not. Then Melee 3 is appended, because
                    // Revolver 5 is not lower, giving [Rifle2, Revolver5, Melee3].
                    if (con.level < iter.level && sortedByLevelSkillKind[idx] != key.modifier.mainAbilityKind || kind == key.modifier.mainAbilityKind)
                    {
                        sortedByLevel.Insert(idx, iter);
                        sortedByLevelSkillKind.Insert(idx, kind);
                        inserted = true;
                        break;
                    }
                }
                if (!inserted)
                {
                    sortedByLevel.Add(iter);
                    sortedByLevelSkillKind.Add(kind);
                }
            }

            // People at or under the limit need no change. With 2 slots and the three-entry
            // example above, Melee 3 is the entry that gets reset.
            if (sortedByLevel.Count <= maxSkillsCount)
                continue;

            // Everything from index maxSkillsCount onward is reset. The first maxSkillsCount entries
            // of the ordered list are kept.
            for (int k = maxSkillsCount; k < sortedByLevel.Count; ++k)
            {
                // Resetting experience as well as level keeps the dropped skill from counting
                // toward a later level.
                sortedByLevel[k].level = 0;
                sortedByLevel[k].experience = 0;
            }
            fixedPerson.Add(key);
        }

        // Aggregate without a seed throws on an empty sequence, so the log runs only when at least
        // one person was fixed.
        if (fixedPerson.Count > 0)
        {

            Debug.Log("Persons with excessive skills fixed:\n<color=blue>" +
                fixedPerson.Select(person => person.name).Aggregate((n, m) => n + ", " + m) +
                "</color>");
        }
    }

    /// <summary>
    /// Overwrites a saved person with the newer authored values. It keeps the runtime Passenger and
    /// TalkedTo group bits and the teammate and player-controlled flags; each flag is written back
    /// to the property it was read from.
    /// </summary>
    static void _patchPerson(Person p, Person iniP)
    {
       
        bool playerControlled = p.IsTeammate;
        bool membership = p.IsPlayerControlled;
        Person.EGroup tempPassenger = p.group & Person.EGroup.Passenger;
        Person.EGroup tempTalkedTo = p.group & Person.EGroup.TalkedTo;

        //person has id
        p.name = iniP.name;
        p.version = iniP.version;
        // The authored group replaces the saved one, but the two runtime bits kept above are OR-ed
        // back in.
        p.group = iniP.group | tempPassenger | tempTalkedTo;
        p.gender = iniP.gender;
        p.race = iniP.race;
        // New reference objects are built from the prefab's values, so the patched person does not
        // hold the prefab's own reference instances.
        p.portrait = new SpriteRef(iniP.portrait);
        p.status = iniP.status;
        p.org = new OrganizationRef(iniP.org);
        p.priceForHire = iniP.priceForHire;
        p.dialog = new TextAssetRef(iniP.dialog);
        p.dialogWArgs = new WariantFList(iniP.dialogWArgs);
        p.characterContext = new PrefabRef(iniP.characterContext);
        p.IsPlayerControlled = membership;
        p.IsTeammate = playerControlled;
        
		Debug.Log("<color=blue>Person " + p.name + " patched</color>");

    }

    /* only save data
	 */
    public PersonPoolData Save()
	{
        // Pending destructions are flushed first, so people queued for removal are not written
        // out. Characters are then applied back into their Person records before the data is
        // duplicated for saving.
        UpdateDeadPersons();
        ApplyCharacters();
		return new PersonPoolData(data);
	}

	/// <summary>
	/// Builds fresh pool data from the editor prefab alone, with no saved state.
	/// </summary>
	public static PersonPoolData InitialData()
	{
        PersonPoolData dataa = new PersonPoolData(InitialEditorData());
        return dataa;
	}
	/// <summary>
	/// Instantiates the pool prefab, reads its data holder, copies the holder's options into the
	/// static options, and destroys the instance. It returns null when the prefab can't be loaded.
	/// </summary>
	public static PersonPoolInitialDataHolder InitialEditorData()
	{
		PersonPoolInitialDataHolder holder = null;
		GameObject prefab = Preloader.LoadGameObject(ppFolder + '/' + PersonPoolPrefabName);
		if(prefab == null)
		{
			Game.personPool._logError("Can't load prefab: '" + PersonPoolPrefabName + "'");
			return holder;
		}
		GameObject obj = UnityEngine.Object.Instantiate(prefab);
        holder = obj.GetComponent<PersonPoolInitialDataHolder>();
        options = holder.options;
		UnityEngine.Object.DestroyImmediate(obj);
		return holder;
	}

	/// <summary>
	/// Loads the editor holder once and reuses it. A null result is not cached, so a failed load is
	/// tried again on the next call.
	/// </summary>
	public static PersonPoolInitialDataHolder CachedInitialData()
	{
        if (_ppdCache == null)
        {
            _ppdCache = InitialEditorData();
        }
        return _ppdCache;
	}
	static PersonPoolInitialDataHolder _ppdCache;

    /// <summary>
    /// Returns the smallest id at or above startNumber that no listed person uses. For example,
    /// UIDs {0, 1, 3} with start 0 give 2, and with start 3 give 4.
    /// </summary>
    public static int FirstFreeId(ICollection<Person> existingPersons, int startNumber = 0)
    {
        HashSet<int> existingIds = new HashSet<int>();
        foreach (Person p in existingPersons)
        {
            existingIds.Add(p.UID);
        }
        int id = startNumber;
        while (existingIds.Contains(id))
            id++;
        return id;
    }


    #endregion

    #region Updating
    public static void UpdateSave(SaveGameData saveData, int version)
    {

    }
    #endregion

    #region Name generation
    /// <summary>
    /// Picks a first name by gender and race, plus a surname for races that have one, and retries
    /// until the name is not among existingPersons. White uses the English lists, Indian the Indian
    /// lists with no surname, and any other race the Mexican lists. Any gender other than Male uses
    /// the female lists.
    /// </summary>
    public static string RandomName(Person.EGender gender, Person.ERace race, ICollection<Person> existingPersons = null)
    {

        HashSet<string> existingNames = new HashSet<string>();
        if (existingPersons != null)
        {
            foreach (Person p in existingPersons)
            {
                existingNames.Add(p.name);
            }
        }
        // "Loaded" names
        if (_englishMaleNames == null)
        {
            
            TextAsset n = (TextAsset)Resources.Load(ppFolder + '/' + EnglishMaleNames);
            _englishMaleNames = n.text.Split(delims, StringSplitOptions.RemoveEmptyEntries);
            n = (TextAsset)Resources.Load(ppFolder + '/' + EnglishFemaleNames);
            _englishFemaleNames = n.text.Split(delims, StringSplitOptions.RemoveEmptyEntries);
            n = (TextAsset)Resources.Load(ppFolder + '/' + englishSurnames);
            _englishSurnames = n.text.Split(delims, StringSplitOptions.RemoveEmptyEntries);

            n = (TextAsset)Resources.Load(ppFolder + '/' + indianMaleNames);
            _indianMaleNames = n.text.Split(delims, StringSplitOptions.RemoveEmptyEntries);
            n = (TextAsset)Resources.Load(ppFolder + '/' + indianFemaleNames);
            _indianFemaleNames = n.text.Split(delims, StringSplitOptions.RemoveEmptyEntries);
            // no surnames

            n = (TextAsset)Resources.Load(ppFolder + '/' + mexicanMaleNames);
            _mexicanMaleNames = n.text.Split(delims, StringSplitOptions.RemoveEmptyEntries);
            n = (TextAsset)Resources.Load(ppFolder + '/' + mexicanFemaleNames);
            _mexicanFemaleNames = n.text.Split(delims, StringSplitOptions.RemoveEmptyEntries);
            n = (TextAsset)Resources.Load(ppFolder + '/' + mexicanSurnames);
            _mexicanSurnames = n.text.Split(delims, StringSplitOptions.RemoveEmptyEntries);
        }
        string[] names;
        // Only Male selects the male lists; every other gender value falls through to the female
        // lists.
        if (gender == Person.EGender.Male)
        {
            if (race == Person.ERace.White)
                names = _englishMaleNames;
            else if (race == Person.ERace.Indian)
                names = _indianMaleNames;
            else
                names = _mexicanMaleNames;
        }
        else
        {
            if (race == Person.ERace.White)
                names = _englishFemaleNames;
            else if (race == Person.ERace.Indian)
                names = _indianFemaleNames;
            else
                names = _mexicanFemaleNames;
        }

        // An empty surname array makes the loop below use the first name alone.
        string[] lastNames;
        if (race == Person.ERace.White)
            lastNames = _englishSurnames;
        else if (race == Person.ERace.Indian)
            lastNames = new string[0];
        else
            lastNames = _mexicanSurnames;
        // Only the first-name list is checked; an empty list returns a fixed error string instead
        // of a name.
        if (names.Length == 0)
        {
            Game.personPool._logError("Invalid nameArray");
            return "<internal error>";
        }

        bool success;
        string name;
        // The retry budget grows with both list sizes. For example, 50 first names and 100
        // surnames give 51 * 101 * 10 = 51510 attempts.
        int attempts = (names.Length + 1) * (lastNames.Length + 1) * 10;
        do
        {
            int nr = Game.random.Range(0, names.Length - 1);
            name = names[nr];
            if (lastNames.Length > 0)
            {
                int nr2 = Game.random.Range(0, lastNames.Length - 1);
                name = name + " " + lastNames[nr2];
            }
            success = true;
            if (existingNames.Contains(name))
            {
                success = false;
            }
            // When the budget runs out, the last generated name is returned even though it is a
            // duplicate, and a warning is logged.
            if ((--attempts) <= 0)
            {
                Game.personPool._logWarning("Non-unique name generated: " + name);
                break;
            }
        } while (!success);
        return (name);
    }
    #endregion

    #region Mapping functions
    
    /// <summary>
    /// Strips one leading '#' before the lookup. On a miss it returns the id exactly as given, '#'
    /// included; for example "#t1" is looked up as "t1" and returned as "#t1" if not found.
    /// </summary>
    public string RandomTownNameById(string id)
    {
        var _id = id.StartsWith("#") ? id.Substring(1) : id;
        if (data.randomTownNameCache.ContainsKey(_id))
        {
            return data.randomTownNameCache[_id];
        }
        return id;
    }
    public string RandomAreaNameById(string id)
    {
        var _id = id.StartsWith("#") ? id.Substring(1) : id;
        if (data.randomAreaNameCache.ContainsKey(_id))
        {
            return data.randomAreaNameCache[_id];
        }
        return id;
    }

    /// <summary>
    /// Same '#' handling as the name lookups, but a miss returns -1.
    /// </summary>
    public int RandomPersonUIDById(string id)
    {
        var _id = id.StartsWith("#") ? id.Substring(1) : id;
        if (data.randomPersonUIDCache.ContainsKey(_id))
        {
            return data.randomPersonUIDCache[_id];
        }
        return -1;
    }
    #endregion

    #region Core functionality
    /// <summary>
    /// Runs on every minute tick, so a queued destruction takes effect within one in-game minute.
    /// </summary>
    public void Update()
	{
		UpdateDeadPersons();
	}

    /// <summary>
    /// Each queued id is destroyed, then the set is cleared in one step after the loop rather than
    /// item by item inside it.
    /// </summary>
    public void UpdateDeadPersons()
    {
        if (_aboutToDestroy.Count > 0)
        {
            foreach (int key in _aboutToDestroy)
            {
                InternalDestroyPerson(key);
            }
            _aboutToDestroy.Clear();
        }
    }

    /// <summary>
    /// A negative id found in randomPersonUIDCache2 is first replaced by the person UID it maps to;
    /// for example -3 mapped to 42 checks 42. Unlike PersonById, this never instantiates a missing
    /// person.
    /// </summary>
    public bool PersonExists(int PUID)
    {
        if (PUID < 0 && data.randomPersonUIDCache2.ContainsKey(PUID))
        {
            PUID = data.randomPersonUIDCache2[PUID];
        }
        return PUID != -1 && data.personMap.ContainsKey(PUID);
    }
	/// <summary>
	/// PersonById runs only after PersonExists succeeds, so this check does not trigger the
	/// editor-data fallback.
	/// </summary>
	public bool PersonIsDead(int PUID)
	{
		return PersonExists(PUID) && PersonById(PUID).IsDead;
	}
    /// <summary>
    /// Looks only at the controlled list, not at the team list.
    /// </summary>
    public bool PersonIsPlayerControlled(int PUID)
    {
        return data.controlled.Contains(PUID);
    }
    /// <summary>
    /// PersonById returns null for a -1 UID.
    /// </summary>
    public Person PersonByRef(PersonRef pref)
	{
		// personUID may be -1
		return PersonById(pref.personUID);
	}
	public Person PersonById(int PUID)
	{
		// -1 and the quest-giver placeholder id are rejected before alias resolution.
		if(PUID == -1 || PUID == Person.QuestGivingPersonId)
			return null;

        if (PUID < 0 && data.randomPersonUIDCache2.ContainsKey(PUID))
        {
            PUID = data.randomPersonUIDCache2[PUID];
        }

        // A person missing from the map is instantiated from the editor prefab data, which is
        // reloaded on each such miss. Only if that fails does the method log an error and return
        // null.
        if (!data.personMap.ContainsKey(PUID))
        {
            var holder = InitialEditorData();
            if(!data.InstantiatePerson(holder, PUID))
            {
                _logError("Person with id " + PUID + " doesn't exist");
                return null;
            }
        }
            
        return data.personMap[PUID];
	}
	/// <summary>
	/// The hero is whoever options.hero refers to.
	/// </summary>
	public Person Hero()
	{
        return PersonByRef(options.hero);
	}
	
	public List<Person> Team()
	{
		List<Person> ret = new List<Person>();
		foreach(int key in data.team)
		{
			Person current = PersonById(key);
			if(current == null)
				_logError("Internal error");
			else
				ret.Add(current);
		}
		return ret;
	}
	/// <summary>
	/// this includes all NPCs that are managed by the player
	/// </summary>
	public List<Person> ControlledByPlayer()
	{
		// Resolves each controlled id. An id that fails to resolve is logged and skipped, so the
		// list can be shorter than data.controlled.
		List<Person> ret = new List<Person>();
		foreach(int key in data.controlled)
		{
			Person current = PersonById(key);
			if(current == null)
				_logError("Internal error");
			else
				ret.Add(current);
		}
		return ret;
	}
	/// <summary>
	/// returns a list of persons, like TeamAndQuestPersons
	/// If rules for manageable change, we can apply changes here only
	/// </summary>
	/// <returns></returns>
	public List<Person> Manageable()
	{
		// Only team members are considered; player-controlled people outside the team are not.
		List<Person> ret = new List<Person>();
		string townName = Game.player.CurrentTownName;
		foreach(Person p in this.Team()) // we cannot manage teammates in other towns
		{
			// Outside a station, every teammate aboard the train counts.
			if(!Game.IsStation && p.IsInTrain) // if we are in action or travel state, manage only people in train
			{
				ret.Add(p);
				continue;
			}
			// if we're in town, manage only people in this town if they're not out of train
            // check for healing
			if(Game.IsStation && (p.IsInTrain || (!String.IsNullOrEmpty(townName) && p.IsInTown(townName))) && !p.IsOnMedicalTreatment && !p.IsImprisoned)
			{
				// At a station, a teammate counts if aboard the train or placed in the current
				// town, and not under medical treatment or imprisoned. An empty town name leaves
				// only those aboard.
				ret.Add(p);
			}
		}
		return ret;
	}
	public List<Person> TeamInTrain()
	{
		return(Team().FindAll((Person person ) => { return(person.IsInTrain); }));
	}
	
	/// <summary>
	/// One entry per train place, in place order. A null is added wherever PersonById fails for
	/// that place.
	/// </summary>
	public List<Person> PersonsInTrain()
	{
		List<Person> ret = new List<Person>();
		foreach(PersonTrainPlace tp in data.train.Places)
		{
			Person person = PersonById(tp.personUID);
			ret.Add(person);
		}
		return ret;
	}
    /// <summary>
    /// TownId by default is Game.player.CurrentNodeId, you can specify necessary town id, if choosen town is not current
    /// , then no one will spawn in train
    /// </summary>
    /// <param name="townId"></param>
    /// <returns></returns>
    public List<Person> TeamAndPassengersInTown(int townId = -1)
    {
        // Controlled and team ids are merged in a HashSet, so someone in both lists appears once.
        // Each person is kept when their TownId equals the requested town.
        List<Person> ret = new List<Person>();
        if (townId == -1)
            townId = Game.player.CurrentNodeId;
        HashSet<int> union = new HashSet<int>();
        union.UnionWith(data.controlled);
        union.UnionWith(data.team);

        foreach (int people in union)
        {
            Person p = PersonById(people);
            if (p.TownId == townId)
                ret.Add(p);
        }
        return ret;
    }
	/// <summary>
	/// TownId by default is Game.player.CurrentNodeId, you can specify necessary town id, if choosen town is not current
	/// , then no one will spawn in train
	/// </summary>
	/// <param name="townId"></param>
	/// <returns></returns>
	public List<Person> PersonsInTown(int townId = -1)
	{
        // First adds everyone placed in the matching town location; the break stops at the first
        // location with that name. Then controlled and team members not already placed there are
        // added if their TownId matches, so nobody appears twice.
        List<Person> ret = new List<Person>();
		if (townId == -1)
			townId = Game.player.CurrentNodeId;
        string myTownName = WorldMap.TownNameById(townId);
        HashSet<int> townPeopleInTown = new HashSet<int>();
		foreach(PersonTownLocation loc in data.towns)
		{
            if (loc.id == myTownName)
			{
				foreach(PersonTownPlace tp in loc.places)
				{
					Person person = PersonById(tp.personUID);
					ret.Add(person);
                    townPeopleInTown.Add(tp.personUID);
				}
				break;
			}
		}
        // some people are not town people. like managed heroes etc.
        HashSet<int> unplacedPeopleInTown = new HashSet<int>();
        // The set difference keeps people placed in the town from being added again by the TownId
        // check below.
        unplacedPeopleInTown.UnionWith(data.controlled);
        unplacedPeopleInTown.UnionWith(data.team);
        unplacedPeopleInTown.ExceptWith(townPeopleInTown);

        foreach (int k in unplacedPeopleInTown)
        {
            Person p = PersonById(k);
            if (p.TownId == townId)
                ret.Add(p);
        }

        return ret;
	}
	/// <summary>
	/// gives wanted person the farther appropriate location to decrypt his location
	/// </summary>
	/// <param name="persons">persons collection to iterate</param>
	/// <param name="org">organization initiating the decryption</param>
	/// <param name="limit"></param>
	/// <returns></returns>
	public List<Person> WantedPersonsIn(ICollection<Person> persons, OrganizationRef org, float limit)
	{
		// Keeps people whose attitude from the organization is at or below limit. With limit -50,
		// attitudes of -60 and -50 are kept and -40 is left out.
		List<Person> wantedInTown = new List<Person>();
		foreach(Person p in persons)
		{
			if (org.Attitude(p.UID) <= limit)
				wantedInTown.Add(p);
		}
		return wantedInTown;
	}

	/// <summary>
	/// Имя клерка, которого игра будет подставлять в соответствующие задания, если он соглашается быть информатором будет взят клерк, от которого они оба согласились быть информаторами
	/// </summary>
	/// <returns></returns>
	public PersonRef FRAClercRef()
	{
		// Creates an empty reference on first use and stores it in data, so later calls return the
		// same object and it is saved with the pool.
		return data.fraClerc ?? (data.fraClerc = new PersonRef());
	}


    /// <summary>
    /// for th passenger cars 
    /// </summary>
    /// <returns></returns>
    public static SpriteRef RandomPortrait(Person.EGender gender, Person.ERace race)
    {
        // The race argument is not read; only gender chooses the atlas. All sprites in the atlas
        // are loaded on each call, and one is picked at random.
        string path = (gender == Person.EGender.Male) ? MalePortraitsAtlas : FemalePortraitsAtlas;
        Sprite[] sprites = Resources.LoadAll<Sprite>(path);
        Sprite sp = sprites[Game.random.Range(0, sprites.Length)];
        SpriteRef newPiter = new SpriteRef()
        {
            obj = sp,
            path = path + ":" + sp.name
        };
        return newPiter;
    }

	#endregion

	#region Persons generators
	/// <summary>
	/// A random civilian context supplies the gender balance: a draw above maleFemaleBalance gives
	/// Female, so with a balance of 0.7 a draw of 0.8 is Female and 0.6 is Male. For race, a first
	/// draw above 0.5 gives White; otherwise a second draw above 0.5 gives Mexican, else Indian.
	/// </summary>
	public Person CreateRandomPerson()
	{
        SkillToCharContext[] contexts = SkillToCivilianContexts();
        SkillToCharContext context = contexts[Game.random.Range(0, contexts.Length)];

        Person.EGender g = Game.random.Value > context.maleFemaleBalance ? Person.EGender.Female : Person.EGender.Male;

        Person.ERace r = Game.random.Value > 0.5f ? Person.ERace.White : (Game.random.Value > 0.5f ? Person.ERace.Mexican : Person.ERace.Indian);
        return CreateRandomPerson(g, r);
	}

	/// <summary>
	/// Only gender is used here: it selects the "RandomMale" or "RandomFemale" set at level 1. The
	/// result is null if the set fails to apply.
	/// </summary>
	public Person CreateRandomPerson(Person.EGender gender, Person.ERace race, string dialogURL = null)
	{
		Person newPerson;
		if(gender == Person.EGender.Female)
			newPerson = GeneratePersonBySet("RandomFemale", 1, 200);
		else
			newPerson = GeneratePersonBySet("RandomMale", 1, 200);
		return newPerson;
	}

	/// <summary>
	/// When no person is given, one is made to suit the building. A Haunt produces a wanted person,
	/// a town hall, post office or station produces a clerk, and anything else produces a random
	/// civilian. The conversation data then sets the dialog, and the building adds its owner and
	/// shop.
	/// </summary>
	public Person ApplyBuildingData(Person person, ConversationData convData, Building building = null)
	{
		if(person == null)
		{
			// A random value above 0.25 gives Male. The next line forces Male when there is no
			// building or the building is a drugstore.
			Person.EGender gender = Game.random.Range(0,1f) > 0.25f ? Person.EGender.Male : Person.EGender.Female;
			if(building == null || (building.type & ETownBuilding.Drugstore) != 0)
				gender = Person.EGender.Male;
			Person.ERace race = Game.random.Range(0,1f) > 0.2f ? Person.ERace.White : Person.ERace.Mexican;
			if(building != null)
			{
				if((building.type & ETownBuilding.Haunt) != 0)
					person = CreateWanted(1);
				// Checked after the Haunt case, so a building with both flags ends up with a
				// clerk.
				if((building.type & ETownBuilding.TownHall) != 0 || (building.type & ETownBuilding.PostOffice) != 0 || (building.type & ETownBuilding.Station) != 0)
					person = CreateClerc(1);
			}

			if (person == null)
				person = CreateRandomPerson(gender, race);
		}
			
		person.dialog = new TextAssetRef(convData.dialogData);
		person.dialogWArgs = new WariantFList(convData.dialogWArgs); 
        
        // Without a building, the conversation's sprite replaces the portrait when it has one;
        // with a building, the portrait is left as generated.
        if (building == null)
		{
			if(convData.sprite.obj != null)
				person.portrait = new SpriteRef(convData.sprite);
		}
		else
		{
			if(building.owner != null && building.owner.id != -1)
				person.org = new OrganizationRef(building.owner);

			// An assortment item id of -1 means the building has no shop, so no store is set up.
			if(building.shopAssortment != null && building.shopAssortment.itemID != -1)
			{
				person.modifier.storeData = new StoreData();
				person.modifier.storeData.storeAssortment.itemType = EItemType.Assortment;
				person.modifier.storeData.storeAssortment.itemID = building.shopAssortment.itemID;
				person.character.InitStore(person.modifier.storeData, person.race);
			}
		}
		
		return person;
	}
	
	
	/// <summary>
	/// Starts from the "Passenger" set and adds the Passenger flag on top of the set's own group
	/// flags.
	/// </summary>
	public Person CreatePassenger(TextAssetRef dialogData, WariantFList dialogArgs, int level = 1)
	{
		Person newPerson = GeneratePersonBySet("Passenger", level, 200);
		newPerson.group |= Person.EGroup.Passenger;
		
		newPerson.dialog = dialogData;
		newPerson.dialogWArgs = dialogArgs;

		return newPerson;
	}
    /// <summary>
    /// A refugee is a passenger with the Refugee flag added as well.
    /// </summary>
    public Person CreateRefugee(TextAssetRef dialogData, WariantFList dialogArgs, int level = 1)
    {
        var newPerson = CreatePassenger(dialogData, dialogArgs, level);
        newPerson.group |= Person.EGroup.Refugee;

        return newPerson;
    }
	/// <summary>
	/// Quest givers are generated from the "Clerc" set.
	/// </summary>
	public Person CreateQuestGiver(TextAssetRef dialogData, WariantFList dialogArgs, int level = 1)
	{
		Person newPerson = GeneratePersonBySet("Clerc", level, 200);
		newPerson.group |= Person.EGroup.QuestGiver;
		
		newPerson.dialog = dialogData;
		newPerson.dialogWArgs = dialogArgs;
		
		return newPerson;
	}
	
	/// <summary>
	/// Like CreateQuestGiver, but from the "Trader" set, with a store whose assortment comes from
	/// the given selector.
	/// </summary>
	public Person CreateTrader(TextAssetRef dialogData, WariantFList dialogArgs, ItemSelector assortment, int level = 1)
	{
		Person newPerson = GeneratePersonBySet("Trader", level, 200);
		newPerson.group |= Person.EGroup.Trader;
		newPerson.dialog = dialogData;
		newPerson.dialogWArgs = dialogArgs;

        newPerson.modifier.storeData = new StoreData();
        newPerson.modifier.storeData.storeAssortment.itemType = EItemType.Assortment;
        newPerson.modifier.storeData.storeAssortment.itemID = assortment.itemID;
        newPerson.character.InitStore(newPerson.modifier.storeData, newPerson.race);
			
        return newPerson;
	}
	
	public Person CreateTarget(TextAssetRef dialogData, WariantFList dialogArgs, int level)
	{
		Person newPerson = GeneratePersonBySet("Target", level, 200);
		newPerson.group |= Person.EGroup.Target;
		
		newPerson.dialog = dialogData;
		newPerson.dialogWArgs = dialogArgs;
		
		return newPerson;
	}
	
	public Person CreateMercenary(TextAssetRef dialogData, WariantFList dialogArgs, int level)
	{
		Person newPerson = GeneratePersonBySet("Mercenary", level, 200);
		
		newPerson.group |= Person.EGroup.Mercenary;
		newPerson.dialog = dialogData;
		newPerson.dialogWArgs = dialogArgs;
		return newPerson;
	}
	
	/// <summary>
	/// Adds no group flag beyond what the "Clerc" set gives.
	/// </summary>
	public Person CreateClerc(int level = 1)
	{
		Person newPerson = GeneratePersonBySet("Clerc", level, 200);
		
		return newPerson;
	}
	/// <summary>
	/// Wanted people are assigned to the "Bandits" organization.
	/// </summary>
	public Person CreateWanted(int level)
	{
		Person newPerson = GeneratePersonBySet("Wanted", level, 200);
		newPerson.group |= Person.EGroup.Wanted;
        newPerson.org = new OrganizationRef("Bandits");
		return newPerson;
	}
	
	/// <summary>
	/// Uses the "Mercenary" set and flag, with the "Bandits" organization; no separate prisoner
	/// flag is set.
	/// </summary>
	public Person CreatePrisoner(int level)
	{
		Person newPerson = GeneratePersonBySet("Mercenary", level, 200);
		newPerson.group |= Person.EGroup.Mercenary;
        newPerson.org = new OrganizationRef("Bandits");
		return newPerson;
	}


    // Items, Potions and Promoactions should be moved to ItemDataBese, but there was no time for it, so I add it here temporarily.

    public static ItemSaveData GenerateWeaponData(EWeaponType weaponType, int gameLevel = -1, EArmyFlags factionFlags = EArmyFlags.Any, float minMoney = 0, float maxMoney = 0)
    {
        // Picks a random stock weapon of one type. Items are kept only if allowed in stores,
        // shared with factionFlags, allowed at gameLevel (checked only when it is 0 or more), and
        // within the price bounds. Returns null when nothing qualifies. The weaponMap indexer
        // throws if the type has no entry.
        Dictionary<int, ItemStorageData> items = ItemDataBase.Instance.weaponMap[(int)weaponType];

        List<int> translatedIDs = new List<int>();

        foreach (int key in items.Keys)
        {
            ItemStorageData item = items[key];

            if (!item.permissions.allowedInStore)
                continue;
            if ((item.permissions.allowedFactions & factionFlags) == EArmyFlags.None)
                continue;
            if (gameLevel >= 0 && !item.permissions.AllowedAtGamelevel(gameLevel))
                continue;
            var icontext = ItemDataBase.GetItemContext(key);
            // Bounds at or below 0.01 are ignored. With minMoney 25 and maxMoney 100, base prices
            // of 20 and 150 are skipped and 60 is kept.
            if (minMoney > 0.01f && icontext.basePrice < minMoney)
                continue;
            if (maxMoney > 0.01f && icontext.basePrice > maxMoney)
                continue;
            translatedIDs.Add(key);
        }

        if (translatedIDs.Count > 0)
        {
            int rnd = translatedIDs[Game.random.Range(0, translatedIDs.Count)];
            ItemStorageData itemDataSource = items[rnd];
            return new ItemSaveData(itemDataSource);
        }
        return null;
    }
    /// <summary>
    /// Uses the same filters as GenerateWeaponData, applied across all the melee types. The pick is
    /// uniform over items, so a type with more items is more likely to be chosen.
    /// </summary>
    public static ItemSaveData GenerateMeleeWeaponData(int gameLevel = -1, EArmyFlags factionFlags = EArmyFlags.Any, float minMoney = 0, float maxMoney = 0)
    {
        var tempItems = new List<ItemStorageData>();
        foreach (var w in  AlloweedMeleeWeapons)
        {
            var items = ItemDataBase.Instance.weaponMap[(int)w];
            foreach (int key in items.Keys)
            {
                var item = items[key];

                if (!item.permissions.allowedInStore)
                    continue;
                if ((item.permissions.allowedFactions & factionFlags) == EArmyFlags.None)
                    continue;
                if (gameLevel >= 0 && !item.permissions.AllowedAtGamelevel(gameLevel))
                    continue;
                var icontext = ItemDataBase.GetItemContext(key);
                if (minMoney > 0.01f && icontext.basePrice < minMoney)
                    continue;
                if (maxMoney > 0.01f && icontext.basePrice > maxMoney)
                    continue;
                tempItems.Add(item);
            }
        }

        if (tempItems.Count > 0)
        {
            var itemDataSource = tempItems[Game.random.Range(0, tempItems.Count)];
            return new ItemSaveData(itemDataSource);
        }
        return null;
    }

    /// <summary>
    /// Throwables are filtered with the same rules; the price comes from the weapon context itself.
    /// </summary>
    public static ItemSaveData GenerateThrowableData(int gameLevel = -1, EArmyFlags factionFlags = EArmyFlags.Any, float minMoney = 0, float maxMoney = 0)
    {
        List<WeaponContext> bombs = ItemDataBase.GetItems<WeaponHolder, WeaponContext>(EItemType.ThrowableItem);
        List<ItemStorageData> tempItems = new List<ItemStorageData>();

        foreach (WeaponContext context in bombs)
        {
            var itemDataSource = ItemDataBase.GetItem(context.itemUID);
            
            if (!itemDataSource.permissions.allowedInStore)
                continue;
            if ((itemDataSource.permissions.allowedFactions & factionFlags) == EArmyFlags.None)
                continue;
            if (gameLevel >= 0 && (!itemDataSource.permissions.AllowedAtGamelevel(gameLevel)))
                continue;
            if (minMoney > 0.01f && context.basePrice < minMoney)
                continue;
            if (maxMoney > 0.01f && context.basePrice > maxMoney)
                continue;

            tempItems.Add(itemDataSource);
        }

        if (tempItems.Count > 0)
        {
            var itemDataSource = tempItems[Game.random.Range(0, tempItems.Count)];
            return new ItemSaveData(itemDataSource);
        }
        return null;
    }

    /// <summary>
    /// Unlike the weapon generators, the game-level check here always applies, because gameLevel
    /// has no "ignore" value.
    /// </summary>
    public static ItemSaveData GeneratePotionData(int gameLevel, EArmyFlags factionFlags = EArmyFlags.Any, float minMoney = 0, float maxMoney = 0)
    {
        List<PotionContext> bombs = ItemDataBase.GetItems<PotionHolder, PotionContext>(EItemType.Potion);
        List<ItemStorageData> tempItems = new List<ItemStorageData>();

        foreach (PotionContext context in bombs)
        {
            var itemDataSource = ItemDataBase.GetItem(context.itemUID);

            if (!itemDataSource.permissions.allowedInStore)
                continue;
            if ((itemDataSource.permissions.allowedFactions & factionFlags) == EArmyFlags.None)
                continue;
            if (!itemDataSource.permissions.AllowedAtGamelevel(gameLevel))
                continue;
            if (minMoney > 0.01f && context.basePrice < minMoney)
                continue;
            if (maxMoney > 0.01f && context.basePrice > maxMoney)
                continue;

            tempItems.Add(itemDataSource);
        }

        if (tempItems.Count > 0)
        {
            var itemDataSource = tempItems[Game.random.Range(0, tempItems.Count)];
            return new ItemSaveData(itemDataSource);
        }
        return null;
    }

    /// <summary>
    /// Static variant: the set is applied against the editor data's people for name uniqueness, and
    /// the result is not added to any pool, so its UID stays -1. Set errors are logged and give
    /// null.
    /// </summary>
    public static Person GenerateInitialPersonBySet(string setName, int level = 1, float bucksPerLevel = 200)
    {
        var person = _createNewPerson();
        string set = _applySet(person, setName, InitialEditorData().Persons(), level, bucksPerLevel);
        if (set != null)
        {
            UnityEngine.Debug.LogError("PP: <color=brown>" + set + "</color>");
            return null;
        }
        return person;
    }

    public Person GeneratePersonBySet(string setName, int level = 1, float bucksPerLevel = 200)
    {
        var person = _createNewPerson();
        // Names are checked against everyone currently in the pool.
        string set = _applySet(person, setName, data.personMap.Values, level, bucksPerLevel);
        if (set != null)
        {
            _logError(set);
            return null;
        }
        // Registration assigns the UID and marks the person homeless before any character exists.
        _addPerson(person);
        var ch = person.SpawnCharacter(false);
        // The modifier is rebuilt from the spawned character, replacing the one built in
        // _applySet.
        person.modifier = new CharacterModifiersContext(ch);
        // Without a character manager, the character is removed again right away; the person
        // record stays in the pool.
        if (Singleton<CharacterManager>.instance == null)
            person.RemoveCharacter();
        _log("<color=green>" + setName + " person '" + person.name + "' (" + person.UID + ") created</color>");
        return person;
    }


    /// <summary>
    /// Fills newPerson from the first generation set whose name matches. It returns an error string
    /// on failure and null on success.
    /// </summary>
    static string _applySet(Person newPerson, string setName, ICollection<Person> existingPersonsCollection, int level = 1, float bucksPerLevel = 200)
    {
        PersonSet pSet = null;
        foreach (PersonSet set in PersonGenerationData.Data.sets)
        {
            if (set.name == setName)
            {
                pSet = set;
                break;
            }
        }
        if (pSet == null)
        {
            return ("Unknown person generation set '" + setName + "'");
        }
        ESkillKind personSkill;
        WeaponDef wd;
        WeaponDef mwd;
        SpriteRef sprite;
        PrefabRef ctxRef;
        // The set chooses the main skill, portrait, character-context prefab and the weapon
        // definitions; the skill can be None and the sprite can be empty.
        pSet.GetRandom(out personSkill, out sprite, out ctxRef, out wd, out mwd);
        newPerson.characterContext = new PrefabRef()
        {
            path = ctxRef.path,
            obj = Preloader.LoadGameObject(ctxRef.path)
        };

        if (newPerson.characterContext.obj == null)
        {

            return ("Could not instantiate person from context '" + ctxRef.path + "'");
        }
        else
        {
            // The context prefab is instantiated only to read its CharacterContext and is
            // destroyed immediately; the attributes are copied from that context.
            GameObject obj = UnityEngine.Object.Instantiate(newPerson.characterContext.obj);
            CharacterContext ctx = obj.GetComponent<CharacterHolder>().Context;
            var mods = newPerson.modifier = new CharacterModifiersContext(ctx);
            newPerson.modifier.isAIControlled = true;
            UnityEngine.Object.DestroyImmediate(obj);
            mods.strength = ctx.strength;
            mods.agility = ctx.agility;
            mods.intellect = ctx.intellect;
            // Each attribute point goes to strength, agility or intellect on a random case 0, 1 or
            // other. For example, 3 points might give +2 strength and +1 intellect.
            for (int i = pSet.attributePointsToSpend.Value; i > 0; --i)
            {
                switch (Game.random.Range(0, 3))
                {
                    case 0:
                        mods.strength++;
                        break;
                    case 1:
                        mods.agility++;
                        break;
                    default:
                        mods.intellect++;
                        break;
                }
            }

            SkillCreationContext iter = null;
            int maxLevel = 0;
            // With no skill chosen by the set, the highest-level skill in the context becomes the
            // main skill. On a tie the first one found is kept, and if every level is 0 the skill
            // stays None and maxLevel stays 0.
            if (personSkill == ESkillKind.None)
            {

                while (true)
                {
                    ESkillKind kind;
                    iter = mods.skillContext.Next(out kind, iter);
                    if (iter == null)
                        break;
                    if (maxLevel < iter.level)
                    {
                        maxLevel = iter.level;
                        personSkill = kind;
                    }
                }
            }
            else
            {
                // With a skill chosen by the set, every skill level is reset to 0; the main skill
                // is raised to level 1 further down.
                maxLevel = 1;

                while (true)
                {
                    ESkillKind kind;
                    iter = mods.skillContext.Next(out kind, iter);
                    if (iter == null)
                        break;
                    iter.level = 0;
                }
            }

            // Weighted pick among the context's allowed skills. With weights 1 and 3 the
            // normalized shares are 0.25 and 0.75; a draw of 0.4 drops to 0.15 after the first and
            // below zero after the second, so the second skill is chosen.
            if (personSkill == ESkillKind.None && ctx.allowedSkills != null && ctx.allowedSkills.Count > 0)
            {
                float pSum = 0;
                ctx.allowedSkills.ForEach(x => pSum += x.possibility);
                float random = Game.random.Value;
                foreach (var skill in ctx.allowedSkills)
                {
                    random -= skill.possibility / pSum;
                    if (random <= 0)
                    {
                        personSkill = skill.value;
                        break;
                    }
                }
            }

            // Revolver is the final fallback when neither the set, the context's skill levels nor
            // the weighted list gave a main skill.
            if (personSkill == ESkillKind.None)
            {
                personSkill = ESkillKind.Revolver;
            }

            mods.primarySkillKind = personSkill;

            // The same weighted pick chooses a portrait when the set gave none.
            if (sprite.obj == null && ctx.allowedPortraits != null && ctx.allowedPortraits.Count > 0)
            {
                float pSum = 0;
                ctx.allowedPortraits.ForEach(x => pSum += x.possibility);
                float random = Game.random.Value;
                foreach (var prt in ctx.allowedPortraits)
                {
                    random -= prt.possibility / pSum;
                    if (random <= 0)
                    {
                        sprite = prt.value;
                        break;
                    }
                }
            }
            if (sprite.obj == null)
                sprite = RandomPortrait(ctx.gender, ctx.race);

            newPerson.modifier.level = level;
            newPerson.modifier.mainAbilityKind = personSkill;
            // Maps the main skill to its context; any kind not listed here uses the revolver
            // context.
            SkillCreationContext skillsCntx = (
                        personSkill == ESkillKind.Trade ? newPerson.modifier.skillContext.tradeSkillContext :
                        personSkill == ESkillKind.Rifle ? newPerson.modifier.skillContext.rifleSkillContext :
                        personSkill == ESkillKind.Melee ? newPerson.modifier.skillContext.meleeSkillContext :
                        personSkill == ESkillKind.Tnt ? newPerson.modifier.skillContext.tntSkillContext :
                        personSkill == ESkillKind.Turret ? newPerson.modifier.skillContext.turretSkillContext :
                        personSkill == ESkillKind.Fix ? newPerson.modifier.skillContext.fixSkillContext :
                        personSkill == ESkillKind.Extinguish ? newPerson.modifier.skillContext.extinguishSkillContext :
                        personSkill == ESkillKind.Heal ? newPerson.modifier.skillContext.healSkillContext :
                        personSkill == ESkillKind.Survive ? newPerson.modifier.skillContext.surviveSkillContext :
                        personSkill == ESkillKind.Driving ? newPerson.modifier.skillContext.drivingSkillContext :
                        personSkill == ESkillKind.Bow ? newPerson.modifier.skillContext.bowSkillContext :
                        personSkill == ESkillKind.Lead ? newPerson.modifier.skillContext.leadSkillContext :
                        newPerson.modifier.skillContext.revolverSkillContext
            );
            // The main skill ends at level 1 when the set forced it, at the highest level found
            // otherwise, or 0 when every skill was 0.
            skillsCntx.level = maxLevel;
            newPerson.race = ctx.race;
            newPerson.portrait = sprite;
            newPerson.gender = ctx.gender;
            newPerson.org = new OrganizationRef();
            newPerson.name = RandomName(newPerson.gender, newPerson.race, existingPersonsCollection);
            newPerson.group |= pSet.group;
            newPerson.priceForHire = pSet.hirePrice.Value;
            var myFactionFlags = ctx.armyFlags;
            // Integer division: current game level 3 and person level 4 give (3 + 1 + 4) / 2 = 4.
            int averageLevel = (GameLevel.CurrentLevel + 1 + level) / 2;
            if (wd != null)
            {
                // The primary weapon comes from the set's weapon type and cost range, with no
                // game-level filter and limited to the context's factions.
                newPerson.modifier.primaryWeaponSaveData = GenerateWeaponData(wd.type, -1, myFactionFlags, wd.minCost.Value, wd.maxCost.Value);
                if (newPerson.modifier.primaryWeaponSaveData == null)
                {
                    // If no TNT weapon matches, the person gets between Range(2, 5) throwables in
                    // the belt instead.
                    if (wd.type == EWeaponType.TNT)
                    {
                        int numTNT = Game.random.Range(2, 5);
                        while (numTNT-- > 0)
                        {
                            newPerson.modifier.beltSaveData.itemsData.Add(GenerateThrowableData(averageLevel, EArmyFlags.Any));
                        }
                    }
                }
            }

            // Melee specialists lose any primary weapon. When the set gave no melee definition and
            // no valid secondary weapon exists, a Cudgel definition is created so a melee weapon
            // is still generated.
            if (personSkill == ESkillKind.Melee)
            {
                newPerson.modifier.primaryWeaponSaveData = null;
                if (mwd == null) 
                {
                    if (newPerson.modifier.secondaryWeaponSaveData == null || newPerson.modifier.secondaryWeaponSaveData.itemTypeUID == -1)
                    {
                        mwd = new WeaponDef()
                        {
                            type = EWeaponType.Cudgel,
                            minCost = new OptFloatParam(25, 0, 0),
                            maxCost = new OptFloatParam(100, 0, 100)
                        };
                    }
                    
                }
            }


            // Replaces any secondary weapon with a melee item drawn under the definition's cost
            // bounds.
            if(mwd != null)
                newPerson.modifier.secondaryWeaponSaveData = GenerateMeleeWeaponData(-1, myFactionFlags, mwd.minCost.Value, mwd.maxCost.Value);

        }
        return null;
    }


    /// <summary>
    /// A placeholder with UID -1; race, gender, name and id are all overwritten later.
    /// </summary>
    static Person _createNewPerson()
    {
        var person = new Person(-1, Person.ERace.White, Person.EGender.Male, string.Empty);
        return person;
    }

    #endregion Persons generators

    #region Person removal/add

    /// <summary>
    /// Detaches the person from place, character, team and controlled lists but leaves them in
    /// personMap. At a station with live UI, the character panel is rebuilt to match.
    /// </summary>
    public Person RemovePerson(int PUID)
    {
        if (!PersonExists(PUID))
            return null;
        Person person = PersonById(PUID);
        if (person == null)
            return null;

        person.RemovePlace();
        person.RemoveCharacter();
        data.team.Remove(PUID);
        data.controlled.Remove(PUID);
        if( UIManager.IsAlive && Game.IsStation )
            UIManager.instance.CharacterPanel.Rebuild(false);
        return person;
    }
    /// <summary>
    /// The person is removed from personMap even when RemovePerson found nothing to detach.
    /// </summary>
    private void InternalDestroyPerson(int PUID)
    {
        Person p = RemovePerson(PUID);
        if (p != null)
            _log("<color=red>Person '" + p.name + "' (" + p.UID + ") destroyed</color>");
        data.personMap.Remove(PUID);
    }
    /// <summary>
    /// Destruction is deferred: the character goes now, while removal from the map happens at the
    /// next UpdateDeadPersons. The organization manager is notified immediately, even when no
    /// person resolves.
    /// </summary>
    public void DestroyPerson(int PUID)
    {
        var person = PersonById(PUID);
        if (person != null)
        {
            person.RemoveCharacter();
            
            _log("<color=orange>Person '" + person.name + "' (" + person.UID + ") prepared for destruction</color>");
        }
            
        _aboutToDestroy.Add(PUID);
        Game.orgManager.OnPersonDestroyed(PUID);
    }
	/// <summary>
	/// Called from Save before the data is duplicated, so each person's live character state is
	/// applied to its record.
	/// </summary>
	public void ApplyCharacters()
	{
		foreach(Person person in data.personMap.Values)
		{
            person.ApplyCharacter();
        }
	}
	
	public void RemoveCharacters()
	{
		foreach(Person person in data.personMap.Values)
        {
            person.RemoveCharacter();
        }
	}
	
	/* refreshes data after enter/exit of station
	 * character is already middle conected
	 */
	public void UpdateLocation(Character character, Station station = null)
	{
        // Called after a character moves. A dead person loses their place; a person in a carriage
        // gets a train place; a person at a regular town station in their own town gets a fresh
        // town place. NPC and tutorial stations are not recorded.
        Person p = PersonById(character.UID);

        if (p == null)
		{
			return;
		}
		
		if(p.status == Person.EStatus.Dead)
		{
			p.RemovePlace(); //person is removed (only removed - not destroyed) from the place and the positioned character.
			return;
		}
		
		// in train?
		if(character.IsConnectedToCarriage)
		{
			// The old place is dropped first, so the person is listed in exactly one location
			// afterwards.
			p.RemovePlace();
            Carriage carriage = Singleton<CarriageManager>.instance.GetById(character.ParentId);
			PersonTrainPlace trainPlace = new PersonTrainPlace(character, carriage);
			data.train.AddPlace(trainPlace);
		}
		else if(station != null && station.CurrentTown != null && station.CurrentTown.StationType != EStationType.NPCStation
			&& station.CurrentTown.StationType != EStationType.Tutorial)
		{
			// in own town?
			if(p.TownId == Game.player.CurrentNodeId)
			{
				// If the town has no location record, the person's placement is left unchanged.
				PersonTownLocation exLocation = data.GetTownLocation(station.CurrentTown.Name);
				if(exLocation != null)
				{
					p.RemovePlace();
					PersonTownPlace townPlace = new PersonTownPlace(character);
					// AI-controlled characters are recorded on the station grid and others on the
					// player grid, so respawning puts them back on the same grid.
					Grid g = character.IsAIControlled ? station.StationGrid : station.PlayerGrid;
					townPlace.cellPosition = new CellPositionContext(character, g);
					exLocation.AddPlace(townPlace, setHomeless: true);	
				}
			}
			else
			{
				_logWarning("Person has character but not in the current town!");
			}
		}
	}
	
	public void OnPersonKilled(int personUID)
	{
		OnPersonKilled(PersonById(personUID));
	}
	public void OnPersonKilled(Person person)
	{
		// Returns early for null or already dead people, so calling this twice has no further
		// effect.
		if(person == null || person.status == Person.EStatus.Dead)
			return;
        // A temporary character is spawned when none exists, so damage and inventory changes can
        // be applied; it is removed again at the end.
        bool hasCharacter = person.character != null;
        if (person.character == null)
            person.SpawnCharacter();
        // Damage equal to current HP takes the character to zero.
        if (person.character != null && person.character.Hp > 0)
			person.character.AcceptDamage(person.character.Hp);
		person.status = Person.EStatus.Dead; //Изменяем статус на мертвый.
		
		person.IsTeammate = false;
		person.IsPlayerControlled = false;
		
		if(person.IsInTrain)
			person.Untrain();
		
		person.RemovePlace(); //Удаляем из игровых мест и вагонов.
		
		QuestItemRef sharedItem = Game.economyManager.shareManager.ShareItem;
        // Iterating a copy lets RemoveItem change the real inventory without breaking the loop.
        List<int> tempItems = new List<int>(person.character.Inventory.Items);
        foreach (int i in tempItems)
		{
			IItemable item = Game.itemManager.ItemById(i);
			// Only items whose type matches the shared item are moved.
			if (item == null || item.BaseTypeID != sharedItem.itemTypeUID)
				continue;
			person.character.Inventory.RemoveItem(item);
			// Items are shared and:
			// a) Merchant died
			// b) Merchant drops them
			Person share = Game.economyManager.shareManager.PublicShareHolder();
			if(share.character != null)
			{
				share.character.Inventory.AddItem(item);
			}
			else
			{
				// When the share holder has no live character, each saved inventory entry of the
				// shared type has the item's count added to it.
				foreach(ItemSaveData itemData in share.modifier.inventorySaveData.itemsData)
				{
					if(itemData.itemTypeUID == sharedItem.itemTypeUID)
					{
						itemData.count += item.Count;
					}
				}
			}
			// The loop stops after the first shared item is handed over.
			break;
		}

        // hasCharacter was recorded before the temporary spawn, so only a character created here
        // is removed.
        if (!hasCharacter)
            person.RemoveCharacter();
    }
	
	public void OnCharacterKilled(Character character)
	{
		OnPersonKilled(character.UID);
	}
	
	// Character is already destroyed and unconnected middle (ItemManager and CoreManager), 
	// so we have only person for work - (Person class has to know nothing about MonoBehaviour).
	public void OnCharacterDestroy(Character character)
	{
		// The Character is already gone, so only the person's references to it and its controller
		// are cleared.
		Person person = PersonById(character.UID);
		if (person != null)
		{
			person.character = null;
			person.characterController = null;
		}
	}
	
	public void OnLevelUp(Character character)
	{
		Person person = PersonById(character.UID);
		// Only passengers get an automatic perk, drawn at random from the character's perk
		// distribution.
		if(person != null && character.IsPassenger)
		{
			IPerk[] dist = character.GeneratePerkDistribution();
			int d = Game.random.Range(0, dist.Length);
			IPerk perk = dist[d];
			character.AddPerk(perk);
		}
	}
	#endregion

	#region PlacedViews
	public List<int> LocationUsedIds()
	{
		List<int> puids = new List<int>();
		// Train places are listed first, then town places. An id placed more than once appears
		// more than once.
		foreach(PersonTrainPlace tp in data.train.Places)
		{
			puids.Add(tp.personUID);
		}
		foreach(PersonTownLocation tl in data.towns)
		{
			foreach(PersonTownPlace pp in tl.places)
			{
				puids.Add(pp.personUID);
			}
		}
		return puids;
	}

	public int PersonTownId(int PUID)
	{
		// Someone aboard the train is reported in the player's current node; town places give that
		// town's id. After those, heal services and jails are searched, and -1 means nowhere.
		foreach(PersonTrainPlace pp in data.train.Places)
		{
			if(pp.personUID == PUID)
			{
				return Game.player.CurrentNodeId;
			}
		}
		foreach(PersonTownLocation tl in data.towns)
		{
			foreach(PersonTownPlace pp in tl.places)
			{
				if(pp.personUID == PUID)
				{
                    return WorldMap.TownIdByName(tl.id);
				}
			}
		}
        foreach (PersonTownLocation tl in data.npcs)
        {
            WMNpc strangerNpc = Game.wmNpcManager.GetNpcByGuid(tl.id); 
            if (strangerNpc == null)
                continue;
        }
        // heal services
        foreach (int townId in Game.wmNodeManager.TownIds)
        {
            var town = Game.wmNodeManager.GetTown(townId);
            if (town == null)
                continue;
            // A person being healed or jailed counts as being in that town even without a town
            // place.
            if (town.CharacterHealService != null && town.CharacterHealService.ContainsEntity(PUID))
                return townId;

            if (town.Jail != null && town.Jail.IsPersonPresent(PUID))
                return townId;
        }
		return -1;
	}
	
	public bool PersonIsInTown(int PUID, string townName)
	{
		foreach(PersonTownLocation tl in data.towns)
		{
			// Only locations whose id equals townName are searched.
			if (tl.id != townName)
				continue;
	
			foreach(PersonTownPlace pp in tl.places)
			{
				if(pp.personUID == PUID)
				{
					return (true);
				}
			}
		}

        Person p = PersonById(PUID);
        // Someone aboard the train counts as in the town while the player is stationed there.
        if(Game.player.CurrentNodeId == WorldMap.TownIdByName(townName) && p.IsInTrain && Game.IsStation) 
        {
            return true;
        }

        WorldMapTown town = Game.wmNodeManager.GetTown(townName);
        if (town != null)
        {
            if (town.CharacterHealService != null && town.CharacterHealService.ContainsEntity(PUID))
                return true;

            if (town.Jail != null && town.Jail.IsPersonPresent(PUID))
                return true;
        }
		return false;
	}
	public bool PersonIsInTrain(int UID)
	{
		return(data.train.HasPerson(UID));
	}

    public List<Person> PersonsOfGroup(Person.EGroup groupFlags)
    {
        return data.PersonsOfGroup(groupFlags);
	}
	
	/* creates monobehaviours for persons at initial game
	 * saved game and train and city screens
	 */
	public void SpawnPersons()
	{
		SpawnPersonViews();
	}

    // Homeless persons

    public bool IsHomeless(int UID)
    {
        return data.IsHomeless(UID);
    }
    public void SetHomeless(int UID, bool on)
    {
        data.SetHomeless(UID, on);
    }
    
    // Person locations
    
    public PersonTownLocation GetTownLocation(string townName)
    {
        // An empty or null name returns null before data is touched.
        if (string.IsNullOrEmpty(townName))
            return null;
        if (data == null)
        {
            _logError("Could not find location for town " + townName);
        }
        return data.GetTownLocation(townName);
    }
    public PersonTownLocation GetNpcLocation(string npcGuid)
    {
        return data.GetNpcLocation(npcGuid);
    }
    public void RemoveNpcLocation(string npcGuid)
    {
        data.RemoveNpcLocation( npcGuid );
    }

    // Spawn point views
    
    /// <summary>
    /// returns the list of spawned persons
    /// </summary>
    public List<Character> SpawnPersonViews()
    {
        // In action mode only the train is populated; at a station the train and the platforms
        // both are; in any other mode nothing is spawned.
        List<Character> characters = new List<Character>();
        if (Game.IsAction)
        {
            characters.AddRange(SpawnPersonViewsInTrain());
        }
        else if (Game.IsStation)
        {
            characters.AddRange(SpawnPersonViewsInTrain());
            characters.AddRange(SpawnPersonViewsOnPlatforms());
        }
        return characters;
    }

    public void CreatePersonsInTrain()
    {
    }
    /// <summary>
    /// returns the list of spawned persons
    /// </summary>
    public List<Character> SpawnPersonViewsInTrain()
    {
        // Spawns every train place, then counts places held by non-team people so the character
        // panel has enough slots. For example, 5 places with 3 teammates give 3 crew and 2 other.
        List<Character> characters = new List<Character>();
        foreach (PersonTrainPlace tp in data.train.Places)
        {
            Character ch = SpawnPersonViewInTrain(tp);
            if (ch != null)
            {
                characters.Add(ch);
            }
        }
        int undesirable_count = 0;

        for (int i = 0; i < data.train.Places.Count; i++)
        {
            PersonTrainPlace pFromData = data.train.Places[i];
            if (!data.team.Contains(pFromData.personUID))
                ++undesirable_count;
        }

        int managableGuys = data.train.Places.Count - undesirable_count;

        if (UIManager.IsAlive)
        {
            if (Game.IsAction)
            {
                UIManager.instance.CharacterPanel.SetMinButtonsCount(managableGuys, undesirable_count);
            } 
            else if (Game.IsStation)
            {
                var town = Station.Instance.CurrentTown;
                if (town.IsNpcTown)
                {
                    // In an NPC town each count is at least the train's capacity. With capacity 4
                    // crew and 1 passenger, the example above sets 4 and 2.
                    int realCrewCount = Mathf.Max(Train.userTrain.MaxCrewCount, managableGuys);
                    int realTeraveller = Mathf.Max(Train.userTrain.MaxPassengersCount, undesirable_count);
                    UIManager.instance.CharacterPanel.SetMinButtonsCount(realCrewCount, realTeraveller);
                }
                else
                {
                    UIManager.instance.CharacterPanel.SetMinButtonsCount(Train.userTrain.MaxCrewCount, Train.userTrain.MaxPassengersCount);
                }
            }
        }
        
        return characters;
    }
    /// <summary>
    /// returns the list of spawned persons
    /// </summary>
    public List<Character> SpawnPersonViewsOnPlatforms()
    {
        // Returns an empty list when the current town or its location can't be found.
        List<Character> characters = new List<Character>();
        string townName = Game.player.CurrentTownName;
        if (String.IsNullOrEmpty(townName))
        {
            return characters;
        }
        int nodeId = WorldMap.TownIdByName(townName);
        if (nodeId == -1)
        {
            return characters;
        }

        WorldMapTown town = Game.wmNodeManager.GetTown(nodeId);
        CharacterHealService healService = town.CharacterHealService;
        
        PersonTownLocation tl = GetTownLocation(townName);
        if (tl == null)
        {
            return characters;
        }
        foreach (PersonTownPlace tp in tl.places)
        {
            if (!PersonExists(tp.personUID))
            {
                _logWarning("Person with UID " + tp.personUID + " does not exist");
                continue;
            }
            // People in the town's heal service get a character but are not placed on the platform
            // or returned.
            if (healService != null && healService.ContainsEntity(tp.personUID))
            {
                Person p = PersonById(tp.personUID);
                if (p != null)
                    p.SpawnCharacter();
                continue;
            }
            Character character = SpawnPersonViewOnPlatform(tp);
            if (character != null)
            {
                characters.Add(character);
            }
        }

        return characters;
    }

    /// <summary>
    /// то же что SpawnPersonViewsOnPlatforms, но только для NPC.
    /// </summary>
    public List<Character> SpawnPersonViewsOnNpcPlatform(WMNpc npc)
    {
        // Random draws made while spawning run under the NPC's dialog seed, and PopSeed restores
        // the previous seed afterwards.
        Game.random.PushSeed(npc.dialogSeed);  

        List<Character> characters = new List<Character>();
        PersonTownLocation tl = Game.personPool.GetNpcLocation(npc.uid.strGuid);

        foreach (PersonTownPlace tp in tl.places)
        {
            Character ch = SpawnPersonViewOnPlatform(tp);
            if (ch != null)
            {
                characters.Add(ch);
            }
        }
        
        Game.random.PopSeed();
        return characters;
    }
    
    /// <summary>
    /// get exists view and make it enabled or create it if it was destroyed before
    /// </summary>
    public Character SpawnPersonView(int PUID, bool withPlacement = false)
    {
        // Null when the person can't be resolved; otherwise the person's own SpawnView does the
        // work.
        Person person = PersonById(PUID);
        if (person == null)
            return null;
        return person.SpawnView(withPlacement);
    }
    
    public Character SpawnPersonViewInTrain(PersonTrainPlace trainPlace)
    {
        Person p = PersonById(trainPlace.personUID);
        // A character is spawned if missing, and null is returned if that fails.
        if(p.character == null)
            p.SpawnCharacter();
        if (p.character == null)
            return null;
        // The person is marked active and idle, faces the stored angle, and is spawned at the
        // recorded cell in the carriage from the place. A view and controller are then created,
        // and the controller is kept on the person.
        p.status = Person.EStatus.Active;
        p.character.PrimaryState = BaseState.Factory.Idle;
        p.character.Direction = MathHelper.YawToDirection(trainPlace.cellPosition.angle);
        p.character.AssignedCarriageUID = trainPlace.assignedCarriageUID;
        var carriage = Train.userTrain.GetCarriageByUID(trainPlace.spawnCarriageUID);
        Train.userTrain.SpawnCharacter(p.character, trainPlace.cellPosition.col, trainPlace.cellPosition.row, carriage);
        
        CharacterView cv;
        PersonController pctrl;        
        BaseFactory<Character, CharacterView, PersonController, CharacterContext, CharacterHolder,  Character.Factory>.Instance.CreateViewController( p.character, out cv, out pctrl);
        p.characterController = pctrl;
        return p.character;
    }
    
    public Character SpawnPersonViewOnPlatform(PersonTownPlace townPlace)
    {
		// TownPlatform places go on the market grid; every other type goes on the warehouse grid.
		Grid grid = townPlace.type == PersonTownPlace.EType.TownPlatform ? ItemManager.MarketGrid : ItemManager.WarehouseGrid;
        return SpawnPersonViewOnPlatform(grid, townPlace.cellPosition, townPlace.personUID);
    }
    public Character SpawnRandomPersonViewOnPlatform(RandomPersonTownPlace townPlace)
    {
        Grid grid = townPlace.type == RandomPersonTownPlace.EType.TownPlatform ? ItemManager.MarketGrid : ItemManager.WarehouseGrid;
        return SpawnPersonViewOnPlatform(grid, townPlace.cellPosition, townPlace.personUID);
    }

    public Character SpawnPersonViewOnPlatform(Grid grid, CellPositionContext cellPos, int personUID)
    {

        Person p = PersonById(personUID);
        if (p == null)
            return null;

        Cell cell = null;
        // The saved cell is used only if it is valid, inside the grid and not occupied by another
        // character.
        if(cellPos.IsValid && cellPos.col < grid.ColumnCount  && cellPos.row < grid.RowCount)
        { 
            cell = grid[cellPos.col, cellPos.row];
            if(cell.IsOccupiedByCharacter())
                cell = null;
        }
        
        // Otherwise a random free cell is chosen; with no free cell an error is logged and nothing
        // is spawned.
        if(cell == null)
        {
            List<Cell> free;
            OwnershipHelper.GridHaveEmptySpace(grid, out free);
            if(free == null || free.Count == 0)
            {
                _logError("Could not place person " + p.name + " (" + personUID + ") on grid " + grid.Id);
                return null;
            }
            cell = free[Game.random.Range(0, free.Count)];
        }

        Character character = SpawnPersonView(personUID);
        if (character == null)
        {
            return null;
        }

        // The character is parented to the grid and occupies the cell before it is positioned, and
        // it faces the saved angle.
        character.ParentId = grid.Id;
        cell.Occupy(character);
        character.SetPosition(cell.Position);
        character.Direction = MathHelper.YawToDirection(cellPos.angle);
        return character;
    }

	public void RemovePlace(int PUID)
	{
        Person p = PersonById(PUID);
		if(p != null)
			p.RemovePlace();
	}
	#endregion
	
	#region Regeneration
	public void RegeneratePersons(int hours)
	{
		foreach(Person person in data.personMap.Values)
		{
			// Dead people are skipped; everyone else regenerates for the elapsed hours.
			if(person.IsDead)
				continue;

			person.Regenerate(hours);
		}
	}
	#endregion
	
	#region NightOrLife & NPCTown Hooligans

    [Serializable]
	public class Options
	{
        public PersonRef hero;

        public PersonQuota unionTownQuota;
        public PersonQuota confederateTownQuota;
        
        /// <summary>
        /// The nightlife window wraps past midnight: with 21 and 6, hours 23 and 5.5 are night,
        /// while 6 and 20 are day.
        /// </summary>
        [Header("Day-or-Nightlife")]
        public int daylifeBeginHour = 09;
        public int nightlifeBeginHour = 21;
        public int nightlifeEndHour = 06;

        [Header("Mercs Rotation")]
        public OptIntParam totalPersonsInTowns = new OptIntParam(10);
        /// <summary>
        /// Days added to the current game day whenever a person is placed, replaced, moved or kept
        /// by rotation.
        /// </summary>
        public OptFloatParam personDaysToRotate = new OptFloatParam(60, 0.1f); // attention! ~Хардкод~ placepopup.cs (просмотр сроков каждого наемника в городе из-за его перевода.)
        [Range(0f,1f), Tooltip("Chance to replace person. Otherwise they move")] 
        public float replaceChance = 0.5f;
        /// <summary>
        /// Used both as the level margin above the hero beyond which no level-up happens and as the
        /// upper bound of the random level gain.
        /// </summary>
        public int levelUpMaxDeviation = 4;
    }
    /// <summary>
    /// Создание и удаление представлений Банд-лидеров для всех городов с банититорами и всех кемпов на карте 
    /// Plus random hooligans
    /// </summary>
    public void UpdateBanditsInTown()
    {
        // Runs hourly and only at a station. Bandit-organization people in the current location
        // who are not player-controlled are shown during nightlife and hidden otherwise; NPC-held
        // towns count as nightlife at every hour and use the NPC's location.
        WorldMapTown town = Game.wmNodeManager.CurrentTown;
        if (town == null || !Game.IsStation)
            return;
        string townName = town.Name;
        float dayTime = Game.timeLine.DayHour;

        // Night when the hour is at or after the start or before the end, so the window can span
        // midnight.
        bool isNightlife = (dayTime >= options.nightlifeBeginHour || dayTime < options.nightlifeEndHour);

        WMNpc myNpcowner = null;
        if (town.IsNpcTown)
        {
            myNpcowner = Game.wmNpcManager.GetNpcHoldedNode(Game.wmNodeManager.CurrentNodeId);
            isNightlife = true;
        }

        List<Person> h_team = new List<Person>();

        PersonTownLocation tl = myNpcowner != null ? GetNpcLocation(myNpcowner.uid.strGuid) : GetTownLocation(townName); 
        
        foreach (PersonTownPlace tp in tl.places)
        {
            if (!PersonExists(tp.personUID))
            {
                _logWarning("No person in PersonTownPlace for " + townName);
                continue;
            }
            Person p = PersonById(tp.personUID);
            if (p != null && (p.org.IsPartOf(Factions.Bandits)) && !p.IsPlayerControlled)
            {
                h_team.Add(p);
            }
        }
        foreach (Person element in h_team)
        {
            if (isNightlife)
                element.SpawnView(true);
            else
                element.RemoveView();
        }
    }

	#endregion NightOrLife & NPCTown Hooligans

    /// <summary>
    /// Adds one to the total hired-mercenaries statistic.
    /// </summary>
    public void HireFireAnalytics(int PUID, bool hired)
    {
        Game.statisticManager.IncrementTotalStatistic(ETotalStatKey.HiredMercs, 1);
    }

    #region ILocalized
    /// <summary>
    /// Called by the localization helper. Before Load there is no data, so it returns; after that,
    /// each person's tooltip is invalidated.
    /// </summary>
    public void LocalizationChanged()
    {
        if (data == null)
        {
            return;
        }
        foreach (Person p in data.personMap.Values)
        {
            p.InvalidateTooltip();
        }
    }
    #endregion

    /// <summary>
    /// Checks the rule that a person is homeless exactly when they have neither a town location nor
    /// a train place.
    /// </summary>
    private void DebugCheck()
    {
        foreach (var p in data.personMap.Values)
        {
            var town = p.TownLocation();
            var train = p.TrainPlace();
            if (((town == null) && (train == null)) != p.IsHomeless)
            {
                Debug.LogError("Homeless error! " + p.name);
            }
        }
    }
	#region Destroy
	/// <summary>
	/// Undoes the constructor's time-line and localization registrations and the per-group feature
	/// registrations made in Load.
	/// </summary>
	public void Destroy()
	{
        LocalizationHelper.UnregisterLocalized(this);

		Game.timeLine.UnregisterOneDayListener(this);
		Game.timeLine.UnregisterOneHourListener(this);
		Game.timeLine.UnregisterOneMinuteListener(this);
		
		List<int> values = new List<int>((int[])Enum.GetValues(typeof(Person.EGroup)));
		foreach(int p in values)
		{
			Game.featureManager.UnregisterFeatureObserver(new FeatureRef(new PersonGroupWhatKey((Person.EGroup)p)), this);
		}
	}
	#endregion

	#region Listeners
	public void OnFeatureInit(FeatureRef key, bool value)
	{
	}

	/// <summary>
	/// Any toggle of a registered group feature respawns all person views.
	/// </summary>
	public void OnFeatureToggled(FeatureRef key, bool newValue)
	{
		SpawnPersons();
	}

	public void OnMinuteUpdate(int minutes)
	{
		Update();
	}

	/// <summary>
	/// Each hour first updates bandit visibility, then regenerates people for the hours passed.
	/// </summary>
	public void OnHourUpdate(int hours)
	{
		UpdateBanditsInTown();
		RegeneratePersons(hours);
	}

	/// <summary>
	/// Rotation runs once per day tick.
	/// </summary>
	public void OnDayUpdate(int days)
	{
		RotatePersons();
	}
	#endregion
	
	#region Editor

	/// <summary>
	/// Bit mask of group flags shown by the debug panel; 0xFFFF shows every group and 0 shows none.
	/// </summary>
	int mask = 0xFFFF;
    string searchText = string.Empty;
    List<string> _townNames;

    GUIStyle bkgStyle;

    /// <summary>
    /// Grows while names are drawn and is reset to 300 each pass, so the background box uses the
    /// width measured in the previous pass.
    /// </summary>
    float bkgWidth = 1500;

    /// <summary>
    /// Builds a solid-colour texture used as the debug panel's background.
    /// </summary>
    Texture2D _makeTex(int width, int height, Color col)
    {
        Color[] pix = new Color[width * height];

        for (int i = 0; i < pix.Length; ++i)
            pix[i] = col;

        Texture2D result = new Texture2D(width, height);
        result.SetPixels(pix);
        result.Apply();

        return result;
    }
	/// <summary>
	/// Eto nujno tol'ko dlja testa sobstvennosti i dlja proverki na validnost' v editore
	/// tak chto nikakogo jumibanija zdes' ne nuzhno. Razve chto esli v editore stanet ploho.
	/// </summary>
	/// <param name="pos"></param>
	public void DrawDebugInfo(Rect pos)
	{
        // The town list is built and sorted once, so towns added to data later do not appear in
        // the panel.
        if (_townNames == null)
        {
            _townNames = new List<string>();
            foreach (var x in data.towns)
            {
                _townNames.Add(x.id);
            }
            _townNames.Sort();
        }
        
        const int szLabel = 100;
        const int thickness = 16;
        float minX = pos.x + 10;
		float minY = pos.y ;
		pos.width = szLabel;
		pos.height = thickness;
        
        Rect bkg = pos;
        bkg.width = bkgWidth;
        // One 22-pixel row per town plus 20; for example, 12 towns give 12 * 22 + 20 = 284.
        bkg.height = _townNames.Count * (20 + 2) + 20;

        if(bkgStyle == null)
        {
            bkgStyle = new GUIStyle(GUI.skin.box);
            bkgStyle.normal.background = _makeTex(8, 8, new Color(0, 0, 0, 0.8f));
        }

        GUI.Box(bkg, string.Empty, bkgStyle);

		pos.x += 10;
        pos.y += 10;

		if(GUI.Button(pos, "All"))
			mask = 0xFFFF;
		pos.y += 20 + 2;
		if(GUI.Button(pos, "None"))
			mask = 0x0;
		pos.y += 40 + 4;

		// One toggle for each group value, treating the i-th flag as the bit 1 << i.
		for(int i = 0; i < Enum.GetValues(typeof(Person.EGroup)).Length; ++i)
		{
			Person.EGroup mode = (Person.EGroup)(1 << i);
			string label = mode.ToString();
			bool val = (mask & (int)mode) != 0;
			bool newVal = GUI.Toggle(pos, val, label);
			if(newVal)
				mask = mask | (int)mode;
			else
				mask = mask & ~((int)mode);
			pos.y += 20 + 2;
		}

        pos.y += 40 + 4;
        GUI.Label(pos, "Search:");
        pos.y += 20 + 2;

        searchText = GUI.TextField(pos, searchText);

        pos.x = minX + szLabel;
		pos.y = minY;
		pos.height = 20 + 2;
		
		GUIStyle nameStyle = new GUIStyle(GUI.skin.label);
		
        bkgWidth = 300;
		foreach(string s in _townNames)
		{
			// label
			pos.x = minX + szLabel;
			pos.width = 200;
			GUI.Label(pos, s);
			// person names
			PersonTownLocation location = null;
			foreach(PersonTownLocation _ in data.towns)
			{
				if(_.id == s)
				{
					location = _;
					break;
				}
			}
			if(location == null)
				continue;
			pos.x = minX + 200;
			foreach(PersonTownPlace person_ in location.places)
			{
				Person person = PersonById(person_.personUID);
                // A person is shown only if their group shares a bit with the mask and, when
                // search text is set, their name contains it (the match is case-sensitive).
                if (person == null || ((int)person.group & mask) == 0)
				{
					continue;
				}
                else if(!String.IsNullOrEmpty(searchText) && !person.name.Contains(searchText))
                {
                    continue;
                }
                else
				{
					nameStyle.normal.textColor = person.Color;
                    // Each name takes its measured width plus 16 pixels, and the widest row sets
                    // the background width for the next pass.
                    pos.width = nameStyle.CalcSize(new GUIContent(person.name)).x + 16;
					GUI.Label(pos, person.name, nameStyle);
					pos.x += pos.width;
                    if (pos.x - minX > bkgWidth)
                        bkgWidth = pos.x - minX;
                }
			}
			pos.y += 20 + 2;
		}
	}
	#endregion Editor
	#region Roatation
    /// <summary>
    /// Describes one rotation candidate: the person, their location and place, and, for camps, the
    /// NPC and its context found by Quota.
    /// </summary>
    private class PersonLoc
    {
        public Person person;
        public PersonTownLocation location;
        public PersonTownPlace place;
        public WMNpcContext npcContext;
        public WMNpc npc;

        
        /// <summary>
        /// NPC locations take the quota from the NPC's context and store the NPC for
        /// _R_ReplacePerson; town locations use the union or confederate quota from options,
        /// depending on the government. Any lookup failure logs an error and returns null.
        /// </summary>
        public PersonQuota Quota()
        {
            if (location.isNpc)
            {
                npc = Game.wmNpcManager.GetNpcByGuid(location.id);
                if (npc == null)
                {
                    Debug.LogError("<color=magenta>Rotation</color>: Could not find NPC " + location.id); return null;
                }
                npcContext = Game.wmNpcManager.GetNpcContext(npc);
                if (npcContext == null)
                {
                    Debug.LogError("<color=magenta>Rotation</color>: Could not find NPC Context " + npc.sguid);  return null;
                }
                return new PersonQuota(npcContext.personQuota);
            }
            else
            {
                WorldMapTown town = Game.wmNodeManager.GetTown(location.id);
                if (town == null)
                {
                    Debug.LogError("<color=magenta>Rotation</color>: Could not find town " + location.id); return null;
                }
                return new PersonQuota(town.government.IsPartOf(Factions.Unions) ? PersonPool.options.unionTownQuota : PersonPool.options.confederateTownQuota);
            }
        }
    }
    /// <summary>
    /// Camps are rotated before towns on each day tick.
    /// </summary>
    void RotatePersons()
    {
        _R_RotatePersonsInCamps();
        _R_RotatePersonsInTowns();
    }
    /// <summary>
    /// Eligible people are those not generated, not player-controlled, not teammates, with a
    /// non-zero rotation day and a Mercenary or Trader flag. Those whose rotation day has arrived
    /// are replaced; camps have no population target.
    /// </summary>
    void _R_RotatePersonsInCamps() //mercs in camps
    {
        float day = Game.timeLine.GameDays;
        int count = 0;
        List<PersonLoc> rotate = new List<PersonLoc>();
        foreach (PersonTownLocation loc in data.npcs)
        {
            foreach (PersonTownPlace p in loc.places)
            {
                Person person = PersonById(p.personUID);
                if (person == null)
                {
                    _logWarning("<color=magenta>Rotation</color>: Could not find person with id " + p.personUID + " in " + loc.id);
                    continue;
                }
                if (person.IsGenerated || person.IsPlayerControlled || person.IsTeammate || MathHelper.IsZero(person.rotationDay) ||
                    (person.group & (Person.EGroup.Mercenary | Person.EGroup.Trader)) == 0)
                    continue;
                count++;
                // A rotation day still in the future counts toward the total but does not rotate
                // yet.
                if (person.rotationDay > day)
                    continue;
                rotate.Add(new PersonLoc() { location = loc, place = p, person = person });
            }
        }
        _log("<color=magenta>Rotation</color>: current in-camp person count " + count);

        foreach (var person in rotate)
        {
            _R_ReplacePerson(person);
        }
    }

    /// <summary>
    /// Counts every eligible town person, then handles those due. While the count is above target,
    /// a due person is removed outright; after that, due people are replaced or moved. Any
    /// shortfall is then filled from homeless people. For example, target 10 with 12 counted and 3
    /// due: two are removed, and the third is replaced or moved.
    /// </summary>
    void _R_RotatePersonsInTowns() //mercs in towns rotation
    {
        int target = options.totalPersonsInTowns.Value;
        float day = Game.timeLine.GameDays;
        int count = 0;
        List<PersonLoc> rotate = new List<PersonLoc>();
        foreach (PersonTownLocation loc in data.towns)
        {
            foreach (PersonTownPlace p in loc.places)
            {
                Person person = PersonById(p.personUID);
                if (person == null)
                {
                    _logWarning("<color=magenta>Rotation</color>: Could not find person with id " + p.personUID + " in " + loc.id);
                    continue;
                }
                if (person.IsGenerated || person.IsPlayerControlled || person.IsTeammate || MathHelper.IsZero(person.rotationDay) ||
                    (person.group & (Person.EGroup.Mercenary | Person.EGroup.Trader)) == 0)
                    continue;
                count++;
                if (person.rotationDay > day)
                    continue;
                rotate.Add(new PersonLoc(){ location = loc, place = p, person = person });
            }
        }
        _log("<color=magenta>Rotation</color>: current in-town person count " + count + ", target count " + target);

        foreach (var person in rotate)
        {
            // The count drops with each removal, so only the surplus is removed.
            if (count > target)
            {
                Person p = person.person;
                _logWarning("<color=magenta>Rotation</color>: Person " + p.name + " (" +  p.UID + ") removed due to an overpopulation");
                p.RemoveCharacter();
                p.RemovePlace();
                count--;
            }
            else
            {
                bool replace = Game.random.Value < options.replaceChance;

                if (replace)
                    _R_ReplacePerson(person);
                else
                    _R_MovePerson(person);
            }
        }

        // For example, 7 counted against a target of 10 settles 3 more people.
        int addCount = target - count;
        if (addCount > 0)
        {
            _R_SettlePersonsAmongTowns(addCount);
        }
    }
    // only person groups and factions are considered
    public List<PersonRef> GetPersonsByQuota(PersonQuota quota)
	{
        // Picks up to probsCount people and gives up after 10 passes in total. Candidates are
        // homeless, alive, not generated, with a positive rotation day, carrying all of the
        // group's flags and belonging to its faction. A person already picked stays eligible on
        // later passes.
        int pcount = quota.probsCount.Value;
        var result = new List<PersonRef>();
        int fail = 10;
        while (pcount > 0 && fail-- > 0)
        {
            var group = quota.GetRandom();
            if (group != null && group.flags != Person.EGroup.None)
            {
                List<Person> possible = new List<Person>();
                foreach (Person p in data.personMap.Values)
                {
                    bool allowAll = false;
                    if (p.IsHomeless && !p.IsDead && !p.IsGenerated && p.rotationDay > 0)
                    {
                        if (group.flags == Person.EGroup.None || (p.group & group.flags) == group.flags)
                        {
                            if (p.org.IsPartOf(group.faction) || allowAll)
                            {
                                possible.Add(p);

                            }
                        }
                    }
                }
                if (possible.Count != 0)
                {
                    Person np = possible[Game.random.Range(0, possible.Count)];
                    result.Add(new PersonRef(np));
                    pcount--;
                }
            }

        }
        return result;
	}
	void _R_SettlePersonsAmongTowns(int addCount)
	{
        // distribution isn't flexible at all
        _log("<color=magenta>Rotation</color>: Adding " + addCount + " persons");
        
        while (addCount > 0)
        {
            --addCount;
            var towns = Game.wmNodeManager.TownIds;
            // Each added person goes to a randomly chosen town, using that town's quota limited to
            // one pick.
            WorldMapTown town = Game.wmNodeManager.GetTown(towns[Game.random.Range(0, towns.Count)]);
            PersonQuota quota = new PersonQuota(town.government.IsPartOf(Factions.Unions) ? options.unionTownQuota : options.confederateTownQuota);
            quota.probsCount.SetToOne();
            
            // A failed pick uses up that slot anyway; it is not tried again.
            List<PersonRef> result = GetPersonsByQuota(quota);
            if (result.Count == 0)
            {
                _logWarning("<color=magenta>Rotation</color>: No person found to add to the game");
                continue;
            }
            Person person = PersonByRef(result[0]);
            // The new person's rotation clock starts now, and their view is spawned if the player
            // is at that town's station.
            person.rotationDay = Game.timeLine.GameDays + options.personDaysToRotate.Value;
            PersonTownLocation loc = GetTownLocation(town.Name);
            loc.CreatePlace(result[0]);
            if (Game.player.CurrentTownName == loc.id && Game.IsStation)
            {
                person.SpawnView(true);
            }
            _log("<color=magenta>Rotation</color>: person " + person.name + " put to " + loc.id);

        }

	}

    /// <summary>
    /// Swaps a due person for a homeless match from the location's quota. If there is no match, the
    /// person stays: their rotation is pushed back a full period and they may level up.
    /// </summary>
    void _R_ReplacePerson(PersonLoc plc)
	{
		Person exPerson = plc.person;
		PersonQuota quota = plc.Quota();
		
        if (quota == null)
            return;

		// Limits the quota to one pick, since only one replacement is needed.
		quota.probsCount.SetToOne();

        List<PersonRef> result = GetPersonsByQuota(quota);

        if (result.Count == 0)
        {
            _logWarning("<color=magenta>Rotation</color>: No replacement found for " + exPerson.name + " (" + exPerson.UID + "), person just stays until next rotation");
            exPerson.rotationDay = Game.timeLine.GameDays + options.personDaysToRotate.Value;
            _R_LevelUpPersonIfNeeded(exPerson);
            return;
        }

        Person newPerson = PersonByRef(result[0]);
        newPerson.rotationDay = Game.timeLine.GameDays + options.personDaysToRotate.Value;
        _R_LevelUpPersonIfNeeded(newPerson);

		exPerson.RemoveCharacter();
        
        // The existing place record is handed to the newcomer, who stops being homeless, before
        // the old person's place removal runs.
        plc.place.personUID = newPerson.UID;
        SetHomeless(newPerson.UID, false);
        
		exPerson.RemovePlace();

        WMNpc npcowner = Game.wmNpcManager.GetNpcHoldedNode(Game.player.CurrentNodeId);
        if (Game.IsStation)
        {
            // The newcomer's view is spawned when the player is at a station that is either the
            // camp's NPC-held node or the same town.
            if ((plc.npc != null && npcowner == plc.npc) || Game.player.CurrentTownName == plc.location.id)
            {
                newPerson.SpawnView(true);
            }
        }
        _log("<color=magenta>Rotation</color>: Person " + exPerson.name + " replaced with " + newPerson.name + " in " + plc.location.id);
    
	}

    /// <summary>
    /// Moves a due person to a random enabled town within radius 1 of their current town and
    /// restarts their rotation clock. If no town qualifies, the person stays with the old rotation
    /// day and is due again on the next day tick.
    /// </summary>
    void _R_MovePerson(PersonLoc plc)
    {
        
        int curTownId = WorldMap.TownIdByName(plc.location.id);
        if (curTownId == -1)
        {
            _logWarning("<color=magenta>Rotation</color>: Cannot move person from unknown town " + plc.location.id);
            return;
        }
        _R_LevelUpPersonIfNeeded(plc.person);

        // The neighbour list is shuffled so the first enabled town is a random choice.
        var towns = Game.wmNodeManager.TownsByRadius(curTownId, 1, 1);
        towns.Randomize();

        foreach (var option in towns)
        {
            WorldMapTown town = Game.wmNodeManager.GetTown(option);
            // Missing or disabled towns are skipped.
            if (town == null || !town.IsEnabled)
                continue;
            Person p = plc.person;
            p.rotationDay = Game.timeLine.GameDays + options.personDaysToRotate.Value;
            p.RemovePlace();
            PersonTownLocation loc = GetTownLocation(town.Name);
            loc.CreatePlace(new PersonRef(p));
            if (Game.player.CurrentTownName == loc.id && Game.IsStation)
            {
                p.SpawnView(true);
            }
            
            _log("<color=magenta>Rotation</color>: person " + p.name + " moved from " + plc.location.id + " to " + loc.id);
            return;
        }
        _logWarning("<color=magenta>Rotation</color>: Could not move person " + plc.person.name + " from " + plc.location.id);

	}

    void _R_LevelUpPersonIfNeeded(Person p)
	{

        // Levels up only people at most levelUpMaxDeviation above the hero. With hero level 5 and
        // deviation 4, level 10 is skipped and level 9 gains Range(1, 4) levels.
        if (p.Level > Hero().Level + options.levelUpMaxDeviation)
            return;
        int lvlincr = Game.random.Range(1, options.levelUpMaxDeviation);
        int toLevel = p.Level + lvlincr;
        // True when the person had no character beforehand, in which case the character spawned
        // here for Develop is removed at the end.
        bool pHasCharacter = p.character == null;
        p.SpawnCharacter();
        p.character.Develop(toLevel);
        // Evaluated left to right, Level * randomRate / 5 * 5 rounds down to a multiple of 5: for
        // example, level 7 with a rate of 13 gives 91 / 5 * 5 = 90, added to the base price.
        float cost = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.mercBasePrice.Value + p.Level * (int)Game.random.Range(BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.mercPricePerLevel.x, BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.mercPricePerLevel.y) / 5 * 5;
        p.priceForHire = cost;
        if (pHasCharacter)
            p.RemoveCharacter();
        _log("<color=magenta>Rotation</color>: person " + p.name + " developed to level " + toLevel);
	}
	#endregion Rotation
}
