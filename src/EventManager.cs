/*
 * Schedules lists of quest actions to run after a delay in game days, and runs each list once when
 * it is due. CreateEvent stores a GEvent under a new GUID-based GEventRef and marks it active. The
 * timeline calls OnMinuteUpdate every game minute, which moves due events from the active set to
 * the done set and performs their actions. Load and GetSaveData move the map and both sets to and
 * from Data, whose eventRefs and events lists pair up by index. A single instance is created on
 * demand by Instance() and torn down by Destroy().
 */
using System;
using System.Collections.Generic;
using GameLogic;
using UnityEngine;

[Serializable]
public class GEventRef : GuidRef<GEvent>
{
    public GEventRef()
    {
    }

    public GEventRef(GEventRef other) : base(other)
    {
    }

    public GEventRef(string id) : base(id)
    {
    }
}

public class GEventManager : ITimeMinuteUpdateable, IObjManager<GEvent, GEventRef>
{
    [Serializable]
    public class Data
    {
        /// <summary>
        /// eventRefs[i] is the key of events[i]; GetSaveData writes this order and Load relies on
        /// it.
        /// </summary>
        public List<GEventRef> eventRefs = new List<GEventRef>();
        public List<GEvent> events = new List<GEvent>();

        public HashSet<GEventRef> activeSet;
        public HashSet<GEventRef> doneSet;
    }

    private static GEventManager _instance;

    private readonly Dictionary<GEventRef, GEvent> _eventMap = new Dictionary<GEventRef, GEvent>();

    private HashSet<GEventRef> _activeEvents = new HashSet<GEventRef>();
    private HashSet<GEventRef> _doneEvents = new HashSet<GEventRef>();

    /// <summary>
    /// Minute updates are registered only here, so an instance built while Game.timeLine is null
    /// receives none until it is recreated.
    /// </summary>
    protected GEventManager()
    {
        Reset();

        if (Game.timeLine != null)
        {
            Game.timeLine.RegisterOneMinuteListener(this);
        }
    }

    public static GEventManager Instance()
    {
        if (_instance == null)
        {
            _instance = new GEventManager();
        }

        return _instance;
    }

    public static void Destroy()
    {
        if (_instance == null)
        {
            Debug.LogError("Destroy() called on null _instance");
            return;
        }

        if (Game.timeLine != null)
        {
            Game.timeLine.UnregisterOneMinuteListener(_instance);
        }

        // The next Instance() call builds a fresh, empty manager.
        _instance = null;
    }

    public void Reset()
    {
        _eventMap.Clear();
        _activeEvents.Clear();
        _doneEvents.Clear();
    }

    public static Data GetInitData()
    {
        var data = new Data();
        return data;
    }

    public void Load(Data data)
    {
        Reset();

        if (data != null)
        {
            for (int i = 0, n = data.eventRefs.Count; i != n; ++i)
            {
                // Dictionary.Add throws on a duplicate ref, and events must hold at least as many
                // entries as eventRefs.
                _eventMap.Add(data.eventRefs[i], data.events[i]);
            }

            _activeEvents = data.activeSet != null
                ? new HashSet<GEventRef>(data.activeSet)
                : new HashSet<GEventRef>();
            _doneEvents = data.doneSet != null
                ? new HashSet<GEventRef>(data.doneSet)
                : new HashSet<GEventRef>();
        }
    }

    /// <summary>
    /// Builds new ref and event objects through their copy constructors, keeping the two lists
    /// aligned by index as Load expects.
    /// </summary>
    public Data GetSaveData()
    {
        var data = new Data();

        foreach (var pair in _eventMap)
        {
            data.eventRefs.Add(new GEventRef(pair.Key));
            data.events.Add(new GEvent(pair.Value));
        }

        data.activeSet = new HashSet<GEventRef>();
        foreach (var guidRef in _activeEvents)
        {
            data.activeSet.Add(new GEventRef(guidRef));
        }
        data.doneSet = new HashSet<GEventRef>();
        foreach (var guidRef in _doneEvents)
        {
            data.doneSet.Add(new GEventRef(guidRef));
        }

        return data;
    }

    public GEventRef CreateEvent(List<QuestAction> actions, float days)
    {
        var gEvent = new GEvent
        {
            actions = new List<QuestAction>(actions),
            creationDay = Game.timeLine.GameDays,
            daysToActivate = days
        };

        var guidRef = new GEventRef(Guid.NewGuid().ToString());
        _eventMap.Add(guidRef, gEvent);
        _activeEvents.Add(guidRef);

        return guidRef;
    }

    public void OnMinuteUpdate(int minutes)
    {
        float currentDay = Game.timeLine.GameDays;
        var newActiveSet = new HashSet<GEventRef>(_activeEvents);
        // Iterates over a copy because the loop removes due events from _activeEvents, and
        // changing a HashSet while enumerating it throws.
        foreach (var guidRef in newActiveSet)
        {
            GEvent gEvent = Get(guidRef);
            // Example: an event created at day 3.5 with daysToActivate 2 fires on the first minute
            // update at which GameDays is at least 5.5.
            if (gEvent.creationDay + gEvent.daysToActivate <= currentDay)
            {
                // The event moves to the done set before its actions run and never returns to the
                // active set, so it fires at most once.
                _activeEvents.Remove(guidRef);
                _doneEvents.Add(guidRef);

                QuestActionList.PerformActionList(gEvent.actions, null, false, null);
            }
        }
    }

    public GEvent Get(GEventRef guidRef)
    {
        if (_eventMap.ContainsKey(guidRef))
        {
            return _eventMap[guidRef];
        }

        Debug.LogWarning("[GEM] Could not find event with guid " + guidRef.Id);
        return null;
    }
}
