/*
 * Keeps announcements in a map keyed by GUID references, creates and removes them on request, and
 * turns the map into parallel lists for saving and back for loading. Announcers register in a
 * duplicate-free list, and the manager joins the timeline's one-minute updates while it exists.
 * The constructor registers and Destroy unregisters, so Destroy must be called to detach it.
 */
using System;
using System.Collections.Generic;
using GameLogic;
using JetBrains.Annotations;

[Serializable]
public class Announcement
{
    #region Public fields

    public string announcerId;
    public string header;
    public string text;
    public bool isReviewed;
    public bool isLocalized;

    #endregion

    #region ctor

    public Announcement() { }
    
    /// <summary>
    /// Copy constructor that takes over every field, so the copy starts with the original's
    /// isReviewed and isLocalized flags.
    /// </summary>
    public Announcement(Announcement other)
    {
        this.announcerId = other.announcerId;
        this.header = other.header;
        this.text = other.text;
        this.isReviewed = other.isReviewed;
        this.isLocalized = other.isLocalized;
    }

    #endregion
}

[Serializable]
public class AnnouncementRef : GuidRef<Announcement>
{
    #region ctor

    public AnnouncementRef() { }

    public AnnouncementRef(AnnouncementRef other)
        : base(other) { }

    public AnnouncementRef(string id)
        : base(id) { }

    #endregion

}

public class AnnouncementManager: ITimeMinuteUpdateable, IObjManager<Announcement, AnnouncementRef>
{
    #region Data

    [UsedImplicitly]
    [Serializable]
    public class Data
    {
        /// <summary>
        /// Parallel to announcements: entry i of each list forms one map entry, so both must have
        /// the same length and order.
        /// </summary>
        public List<AnnouncementRef> announcementRefs = new List<AnnouncementRef>();
        public List<Announcement> announcements = new List<Announcement>();
    }

    #endregion

    #region Members

    private readonly Dictionary<AnnouncementRef, Announcement> _announcementMap = new Dictionary<AnnouncementRef, Announcement>();
    /// <summary>
    /// Holds announcers without duplicates; RegisterAnnouncer skips any already present.
    /// </summary>
    private List<IAnnouncer> _announcers = new List<IAnnouncer>();

    #endregion

    #region Initialisation

    public AnnouncementManager()
	{
		// Starts from an empty map. Minute updates are only registered when a timeline already
		// exists.
		Reset();

        if (Game.timeLine != null)
        {
            Game.timeLine.RegisterOneMinuteListener(this);
        }
	}

    public void Destroy()
    {
        if (Game.timeLine != null)
        {
            Game.timeLine.UnregisterOneMinuteListener(this);
        }
    }

    #endregion

    #region Access

    /// <summary>
    /// Returns the dictionary's live key collection, which follows later additions and removals.
    /// </summary>
    public System.Collections.Generic.ICollection<AnnouncementRef> AnnouncementRefs()
    {
        return _announcementMap.Keys;
    }

    public System.Collections.Generic.ICollection<Announcement> Announcements()
    {
        return _announcementMap.Values;
    }

    public void RegisterAnnouncer(IAnnouncer announcer)
    {
        if (_announcers.Contains(announcer))
        {
            return;
        }
        _announcers.Add(announcer);
    }

    public void UnregisterAnnouncer(IAnnouncer announcer)
    {
        _announcers.Remove(announcer);
    }

    #endregion

    #region State

    public void Reset()
    {
        _announcementMap.Clear();
    }

    public static AnnouncementManager.Data GetInitData()
    {
        var data = new Data();
        return data;
    }

    /// <summary>
    /// Always clears first, so a null save leaves the manager empty. Refs and announcements are
    /// paired by index, and a ref that appears twice makes Dictionary.Add throw.
    /// </summary>
    public void Load(Data data)
    {
        Reset();

        if (data == null)
            return;

        for (var i = 0; i != data.announcementRefs.Count; ++i)
        {
            _announcementMap.Add(data.announcementRefs[i], data.announcements[i]);
        }
    }

    public Data GetSaveData()
    {
        var data = new Data();

        foreach (var p in _announcementMap)
        {
            data.announcementRefs.Add(p.Key);
            data.announcements.Add(p.Value);
        }

        return data;
    }

    #endregion

    #region Announcements

    /// <summary>
    /// Gives each announcement a new GUID string as its key, so two calls never collide. isReviewed
    /// starts false, and the announcer's id is read at creation.
    /// </summary>
    public AnnouncementRef CreateAnouncement(IAnnouncer announcer, string header, string text, bool isLocalized)
    {
        var eo = new Announcement() 
        {
            announcerId = announcer.AnnouncerId(),
            header = header,
            text = text,
            isLocalized = isLocalized,
        };

        var aRef = new AnnouncementRef(Guid.NewGuid().ToString());

        _announcementMap.Add(aRef, eo);

        return aRef;
    }


    /// <summary>
    /// An unknown ref changes nothing and only logs an error.
    /// </summary>
    public void RemoveAnnouncement(AnnouncementRef ar)
    {
        if (_announcementMap.ContainsKey(ar))
        {
            _announcementMap.Remove(ar);
        }
        else
        {
            Debug.LogError("ANM: unknown announcement ref " + ar.Id);
        }
    }

    [UsedImplicitly]
    public void OnMinuteUpdate(int minutes)
    {
        
    }

    #endregion

    /// <summary>
    /// Returns null and logs a warning when the ref is not in the map.
    /// </summary>
    public Announcement Get(AnnouncementRef guidRef)
    {
        if (_announcementMap.ContainsKey(guidRef))
        {
            return _announcementMap[guidRef];
        }

        Debug.LogWarning("[ANM] Could not find event with guid " + guidRef.Id);
        return null;
    }
}
