/*
 * Holds the game's organizations, loaded from a resource prefab whose OrganizationsHolder also
 * supplies the shared Options, keyed by id with disabled entries left out. A lookup on an empty
 * map reloads it, and OrganizationRef resolves its id through Game.orgManager, so bound references
 * read and write the live organization. Once a day the manager moves attitudes of person id 0
 * toward zero; once an hour it compares them with the wanted threshold and keeps one announcement
 * per wanted organization name. Save data holds modifier snapshots plus wanted names and
 * announcements in two index-matched lists.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class OrganizationManager : IAnnouncer, ITimeHourUpdateable, ITimeDayUpdateable
{
    /// <summary>
    /// Tuning values read from the prefab; the MinMaxRange fields are attitude bands within -1 to
    /// 1.
    /// </summary>
    [Serializable]
    public class Options
    {
        [Serializable]
        public class AttitudeStripe
        {
            public string id;
            public float limit;
        }

        public AttitudeStripe[] stripes;

        public OptFloatParam attitudeEqualizePerDay = new OptFloatParam
        {
            baseValue = 0.005f,
            deviation = 0,
            perLevelProgress = 0,
            roundTo = 0
        };

        public OptFloatParam afterJailAttitude = new OptFloatParam(-0.69f,0,0);

        [MinMaxRange(-1, 1)] public MinMaxRange wantedRange;
        [MinMaxRange(-1, 1)] public MinMaxRange auctionAccess = new MinMaxRange(0.4f, 1f);
        [MinMaxRange(-1, 1)] public MinMaxRange bankLoan = new MinMaxRange(0.2f, 1f);
        [MinMaxRange(-1, 1)] public MinMaxRange bankDeposit = new MinMaxRange(-0.7f, 1f);
        [MinMaxRange(-1, 1)] public MinMaxRange canLeaveAggroNPC = new MinMaxRange(0.7f, 1f);
        [MinMaxRange(-1, 1)] public MinMaxRange canPayoffAggroNPC = new MinMaxRange(-0.4f, 0.7f);
        [MinMaxRange(-1, 1)] public MinMaxRange canVisitPeacefulNPC = new MinMaxRange(-0.4f, 0.7f);
        [MinMaxRange(-1, 1)] public MinMaxRange canLeavePeacefulNPC = new MinMaxRange(0.7f, 1f);
        [MinMaxRange(-1, 1)] public MinMaxRange ArmyNPCWantedCheck = new MinMaxRange(-0.4f, 0.9f);
        [MinMaxRange(-1, 1)] public MinMaxRange ArmyNPCSmuggleCheck = new MinMaxRange(-0.4f, 0.7f);
    }

    private const string organizationsPrefab = "Database/System/Organizations";
    /// <summary>
    /// Replaced by the prefab's options on every PrefabOrganizations call, so these field defaults
    /// apply only until the first load.
    /// </summary>
    public static Options options = new Options();

    private readonly Dictionary<int, Organization> _organizationMap = new Dictionary<int, Organization>();
    private Dictionary<string, AnnouncementRef> _wantedAnnoMap = new Dictionary<string, AnnouncementRef>();

    /// <summary>
    /// Instantiates the prefab, reads its holder, then destroys the instance at once; the returned
    /// list is the holder's own list. It returns null and logs an error when the prefab cannot be
    /// loaded or instantiated, or has no holder.
    /// </summary>
    public static List<Organization> PrefabOrganizations()
    {
        var goPrefab = Preloader.LoadGameObject(organizationsPrefab, false);
        if (goPrefab == null) {
            Debug.LogError("Can't load organizations prefab: " + organizationsPrefab);
            return null;
        }

        var go = UnityEngine.Object.Instantiate(goPrefab);
        if (go == null) {
            Debug.LogError("Can't instantiate prefab: " + organizationsPrefab);
            return null;
        }

        var holder = go.GetComponent<OrganizationsHolder>();
        if (holder == null) {
            Debug.LogError("Invalid organizations prefab: " + organizationsPrefab);
            return null;
        }

        options = holder.options;
        UnityEngine.Object.DestroyImmediate(go);
        return holder.organizations;
    }

    public OrganizationManager()
    {
        Reset();

        if (Game.timeLine != null)
        {
            Game.timeLine.RegisterOneDayListener(this);
            Game.timeLine.RegisterOneHourListener(this);
        }

        if (Game.announcementManager != null)
        {
            Game.announcementManager.RegisterAnnouncer(this);
        }
    }

    public void Destroy()
    {
        if (Game.timeLine != null)
        {
            Game.timeLine.UnregisterOneDayListener(this);
            Game.timeLine.UnregisterOneHourListener(this);
        }

        if (Game.announcementManager != null)
        {
            Game.announcementManager.UnregisterAnnouncer(this);
        }
    }

    public void Reset()
    {
        _organizationMap.Clear();

        // Each call loads the prefab again, so every organization is rebuilt from its prefab
        // values and earlier attitude changes are discarded.
        var organizations = PrefabOrganizations();
        foreach (var org in organizations)
        {
            if (!org.enabled)
                continue;

            // Assignment by indexer: a later enabled entry with the same id replaces an earlier
            // one.
            _organizationMap[org.id] = org;
        }

        // Wanted state is cleared too; Load refills it from save data.
        _wantedAnnoMap.Clear();
    }

    [Serializable]
    public class Data
    {
        public List<OrganizationModifiersContext> modifiers = new List<OrganizationModifiersContext>();
        public List<string> wantedInTowns = new List<string>();
        public List<AnnouncementRef> wantedAnnouncements = new List<AnnouncementRef>();
    }

    /// <summary>
    /// Builds a new-game save from fresh prefab values: one modifier snapshot per enabled
    /// organization and no wanted entries.
    /// </summary>
    public static Data GetInitData()
    {
        var result = new Data();

        var organizations = PrefabOrganizations();
        foreach (var org in organizations)
        {
            if (!org.enabled)
                continue;

            result.modifiers.Add(org.GetModifiersContext());
        }

        return result;
    }

    public void Load(Data data)
    {
        // Reset comes first, so organizations absent from the save keep their prefab state.
        Reset();

        if (data == null)
            return;

        foreach (var modifiersItem in data.modifiers)
        {
            // Snapshots whose id no longer matches an organization are skipped, with OrgById
            // logging a warning.
            var org = OrgById(modifiersItem.id);
            if (org != null)
            {
                org.ApplyModifiers(modifiersItem);
            }
        }

        // The two lists are index-matched, as GetSaveData writes them; a repeated town name makes
        // Add throw.
        for (int i = 0; i < data.wantedInTowns.Count; i++)
        {
            var locationName = data.wantedInTowns[i];
            var anno = data.wantedAnnouncements[i];
            _wantedAnnoMap.Add(locationName, new AnnouncementRef(anno));
        }
    }

    public Data GetSaveData()
    {
        var saveData = new Data();

        foreach (var org in _organizationMap.Values)
        {
            OrganizationModifiersContext modifiers = org.GetModifiersContext();
            saveData.modifiers.Add(modifiers);
        }

        // Key and value are appended together, so index i of both lists describes the same entry.
        foreach (var pair in _wantedAnnoMap)
        {
            saveData.wantedInTowns.Add(pair.Key);
            saveData.wantedAnnouncements.Add(pair.Value);
        }

        return saveData;
    }

    public List<Organization> Organizations()
    {
        // Reloads lazily when the map is empty; the result is a new list, so callers can change it
        // without touching the map.
        if (_organizationMap.Count == 0)
        {
            Reset();
        }

        var result = new List<Organization>(_organizationMap.Values);
        return result;
    }

    public Organization OrgById(int oid)
    {
        if (_organizationMap.Count == 0)
        {
            Reset();
        }

        // -1 and AnyOrgId never resolve to a single organization.
        if (oid == -1 || oid==Organization.AnyOrgId)
        {
            return null;
        }

        // CurrentTownId resolves by name: the current town's Name goes through OrgByName, and with
        // no current town the result is null.
        if (oid == Organization.CurrentTownId)
        {
            var town = Game.wmNodeManager.CurrentTown;
            if (town == null)
                return null;

            return OrgByName(town.Name);
        }

        if (_organizationMap.ContainsKey(oid))
        {
            return _organizationMap[oid];
        }

        Debug.LogWarning("[OM] Could not find organization with id " + oid);
        return null;
    }

    public Organization OrgByName(string name)
    {
        if (_organizationMap.Count == 0)
        {
            Reset();
        }

        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        // Case-insensitive substring match that returns the first hit in map order: a query of
        // "s." matches whichever of "U.S." or "C.S." is enumerated first.
        string lowerName = name.ToLower();

        foreach (var org in _organizationMap.Values)
        {
            string d = org.name.ToLower();
            if (d.Contains(lowerName))
            {
                return org;
            }
        }

        return null;
    }

    /// <summary>
    /// Drops the person's attitude entry from every organization.
    /// </summary>
    public void OnPersonDestroyed(int personUID)
    {
        foreach (var org in _organizationMap.Values)
        {
            if (org.attitudes.ContainsKey(personUID))
            {
                org.attitudes.Remove(personUID);
            }
        }
    }

    /// <summary>
    /// Moves each organization's attitude for personUID toward zero by the per-day equalize value
    /// times afterDays, stopping at zero instead of crossing it. With a per-day value of 0.005 over
    /// two days, 0.3 becomes 0.29, while -0.004 would reach 0.006, whose sign differs, so it is set
    /// to 0.
    /// </summary>
    private void _updateOrgsAttitude(float afterDays, int personUID = 0)
    {
        var deltaAtt = options.attitudeEqualizePerDay.Value * afterDays;
        foreach (var pair in _organizationMap)
        {
            var oldAt = pair.Value.Attitude(personUID);

            // Attitudes already within 0.0001 of zero are left as they are.
            if (Math.Abs(oldAt) <= 0.0001f)
                continue;

            var sign = Mathf.Sign(oldAt);
            oldAt -= sign * deltaAtt;
            if (Math.Abs(Mathf.Sign(oldAt) - sign) > 0.0001f)
            {
                pair.Value.SetAttitude(0.0f, personUID, false);
            }
            else
            {
                pair.Value.SetAttitude(oldAt, personUID, false);
            }
        }
    }

    /// <summary>
    /// Runs for person id 0: an organization counts as wanted when that attitude is below
    /// wantedRange.max and its head is the Unions or Confederates faction, and its Name becomes the
    /// key in _wantedAnnoMap.
    /// </summary>
    private void _checkTownsAttitude()
    {
        var wantedOrgs = new List<string>();

        foreach (var org in _organizationMap.Values)
        {
            var at = org.Attitude(0);

            if (at < options.wantedRange.max)
            {
                if (org.head.id == Factions.Unions.Org.id || org.head.id == Factions.Confederates.Org.id)
                {
                    wantedOrgs.Add(org.Name);
                }
            }
        }

        // An attitude above 0.99 with either faction unlocks the matching friend achievement; any
        // wanted organization unlocks the wanted one.
        if(Factions.Unions.Org.Attitude(0)>0.99f)
            SALManager.UnlockAchievement(EAchievement.ATTITUDE_UNION_FRIEND);
        if(Factions.Confederates.Org.Attitude(0)>0.99f)
            SALManager.UnlockAchievement(EAchievement.ATTITUDE_CONFEDERATE_FRIEND);
        if(wantedOrgs.Count>0)
            SALManager.UnlockAchievement(EAchievement.ATTITUDE_BECOME_WANTED);
        
        bool changed = false;

        foreach (var wantedOrg in wantedOrgs)
        {
            // Only newly wanted organizations get an announcement; existing ones are kept
            // unchanged.
            if (_wantedAnnoMap.ContainsKey(wantedOrg))
                continue;

            // Two texts are built, a plain one and one with the hero and town names highlighted,
            // and both go to the announcement.
            var msgDescrNotes = "{heroName} wanted in {townName}".Localize();
            msgDescrNotes = msgDescrNotes.Replace("{heroName}", Game.personPool.Hero().LocalizedName);
            msgDescrNotes = msgDescrNotes.Replace("{townName}", wantedOrg.Localize());

            var msgDescr = "{heroName} wanted dead or alive in {townName}".Localize();
            msgDescr = msgDescr.Replace("{heroName}", Game.personPool.Hero().LocalizedName.SetColor(UIHelper.ClrHighlight));
            msgDescr = msgDescr.Replace("{townName}", wantedOrg.Localize().SetColor(UIHelper.ClrHighlight));

            var wantedAnno = Game.announcementManager.CreateAnouncement(this, msgDescrNotes, msgDescr, true);
            _wantedAnnoMap.Add(wantedOrg, wantedAnno);
            changed = true;
        }

        // Names to drop are collected first, because entries cannot be removed from _wantedAnnoMap
        // while it is being enumerated.
        var deleteList = new List<string>();

        foreach (var wantedPair in _wantedAnnoMap)
        {
            if (wantedOrgs.Contains(wantedPair.Key))
                continue;

            deleteList.Add(wantedPair.Key);
        }

        foreach (var deleteOrg in deleteList)
        {
            Game.announcementManager.RemoveAnnouncement(_wantedAnnoMap[deleteOrg]);
            _wantedAnnoMap.Remove(deleteOrg);
            changed = true;
        }

        // The top panel's events list is refreshed only when an announcement was added or removed.
        if (changed && UIManager.IsAlive)
        {
            UIManager.instance.PanelTop.UpdateEventsPanel(true);
        }
    }

    /// <summary>
    /// days is passed through, so a jump of several days decays attitudes by that many days at
    /// once.
    /// </summary>
    public void OnDayUpdate(int days)
    {
        _updateOrgsAttitude(days);
    }

    /// <summary>
    /// The hour count is ignored; a single check covers any number of elapsed hours.
    /// </summary>
    public void OnHourUpdate(int hours)
    {
        _checkTownsAttitude();
    }

    public string AnnouncerId()
    {
        return "OrgManager";
    }

    public bool UpdateAnnouncement(Announcement a)
    {
        return false;
    }
}

/// <summary>
/// Snapshot of an organization's changeable state used in save data; the parameterless constructor
/// leaves id at 0 with empty collections.
/// </summary>
[System.Serializable]
public class OrganizationModifiersContext : BaseModifiersContext
{
    public int id;
    public Dictionary<int, float> attitudes;
    public OrgConnection head;
    public List<OrgConnection> connections;

    public OrganizationModifiersContext()
    {
        attitudes = new Dictionary<int, float>();
        head = new OrgConnection();
        connections = new List<OrgConnection>();
    }

    public OrganizationModifiersContext(Organization organization)
    {
        id = organization.id;
        // Attitudes go into a new dictionary, so later changes to the organization leave this
        // snapshot's attitudes unchanged; head and the connection elements are assigned as they
        // are.
        attitudes = new Dictionary<int, float>(organization.attitudes);
        head = organization.head;
        connections = new List<OrgConnection>();
        for (int i = 0, count = organization.connections.Count; i < count; i++)
        {
            connections.Add(organization.connections[i]);
        }
    }
}

/// <summary>
/// Pairs an organization reference with a share from 0 to 1, defaulting to 1; both copying
/// constructors build a new OrganizationRef from the source.
/// </summary>
[Serializable]
public class OrganizationQuota
{
    public OrganizationRef org;
    [Range(0, 1)]
    public float quota;

    public OrganizationQuota()
    {
        org = new OrganizationRef();
        quota = 1.0f;
    }

    public OrganizationQuota(OrganizationQuota other)
    {
        org = new OrganizationRef(other.org);
        quota = other.quota;
    }

    public OrganizationQuota(OrganizationRef _org, float _quota)
    {
        org = new OrganizationRef(_org);
        quota = _quota;
    }
}

/// <summary>
/// Reference to an organization by id. With id -1 it is unbound and its own attitudes dictionary
/// holds the values; otherwise reads and writes go to the organization found through
/// Game.orgManager, and the local dictionary is only a fallback when that lookup fails.
/// </summary>
[Serializable]
public class OrganizationRef
{
    public int id = -1;
    public Dictionary<int, float> attitudes;

    public OrganizationRef()
    {
        attitudes = new Dictionary<int, float>();
    }

    public OrganizationRef(OrganizationRef other)
    {
        id = other.id;
        attitudes = other.attitudes != null ? new Dictionary<int, float>(other.attitudes) : new Dictionary<int, float>();
    }

    /// <summary>
    /// Resolved through OrgByName's substring match; with no match the reference stays unbound at
    /// -1.
    /// </summary>
    public OrganizationRef(string orgName)
    {
        var org = Game.orgManager.OrgByName(orgName);
        if (org != null)
        {
            id = org.id;
        }
        else
        {
            id = -1;
        }
        attitudes = new Dictionary<int, float>();
    }

    [JsonIgnore]
    public bool IsValid
    {
        get { return id != -1; }
    }

    public float Attitude(int personUID = 0)
    {
        if (attitudes == null)
            attitudes = new Dictionary<int, float>();
        
        // Any queried person gets a local 0 entry, even on a bound reference, so reading can grow
        // the dictionary.
        if (!attitudes.ContainsKey(personUID))
        {
            attitudes.Add(personUID, 0.0f);
        }
        if (id == -1)
        {
            return attitudes[personUID];
        }

        var org = Game.orgManager.OrgById(id);
        if (org == null)
        {
            return attitudes[personUID];
        }
        return org.Attitude(personUID);
    }

    public int UIAttitude(int personUID = 0)
    {
        return Organization.UIAttitude(Attitude(personUID));
    }

    public Color Color(int personUID = 0)
    {
        return UIHelper.Color01(Attitude(personUID));
    }

    public void SetAttitude(float newValue, int personUID = 0, bool affectOthers = true)
    {
        if (attitudes == null)
            attitudes = new Dictionary<int, float>();
        
        // Unbound references store the value locally; a bound reference whose organization cannot
        // be found drops the write.
        if (id == -1)
        {
            if (!attitudes.ContainsKey(personUID))
            {
                attitudes.Add(personUID, newValue);
            }
            else
            {
                attitudes[personUID] = newValue;
            }
            return;
        }

        var org = Game.orgManager.OrgById(id);
        if (org == null)
        {
            return;
        }
        org.SetAttitude(newValue, personUID, affectOthers);
    }

    /// <summary>
    /// Reads, adds and writes back, with no clamping in this method.
    /// </summary>
    public void ChangeAttitude(float delta, int personUID = 0, bool affectOthers = true)
    {
        var oldAt = Attitude(personUID);
        oldAt += delta;
        SetAttitude(oldAt, personUID, affectOthers);
    }

    public string AttitudeText(int personUID = 0)
    {
        // OrgById returns null for -1, so unbound references fall back to the static text for
        // their local attitude.
        var org = Game.orgManager.OrgById(id);
        if (org == null)
        {
            return Organization.AttitudeText(Attitude(personUID));
        }
        return org.AttitudeText(personUID);
    }

    /// <summary>
    /// These name properties return "None" when the id does not resolve.
    /// </summary>
    [JsonIgnore]
    public string Name
    {
        get
        {
            var org = Game.orgManager.OrgById(id);
            if (org == null)
            {
                return "None";
            }
            return org.Name;
        }
    }

    [JsonIgnore]
    public string LocalizedName
    {
        get
        {
            var org = Game.orgManager.OrgById(id);
            if (org == null)
            {
                return "None";
            }
            return org.LocalizedName;
        }
    }

    [JsonIgnore]
    public string FullName
    {
        get
        {
            var org = Game.orgManager.OrgById(id);
            if (org == null)
            {
                return "None";
            }
            return org.FullName;
        }
    }

    [JsonIgnore]
    public string LocalizedFullName
    {
        get
        {
            var org = Game.orgManager.OrgById(id);
            if (org == null)
            {
                return "None";
            }
            return org.LocalizedFullName;
        }
    }

    [JsonIgnore]
    public Sprite Icon
    {
        get
        {
            if (id == Organization.CurrentTownId) // towns don't have ref to their own org, so we return null
            {
                return null;
            }

            var org = Game.orgManager.OrgById(id);
            if (org == null)
            {
                return null;
            }
            return org.Icon;
        }
    }

    [JsonIgnore]
    public Organization Org
    {
        get
        {
            return Game.orgManager.OrgById(id);
        }
    }

    /// <summary>
    /// A null organization matches only an unbound reference.
    /// </summary>
    public bool IsPartOf(Organization otherOrg)
    {
        if (otherOrg == null)
        {
            if (id == -1)
            {
                return true;
            }
            return false;
        }

        return IsPartOf(otherOrg.GetRef());
    }

    /// <summary>
    /// A name that OrgByName cannot match gives false.
    /// </summary>
    public bool IsPartOf(string otherOrgName)
    {
        var otherOrg = Game.orgManager.OrgByName(otherOrgName);
        if (otherOrg == null)
        {
            return false;
        }

        return IsPartOf(otherOrg);
    }

    public bool IsPartOf(FactionRef factionRef)
    {
        if (factionRef.id == -3) // all people are part of none
            return true;

        // Equal ids match without any lookup.
        if (factionRef.id == id)
            return true;

        var org = Game.orgManager.OrgById(factionRef.id);
        if (org == null)
            return false;

        return IsPartOf(org);
    }

    /// <summary>
    /// Walks up the head chain from this reference's organization until it meets otherOrgRef's id,
    /// or returns false when a lookup fails. With A headed by B and B headed by C, a reference to A
    /// tested against C checks A, then B, then C and returns true.
    /// </summary>
    public bool IsPartOf(OrganizationRef otherOrgRef)
    {
        // This also makes two unbound references, both -1, match.
        if (otherOrgRef.id == id)
        {
            return true;
        }

        var currentOrgId = id;
        while (true)
        {
            var currentOrg = Game.orgManager.OrgById(currentOrgId);
            if (currentOrg == null)
            {
                return false;
            }

            if (currentOrg.id == otherOrgRef.id)
            {
                return true;
            }

            var currentHeadOrg = Game.orgManager.OrgById(currentOrg.head.id);
            if (currentHeadOrg == null)
            {
                return false;
            }

            currentOrgId = currentHeadOrg.id;
        }
    }
}
