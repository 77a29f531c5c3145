/*
 * Holds the serializable state of the person pool: every instantiated Person keyed by UID, UID
 * sets for team, player control and homelessness, the train, town and NPC placements, and caches
 * that fix random town, area and person choices. The initial-data constructor builds this state
 * from a PersonPoolInitialDataHolder in a fixed order. Every prefab UID starts homeless. Train
 * persons, town persons and usable town placements then clear that flag, and random ids are
 * resolved into the caches before placements read them. Persons are instantiated last, so
 * lastCharacterUID ends at the highest prefab UID. The copy constructor gives the new instance its
 * own top-level collections, and the remaining methods look up or create locations and edit the
 * homeless set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class PersonPoolData
{
    /// <summary>
    /// Instantiated persons by UID; InstantiatePerson adds each entry, and Dictionary.Add throws if
    /// the same UID is added twice.
    /// </summary>
    public Dictionary<int, Person> personMap;
    /// <summary>
    /// Team UIDs; the initial-data constructor adds every train person here and to controlled.
    /// </summary>
    public HashSet<int> team;
    public HashSet<int> controlled;
    public HashSet<int> homeless; // homeless persons
    public PersonTrainLocation train;
    /// <summary>
    /// Town locations matched by their id string; GetTownLocation finds an existing one or appends
    /// a new one.
    /// </summary>
    public PersonTownLocationFList towns;
    /// <summary>
    /// Locations of NPCs on the map, matched by NPC guid and created with isNpc set.
    /// </summary>
    public PersonTownLocationFList npcs;
    /// <summary>
    /// Highest UID handed out so far; GetNextCharacterUID bumps it before returning it.
    /// </summary>
    public int lastCharacterUID;
    public PersonRef fraClerc;
    /// <summary>
    /// Random town id to the town name it resolved to, so a '#id' town reference in placements maps
    /// to the same town on every lookup.
    /// </summary>
    public Dictionary<string, string> randomTownNameCache;
    public Dictionary<string, string> randomAreaNameCache;
    /// <summary>
    /// Random person string id to the person UID that RandomPerson chose.
    /// </summary>
    public Dictionary<string, int> randomPersonUIDCache;
    /// <summary>
    /// Random person numericId, which is negative, to the chosen person UID; placements put that
    /// negative value where a real UID would go.
    /// </summary>
    public Dictionary<int, int> randomPersonUIDCache2;

    public PersonPoolData()
    {
        _init();
    }

    public PersonPoolData(PersonPoolData other)
    {
        // The Dictionary copy constructor copies the entries, so the map is separate but the
        // Person objects are shared with other.
        personMap = new Dictionary<int, Person>(other.personMap);
        lastCharacterUID = other.lastCharacterUID;
        team = new HashSet<int>(other.team);
        controlled = new HashSet<int>(other.controlled);
        homeless = new HashSet<int>(other.homeless);
        // The new PersonTrainLocation gets its own list, holding the same PersonTrainPlace objects
        // as other.
        train = new PersonTrainLocation(other.train);
        towns = other.towns.Clone();
        npcs = other.npcs.Clone();
        randomTownNameCache = new Dictionary<string, string>(other.randomTownNameCache);
        randomAreaNameCache = new Dictionary<string, string>(other.randomAreaNameCache);
        randomPersonUIDCache = new Dictionary<string, int>(other.randomPersonUIDCache);
        randomPersonUIDCache2 = new Dictionary<int, int>(other.randomPersonUIDCache2);
        fraClerc = new PersonRef(other.fraClerc);
    }

    public PersonPoolData(PersonPoolInitialDataHolder ppidh)
    {
        _init();
        // Collects each prefab UID once; the HashSet drops repeated UIDs, so InstantiatePerson
        // runs once per UID and personMap.Add can't see a duplicate.
        HashSet<int> globalPersonUids = new HashSet<int>();
        foreach (PHolder ph in ppidh.personPrefabs)
        {
            globalPersonUids.Add(ph.person.UID);
            // Every prefab starts homeless; the loops below clear the flag for persons that
            // receive a place.
            homeless.Add(ph.person.UID);
        }
        foreach (PersonTrainPlace trainPlace in ppidh.trainPersons)
        {
            // Passing false keeps AddPlace from calling Game.personPool.SetHomeless; this
            // instance's homeless set is updated on the next line instead.
            train.AddPlace(trainPlace, false);
            homeless.Remove(trainPlace.personUID);
            team.Add(trainPlace.personUID);
            controlled.Add(trainPlace.personUID);
        }
        foreach (PersonTownLocation townLocation in ppidh.townPersons)
        {
            towns.Add(townLocation);
            foreach (PersonTownPlace townPlace in townLocation.places)
            {
                homeless.Remove(townPlace.personUID);
            }
        }
        // A repeated random town id is logged and skipped, so the first entry with that id wins;
        // default-constructed RandomTown objects all share the id RT0.
        foreach (RandomTown rt in ppidh.randomTowns)
        {
            if (randomTownNameCache.ContainsKey(rt.id))
            {
                UnityEngine.Debug.LogError("PP: Initialization failed - random town id duplicated: " + rt.id);
                continue;
            }
            randomTownNameCache.Add(rt.id, rt.TownName);
        }
        foreach (RandomArea ra in ppidh.randomAreas)
        {
            if (randomAreaNameCache.ContainsKey(ra.id))
            {
                UnityEngine.Debug.LogError("PP: Initialization failed - random area id duplicated: " + ra.id);
                continue;
            }
            randomAreaNameCache.Add(ra.id, ra.AreaName);
        }
        // Reading rp.personUID makes the RandomPerson pick and fix its random person, so later
        // reads of the same object, including the second pass below, return the same UID.
        foreach (RandomPerson rp in ppidh.randomPersons)
        {
            if (randomPersonUIDCache.ContainsKey(rp.id))
            {
                UnityEngine.Debug.LogError("PP: Initialization failed - random person id duplicated: " + rp.id);
                continue;
            }
            randomPersonUIDCache.Add(rp.id, rp.personUID);
        }
        // This pass fills the numeric cache keyed by numericId; if several entries share a
        // numericId, the first one's UID is kept.
        foreach (RandomPerson rp in ppidh.randomPersons)
        {
            if (!randomPersonUIDCache.ContainsKey(rp.id))
            {
                randomPersonUIDCache.Add(rp.id, rp.personUID);
            }
            if (!randomPersonUIDCache2.ContainsKey(rp.numericId))
            {
                randomPersonUIDCache2.Add(rp.numericId, rp.personUID);
            }
        }
        foreach (TownPlacement townPlacement in ppidh.placements)
        {
            // Placements whose gameUsage reports CanBeUsed as false are ignored entirely.
            if (!townPlacement.gameUsage.CanBeUsed)
            {
                continue;
            }
            string townName = townPlacement.town.townName;
            // A name such as '#RT3' points to a random town: the text after '#' is the cache key,
            // and the cached resolved name replaces it.
            if (townName.StartsWith("#"))
            {
                string cacheKey = townName.Substring(1);
                if (!randomTownNameCache.ContainsKey(cacheKey))
                {
                    UnityEngine.Debug.LogError("PP: Initialization failed - unknown random town id " + townName);
                    continue;
                }
                townName = randomTownNameCache[cacheKey];
            }
            // Finds or creates the location, so several placements for one town merge into a
            // single location.
            PersonTownLocation tl = GetTownLocation(townName);
            foreach (PersonTownPlace tp in townPlacement.places)
            {
                int personUid = tp.personUID;
                // A negative UID is a random person numericId; for example -3 is looked up in
                // randomPersonUIDCache2 and replaced by whichever UID that RandomPerson chose.
                if (personUid < 0)
                {
                    if (!randomPersonUIDCache2.ContainsKey(personUid))
                    {
                        UnityEngine.Debug.LogError("PP: Initialization failed - unknown random person group id " + personUid);
                        continue;
                    }
                    personUid = randomPersonUIDCache2[personUid];
                }
                // A new place is built so the resolved UID is stored without altering the
                // placement's own place object.
                PersonTownPlace realTp = new PersonTownPlace { type = tp.type, cellPosition = tp.cellPosition, personUID = personUid };
                // No timed-view refresh and no SetHomeless call through Game.personPool; the
                // homeless set is updated directly on the next line.
                tl.AddPlace(realTp, false, false);
                homeless.Remove(personUid);
            }
        }

        // Starting at -1 lets InstantiatePerson raise it to the largest prefab UID; with UIDs 3,
        // 12 and 7 it ends at 12.
        lastCharacterUID = -1;
        foreach (int personUID in globalPersonUids)
        {
            // A UID with no matching prefab is logged and left out of personMap.
            if (!InstantiatePerson(ppidh, personUID))
            {
                UnityEngine.Debug.LogError("PP: Person with UID " + personUID + " not found in initial data prefab");
            }
        }
        UnityEngine.Debug.Log("PP: " + globalPersonUids.Count + " persons instantiated");
        UnityEngine.Debug.Log("PP: " + randomTownNameCache.Count + " random towns mapped");
        UnityEngine.Debug.Log("PP: " + randomPersonUIDCache2.Count + " random persons mapped");
    }

    /// <summary>
    /// Fills every field with an empty collection, a zero lastCharacterUID and a default PersonRef.
    /// </summary>
    private void _init()
    {
        personMap = new Dictionary<int, Person>();
        lastCharacterUID = 0;
        team = new HashSet<int>();
        controlled = new HashSet<int>();
        homeless = new HashSet<int>();
        train = new PersonTrainLocation();
        towns = new PersonTownLocationFList();
        npcs = new PersonTownLocationFList();
        randomTownNameCache = new Dictionary<string, string>();
        randomAreaNameCache = new Dictionary<string, string>();
        randomPersonUIDCache = new Dictionary<string, int>();
        randomPersonUIDCache2 = new Dictionary<int, int>();
        fraClerc = new PersonRef();
    }

    /// <summary>
    /// Copies the prefab through PersonByUID, registers the copy, raises lastCharacterUID if needed
    /// and seeds it; returns false when no prefab has the UID.
    /// </summary>
    public bool InstantiatePerson(PersonPoolInitialDataHolder ppidh, int pid)
    {
        Person p = ppidh.PersonByUID(pid);
        if (p == null)
        {
            return false;
        }
        personMap.Add(pid, p);
        if (pid > lastCharacterUID)
        {
            lastCharacterUID = pid;
        }
        // Each instantiated person gets a freshly drawn perk seed.
        p.modifier.perkSeed = Game.random.Range(0, Int32.MaxValue);
        // The store seed is drawn only when the store is active and its seed is still 0, so a
        // nonzero seed set in the prefab is kept.
        if (p.modifier.storeData != null && p.modifier.storeData.IsActive && p.modifier.storeData.seed == 0)
        {
            p.modifier.storeData.seed = Game.random.Range(0, Int32.MaxValue);
        }
        return true;
    }

    /// <summary>
    /// Builds a new set from the train on every read; changing the returned set doesn't change the
    /// train.
    /// </summary>
    public HashSet<int> entrained
    {
        get { return train.PersonIds; }
    }

    /// <summary>
    /// Pre-increment bumps the value and then returns it. For example, when
    /// lastCharacterUID is 57 the call returns 58 and leaves 58. After the initial-data constructor
    /// lastCharacterUID is the highest existing prefab UID.
    /// </summary>
    public int GetNextCharacterUID()
    {
        return ++lastCharacterUID;
    }

    /// <summary>
    /// Linear search by id; on a miss a new location with that name is appended, so later calls
    /// with the same name return that same instance.
    /// </summary>
    public PersonTownLocation GetTownLocation(string townName)
    {
        PersonTownLocation tl = null;
        foreach (PersonTownLocation loc in towns)
        {
            if (loc.id == townName)
            {
                tl = loc;
                break;
            }
        }
        if (tl == null)
        {
            tl = new PersonTownLocation(townName);
            towns.Add(tl);
        }
        return tl;
    }

    /// <summary>
    /// Create location for NPCs on the map (WMNpc)
    /// </summary>
    /// <param name="npcGuid">WMNpc's guid</param>
    /// <returns>New or existing PersonTownLocation for holded node</returns>
    public PersonTownLocation GetNpcLocation(string npcGuid)
    {
        PersonTownLocation location = null;
        foreach (PersonTownLocation loc in npcs)
        {
            if (loc.id == npcGuid)
            {
                location = loc;
                break;
            }
        }
        if (location == null)
        {
            location = new PersonTownLocation(npcGuid, true);
            npcs.Add(location);
        }
        return location;
    }

    /// <summary>
    /// Persons placed at the removed location are marked homeless. Only the first matching location
    /// is removed, and an unknown guid leaves everything unchanged.
    /// </summary>
    public void RemoveNpcLocation(string npcGuid)
    {
        foreach (PersonTownLocation loc in npcs)
        {
            if (loc.id == npcGuid)
            {
                foreach (PersonTownPlace place in loc.places)
                {
                    homeless.Add(place.personUID);
                }
                npcs.Remove(loc);
                break;
            }
        }
    }

    /// <summary>
    /// Get persons with specified special flags
    /// </summary>
    /// <param name="groupFlags">Special person's flags to filter</param>
    public List<Person> PersonsOfGroup(Person.EGroup groupFlags)
    {
        List<Person> rList = new List<Person>();
        foreach (Person p in personMap.Values)
        {
            // A person matches if any requested flag is set, so a mask of two groups returns
            // members of either; a zero mask matches no one.
            if ((p.@group & groupFlags) != 0) rList.Add(p);
        }
        return rList;
    }

    /// <summary>
    /// Adding or removing a UID that is already in the requested state changes nothing.
    /// </summary>
    public void SetHomeless(int UID, bool on)
    {
        if (on)
        {
            homeless.Add(UID);
        }
        else
        {
            homeless.Remove(UID);
        }
    }

    public bool IsHomeless(int UID)
    {
        return homeless.Contains(UID);
    }
}
