/*
 * Drives history events through game days: it builds the event list from configured templates and
 * saved data, activates and updates events each day, and adds randomly chosen events on a timer.
 * Load must run before the daily updates, because it creates EventList and the random context list
 * that the other methods use; GetInitData produces the starting data that Load later consumes. The
 * constructor subscribes to the daily timeline tick and Destroy removes it, and each tick runs
 * UpdateEvents. EventList is kept sorted by start date after every insertion and after loading.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class HistoryEventManager : ITimeDayUpdateable
{
    [Serializable]
    public class Data
    {
        public long nextRndHistEventDate;
        public List<string> variableGuidList;
        public List<HistoryEventContext> randomContextList;
        public List<HistoryEventModifiersContext> modContextList;
    }

    private int _currentEventIndex;
    private List<string> _variableGuidList;
    private List<HistoryEventContext> _rndContextList;
    private static HistoryEventListHolder _eventsHolder;
    private static HistoryEventRndHolder _rndHolder;

    #region Properties

    public DateTime NextRndHistoryEventDate { get; private set; }

    public List<HistoryEvent> EventList { get; private set; }

    /// <summary>
    /// Shared across instances and filled lazily from the PrefHistoryEvent prefab on first access;
    /// a destroyed Unity object compares equal to null, so it is fetched again in that case.
    /// </summary>
    public static HistoryEventRndHolder HolderRndEvents
    {
        get
        {
            if (_rndHolder == null)
            {
                GameObject go = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefHistoryEvent;
                _rndHolder = go.GetComponent<HistoryEventRndHolder>();
            }

            return _rndHolder;
        }
    }

    /// <summary>
    /// Same lazy lookup as HolderRndEvents, reading a different component from the same prefab.
    /// </summary>
    public static HistoryEventListHolder EventListHolder
    {
        get
        {
            if (_eventsHolder == null)
            {
                GameObject go = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefHistoryEvent;
                _eventsHolder = go.GetComponent<HistoryEventListHolder>();
            }

            return _eventsHolder;
        }
    }

    #endregion

    #region Constructors

    public HistoryEventManager()
    {
        Game.timeLine.RegisterOneDayListener(this); 
    }

    #endregion

    #region Public methods

    public void Destroy()
    {
        Game.timeLine.UnregisterOneDayListener(this);
    }

    /// <summary>
    /// Returns the first event with this GUID, or null when none matches.
    /// </summary>
    public HistoryEvent GetHistoryEventByGuid(string sguid)
    { 
        return EventList.Find(x => x.strGuid == sguid);
    }

    /// <summary>
    /// Stops at the first event starting after today, which relies on EventList staying sorted by
    /// start date; mail and hidden events are skipped but do not end the scan.
    /// </summary>
    public HistoryEvent[] HistoryEventListForUI
    {
        get
        {
            List<HistoryEvent> outList = new List<HistoryEvent>();

            foreach (HistoryEvent anEvent in EventList)
            {
                if (anEvent.StartDate > Game.timeLine.Date)
                {
                    break;
                }

                if (anEvent.Type == EHistoryEventType.Mail || anEvent.IsHeaden)
                {
                    continue;
                }

                outList.Add(anEvent);
            }

            return outList.ToArray();
        }
    }

    /// <summary>
    /// Copies only enabled templates through GetCopy, so runtime changes to the events do not reach
    /// the holder's own arrays and date wrappers.
    /// </summary>
    private static List<HistoryEventContext> GetEventList(FancyList<HistoryEventContext> eventList)
    {
        List<HistoryEventContext> outList = new List<HistoryEventContext>();

        for (int i = 0, length = eventList.Count; i < length; i++)
        {
            HistoryEventContext context = eventList[i];

            if (context.isEnable)
            {
                outList.Add(context.GetCopy());
            }
        }

        return outList;
    }

    public void UpdateEvents()
    {
        // Insertion runs first, so events marked Active today are already advanced by the state
        // pass in the same tick.
        UpdateEventList();
        UpdateEventActionList();
    }

    /// <summary>
    /// Advances each event by state: a NotActive event becomes Active when today falls in
    /// [StartDate, StartDate + EffectTime), so starting on day 10 with 5 days it qualifies on days
    /// 10 through 14; an Active event is updated and completed once IsOver; Completed events are
    /// left alone.
    /// </summary>
    private void UpdateEventActionList()
    {
        if (EventList.Count == 0)
        {
            return;
        }

        for (int i = 0, length = EventList.Count; i < length; i++)
        {
            HistoryEvent historyEvent = EventList[i];

            switch (historyEvent.State)
            {
                case HistoryEvent.EState.NotActive:
                    if (historyEvent.StartDate <= Game.timeLine.Date &&
                        Game.timeLine.Date < historyEvent.StartDate + historyEvent.EffectTime)
                    {
                        historyEvent.State = HistoryEvent.EState.Active;
                    }
                    break;
                case HistoryEvent.EState.Active:
                    historyEvent.Update();
                    if (historyEvent.IsOver)
                    {
                        historyEvent.Complete();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing when the random events feature flag is off or Game.IsAction is set; otherwise
    /// it pulls events from GetNextHistoryEvent until it returns null.
    /// </summary>
    private void UpdateEventList()
    {
        bool enableRandomEvents = Game.featureManager.FeatureValue(Game.featureManager.randomEventsEnabledKey, true);

        if (!enableRandomEvents || Game.IsAction)
        {
            return;
        }

        int count = 0;
        for (; ; )
        {
            HistoryEvent historyEvent = GetNextHistoryEvent();
            if (historyEvent == null)
            {
                break;
            }

            // At most ten events are taken per day; when an eleventh is returned the loop ends
            // before that one is added or marked Active.
            if (count++ == 10)
            {
                break;
            }

            // Random events are new and must be inserted, while events found through CanActivate
            // already sit in EventList.
            if (historyEvent.CreatedType == HistoryEvent.ECreatedType.Random)
            {
                AddEvent(historyEvent);
            }

            historyEvent.State = HistoryEvent.EState.Active;
        }
    }

    /// <summary>
    /// Re-sorting after each insert keeps the start-date order that HistoryEventListForUI depends
    /// on.
    /// </summary>
    private void AddEvent(HistoryEvent historyEvent)
    {
        EventList.Add(historyEvent);
        EventList.Sort(ComparisonByStartDate);
    }

    /// <summary>
    /// The auction context joins the random context list, so it is saved with the game and rebuilt
    /// as a Random event by Load, which skips it once the auction manager no longer returns an
    /// auction for that guid.
    /// </summary>
    public void AddAuction(AuctionBase auction)
    {
        HistoryEventContext historyEventContext = new HistoryEventContext(auction);
        _rndContextList.Add(historyEventContext);

        HistoryEvent historyEvent = new HistoryEvent(historyEventContext, auction);
        historyEvent.State = HistoryEvent.EState.Active;

        AddEvent(historyEvent);
        historyEvent.ApplyEventToTownView();
    }

    /// <summary>
    /// Finds the event through the guid the auction constructor copied from the auction; when none
    /// exists nothing happens, otherwise the town view and the event panel are refreshed.
    /// </summary>
    public void RemoveAuctionEvent(AuctionBase auction)
    {
        HistoryEvent historyEvent = EventList.Find(x => x.strGuid == auction.sguid);

        if (historyEvent != null)
        {
            EventList.Remove(historyEvent);
            historyEvent.RemoveEventFromTown();

            UIManager.instance.UpdateEventPanel(false);
        }
    }

    public void UpdateTownIcons()
    {
        for (int i = 0, length = EventList.Count; i < length; i++)
        {
            EventList[i].ApplyEventToTownView();
        }
    }

    /// <summary>
    /// Returns false when no event has this GUID, otherwise completes the event whatever its
    /// current state.
    /// </summary>
    public bool CompleteEvent(string sguid)
    {
        HistoryEvent historyEvent = EventList.Find(x => x.strGuid == sguid);
        if (historyEvent == null)
        {
            return false;
        }

        historyEvent.Complete();
        return true;
    }

    /// <summary>
    /// Prefers any listed event whose CanActivate is true; a new random event is built only when
    /// today has reached NextRndHistoryEventDate and no non-hidden event is active. If InitQuests
    /// succeeds, its context is kept for saving and the next date moves nextEventIntervalDays plus
    /// a random extra from Range(0, spread) ahead, so 20 + 3 gives 23 days. If it fails, null is
    /// returned and the date stays put, so the next day tries again.
    /// </summary>
    private HistoryEvent GetNextHistoryEvent()
    {
        HistoryEvent outEvent = null;

        outEvent = EventList.Find(x => x.CanActivate);
        if (outEvent != null)
        {
            return outEvent;
        }

        if (Game.timeLine.Date < NextRndHistoryEventDate || HasActiveEvent())
        {
            return null;
        }

        HistoryEventContext context = CreateRndHistoryEvent();
        outEvent = new HistoryEvent(context, HistoryEvent.ECreatedType.Random);

        if (outEvent.InitQuests())
        {
            _rndContextList.Add(context);
            Int32 k = Game.random.Range(0, HolderRndEvents.nextEventIntervalDaysSpread);
            Int32 outInterval = HolderRndEvents.nextEventIntervalDays + k;
            NextRndHistoryEventDate = Game.timeLine.Date.AddDays(outInterval);

            return outEvent;
        }

        return null;
    }

    /// <summary>
    /// Debug path that forces one random event of the given type, skipping the date and
    /// active-event checks; the event is kept only when InitQuests succeeds.
    /// </summary>
    public void CreateRndHistoryEventForDebug(EHistoryEventRndType type)
    {
        HistoryEventContext context = GetRndHistoryEventContextByType(type);
        if (context == null)
        {
            Debug.LogWarning("Can't create rnd history event");
            return;
        }

        HistoryEvent historyEvent = new HistoryEvent(context, HistoryEvent.ECreatedType.Random);

        if (historyEvent.InitQuests())
        {
            _rndContextList.Add(context);
            AddEvent(historyEvent);

            historyEvent.State = HistoryEvent.EState.Active;
        }
    }

    /// <summary>
    /// Hidden events do not block new random events.
    /// </summary>
    private bool HasActiveEvent()
    { 
        foreach (HistoryEvent historyEvent in EventList)
        {
            if (historyEvent.IsActive && !historyEvent.IsHeaden)
            {
                return true;
            }
        }

        return false;
    }

    public static HistoryEventContext CreateRndHistoryEvent()
    {
        HistoryEventRndContext randomContext = GetNextHistoryEventRndContext();
        
        return randomContext == null ? null : randomContext.GetHistoryEventContext();
    }

    /// <summary>
    /// Returns a context from the first holder entry of this type, or null when the holder has
    /// none.
    /// </summary>
    public static HistoryEventContext GetRndHistoryEventContextByType(EHistoryEventRndType type)
    {
        HistoryEventRndHolder holder = HolderRndEvents;
        for (int i = 0, length = holder.contextArray.Length; i < length; i++)
        {
            HistoryEventRndContext context = holder.contextArray[i];
            if (context.type == type)
            {
                return context.GetHistoryEventContext();
            }
        }

        return null;
    }

    /// <summary>
    /// Weighted random pick among entries whose type's gameLevel is at most the player's level. The
    /// random value is scaled to the sum of probabilities, and each entry's weight is subtracted
    /// until one covers the remainder. With weights 2, 1, 1 the total is 4 and a value of 0.6 gives
    /// 2.4; the first entry fails (2 &lt; 2.4), and the remaining 0.4 falls to the second, which is
    /// returned. Null comes back when no entry qualifies.
    /// </summary>
    private static HistoryEventRndContext GetNextHistoryEventRndContext()
    {
        float probabilityTotal = 0.0f;
        List<HistoryEventRndContext> usableHistoryEvents = new List<HistoryEventRndContext>();

        HistoryEventRndHolder holder = HolderRndEvents;

        foreach (HistoryEventRndContext context in holder.contextArray)
        {
            HistoryEventTypeHolder.RndTypeData data;

            data = HistoryEvent.GetRndTypeDescriptor(context.type);

            if (data.gameLevel > Game.player.Level)
            {
                continue;
            }

            usableHistoryEvents.Add(context);
        }

        foreach (var h_ev in usableHistoryEvents)
        {
            probabilityTotal += h_ev.probability;
        }

        float randomValue = Game.random.Value * probabilityTotal;

        for (int i = 0, length = usableHistoryEvents.Count; i < length; i++)
        {
            HistoryEventRndContext context = usableHistoryEvents[i];

            if (context.probability >= randomValue)
            {
                return context;
            }

            randomValue -= context.probability;
        }

        return null;
    }

    #endregion

    #region Implementation of ITimeDayUpdateable

    public void OnDayUpdate(int minutes)
    {
        UpdateEvents();
    }

    #endregion

    #region Debug

    /// <summary>
    /// Immediate-mode debug panel: a countdown to the next random event, scroll buttons, one button
    /// per random type that creates that event at once, and a table of up to 30 events starting at
    /// _currentEventIndex.
    /// </summary>
    public void DrawDebugInfo(Rect pos)
    {
        float widthX = pos.x;

        pos.width = 300;
        GUI.Label(pos, "HISTORY EVENTS", UIHelper.GUIStyleHeaderText);
        pos.y += 22;

        // Day counts turn negative once the date has passed and are clamped to zero.
        int countDays = (NextRndHistoryEventDate - Game.timeLine.Date).Days;
        countDays = Mathf.Clamp(countDays, 0, countDays);
        string strRndDebug = string.Format("Next RND history event after: {0} day(s)", countDays.ToString().SetColor(Color.green));

        DrawLine(ref pos, strRndDebug.SetColor(UIHelper.clrCream), 400, true);
        pos.y += 22;

        pos.x = widthX;
        Rect btRect = pos;
        btRect.width = 150;
        btRect.height = 30;

        if (GUI.Button(btRect, "SCROLL UP (-5)"))
        {
            _currentEventIndex -= 5;
            // Keeps the index from going below zero.
            _currentEventIndex = Mathf.Clamp(_currentEventIndex, 0, _currentEventIndex);
        }

        btRect.x += 150;
        if (GUI.Button(btRect, "SCROLL DOWN (+5)"))
        {
            _currentEventIndex += 5;
            // Keeps the index at or below the last event index.
            _currentEventIndex = Mathf.Clamp(_currentEventIndex, _currentEventIndex, EventList.Count - 1);
        }

        btRect.x += 200;
        btRect.width = 100;

        for (int i = 0; i < HistoryEventRndContext.EventTypeQuantity; i++)
        {
            EHistoryEventRndType type = (EHistoryEventRndType)i;
            if (GUI.Button(btRect, type.ToString()))
            {
                CreateRndHistoryEventForDebug(type);
            }
            btRect.x += btRect.width;
        }

        pos.y += 22;

        bool firstLine = true;
        UIHelper.CurrentGuiStyle = UIHelper.GUIStyleFontBold;
        UIHelper.CurrentGuiStyle.normal.textColor = Color.yellow;

        // The first pass draws the header row and then decrements i, so the event at
        // _currentEventIndex is drawn again as the first data row; the header pass still reads
        // that event in the colour switches, whose result is then replaced by yellow.
        for (int i = _currentEventIndex, length = Mathf.Min(EventList.Count, _currentEventIndex + 30); i < length; i++)
        {
            pos.x = widthX;
            pos.y += 19;

            HistoryEvent historyEvent = EventList[i];
            UIHelper.CurrentGuiStyle = firstLine ? UIHelper.GUIStyleFontBold : 
                historyEvent.State == HistoryEvent.EState.Active ? UIHelper.GUIStyleFontBoldRed :  UIHelper.GUIStyleFontBold;
            
            UIHelper.CurrentGuiStyle.alignment = firstLine ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
            string strLabel = firstLine ? " " : i.ToString();

            UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleCenter;
            DrawLine(ref pos, strLabel, 30);

            UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleLeft;
            string strName = firstLine ? "NAME" : UIHelper.CutString(historyEvent.Name, 22);
            UIHelper.CurrentGuiStyle.alignment = firstLine ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;
            DrawLine(ref pos, strName, 180);

            UIHelper.CurrentGuiStyle.alignment = firstLine ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
            string strType = firstLine ? "TYPE" : historyEvent.Type.ToString();
            DrawLine(ref pos, strType, 80);

            UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleCenter;
            string strCreateType = firstLine ? "CREATE_TYPE" : historyEvent.CreatedType.ToString();
            Color clr;

            switch (historyEvent.CreatedType)
            {
                case HistoryEvent.ECreatedType.Mandatory:
                    clr = UIHelper.clrDarkGreen;
                    break;
                case HistoryEvent.ECreatedType.Variability:
                    clr = Color.green;
                    break;
                case HistoryEvent.ECreatedType.Random:
                    clr = Color.cyan;
                    break;
                default:
                    clr = new Color();
                    break;
            }

            if (firstLine)
            {
                clr = Color.yellow;
            }

            DrawLine(ref pos, strCreateType.SetColor(clr), 100);

            string strState = firstLine ? "STATE" : historyEvent.State.ToString();
            switch (historyEvent.State)
            {
                case HistoryEvent.EState.NotActive:
                    clr = UIHelper.clrDarkGreen;
                    break;
                case HistoryEvent.EState.Active:
                    clr = Color.cyan;
                    break;
                case HistoryEvent.EState.Completed:
                    clr = Color.gray;
                    break;
            }
            if (firstLine)
            {
                clr = Color.yellow;
            }

            DrawLine(ref pos, strState.SetColor(clr), 90);

            UIHelper.CurrentGuiStyle.normal.textColor = firstLine ? Color.yellow : UIHelper.clrCream;

            // Days until the event starts; starts in the past give negative values and show a grey
            // dash.
            int untilActivation = (historyEvent.StartDate - Game.timeLine.Date).Days;
            string nextActivationOut = untilActivation > -1 ? untilActivation.ToString("0") : "-".SetColor(Color.gray);
            string gameLevel = firstLine ? "Level" : historyEvent.GameLevel == -1 ? "-" : historyEvent.GameLevel.ToString();
            DrawLine(ref pos, gameLevel, 60);

            string strStart = firstLine ? "START" : nextActivationOut;
            DrawLine(ref pos, strStart, 60);

            string isDone = string.Empty;
            // Duration column: the full effect length for waiting or completed events, and the
            // days left until FinishDate for active ones.
            switch (historyEvent.State)
            {
                case HistoryEvent.EState.NotActive:
                    isDone = historyEvent.EffectTime.TotalDays.ToString("0");
                    break;
                case HistoryEvent.EState.Active:
                    isDone = (historyEvent.FinishDate - Game.timeLine.Date).TotalDays.ToString("0").SetColor(Color.cyan);
                    break;
                case HistoryEvent.EState.Completed:
                    isDone = historyEvent.EffectTime.TotalDays.ToString("0").SetColor(Color.gray);
                    break;
            }

            string duration = firstLine ? "DURAT" : isDone;
            DrawLine(ref pos, duration, 50);

            string saveEcoStr = firstLine ? "Save Eco" : historyEvent.SaveOldEconomy.ToString();
            DrawLine(ref pos, saveEcoStr, 60);

            string info = "INFO";

            if (!firstLine)
            {
                string economyInfo = historyEvent.EconomyInfoToString();

                UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleLeft;

                string npcInfo = historyEvent.NpcInfoToString();

                UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleLeft;

                info = economyInfo;

                if (!string.IsNullOrEmpty(info))
                {
                    info += " ";
                }

                info += npcInfo;
            }
            else
            {
                UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleCenter;
            }

            DrawLine(ref pos, info, 850);

            if (firstLine)
            {
                firstLine = false;
                UIHelper.CurrentGuiStyle.normal.textColor = UIHelper.clrCream;

                UIHelper.CurrentGuiStyle.alignment = TextAnchor.MiddleRight;
                --i;
            }
        }
    }

    /// <summary>
    /// Draws one cell at the current position with the current style and, unless disabled, moves x
    /// right by width plus one, so cells sit side by side.
    /// </summary>
    private void DrawLine(ref Rect pos, string text, int width, bool enableXOffset = true)
    {
        pos.width = width;

        GUI.Label(pos, text, UIHelper.CurrentGuiStyle);
        if (enableXOffset)
        {
            pos.x += width + 1;
        }
    }

    #endregion

    #region Save\Load

    /// <summary>
    /// Builds the data for a new game without touching instance state. Mandatory templates are
    /// always included, and each variable template only when Game.random.Value does not exceed
    /// rndEventsRatio. Every chosen variable guid is recorded so Load rebuilds the same selection,
    /// and every event gets a NotActive modifier record; the HistoryEvent objects themselves are
    /// not kept.
    /// </summary>
    public static HistoryEventManager.Data GetInitData()
    {
        HistoryEventManager.Data data = new HistoryEventManager.Data();

        data.variableGuidList = new List<string>();
        data.randomContextList = new List<HistoryEventContext>();
        data.modContextList = new List<HistoryEventModifiersContext>();
        List<HistoryEvent> historyEventList = new List<HistoryEvent>();

        List<HistoryEventContext> contextList = GetEventList(EventListHolder.eventList);
        foreach (HistoryEventContext context in contextList)
        {
            historyEventList.Add(new HistoryEvent(context, HistoryEvent.ECreatedType.Mandatory));
        }

        float variablePercentage = EventListHolder.rndEventsRatio;
        contextList = GetEventList(EventListHolder.eventRndList);

        foreach (HistoryEventContext context in contextList)
        {
            if (Game.random.Value > variablePercentage || context.isEnable == false)
            {
                continue;
            }

            data.variableGuidList.Add(context.strGuid);
            HistoryEvent historyEvent = new HistoryEvent(context, HistoryEvent.ECreatedType.Variability);
            historyEventList.Add(historyEvent);
        }

        foreach (HistoryEvent historyEvent in historyEventList)
        {
            HistoryEventModifiersContext modContext = new HistoryEventModifiersContext(historyEvent);
            modContext.state = HistoryEvent.EState.NotActive;
            data.modContextList.Add(modContext);
        }

        // Starting the random timer at the timeline start lets the first daily update already try
        // a random event.
        data.nextRndHistEventDate = GameTimeLine.startDate.ToBinary();

        return data;
    }

    /// <summary>
    /// The lists are new List objects, but the contexts inside are the same instances the manager
    /// keeps using.
    /// </summary>
    public HistoryEventManager.Data GetSaveData()
    {
        HistoryEventManager.Data data = new HistoryEventManager.Data();

        data.variableGuidList = new List<string>(_variableGuidList);
        data.randomContextList = new List<HistoryEventContext>(_rndContextList);
        data.modContextList = new List<HistoryEventModifiersContext>();
        foreach (HistoryEvent historyEvent in EventList)
        {
            data.modContextList.Add(new HistoryEventModifiersContext(historyEvent));
        }

        data.nextRndHistEventDate = NextRndHistoryEventDate.ToBinary();

        return data;
    }

    /// <summary>
    /// Rebuilds EventList from the holder templates rather than from saved contexts: first
    /// mandatory ones, then variable ones whose guid was saved, then the saved random contexts.
    /// Auction contexts are skipped when the auction manager no longer returns their auction. Saved
    /// modifier records are then matched by guid and applied, and events without a record keep
    /// their template state.
    /// </summary>
    public void Load(SaveGameData savedata)
    {
        HistoryEventManager.Data data = savedata.historyEventManagerData;

        _variableGuidList = new List<string>(data.variableGuidList);
        _rndContextList = new List<HistoryEventContext>(data.randomContextList);

        EventList = new List<HistoryEvent>();

        List<HistoryEventContext> contextList = GetEventList(EventListHolder.eventList);
        foreach (HistoryEventContext context in contextList)
        {
            EventList.Add(new HistoryEvent(context, HistoryEvent.ECreatedType.Mandatory));
        }

        contextList = GetEventList(EventListHolder.eventRndList);
        foreach (HistoryEventContext context in contextList)
        {
            if (!data.variableGuidList.Contains(context.strGuid))
            {
                continue;
            }

            EventList.Add(new HistoryEvent(context, HistoryEvent.ECreatedType.Mandatory));
        }

        contextList = data.randomContextList;
        foreach (HistoryEventContext context in contextList)
        {
            if (context.type == EHistoryEventType.Auction)
            {
                AuctionBase auction = Game.economyManager.auctionManager.GetAuctionByGuid(context.strGuid);

                if (auction == null)
                {
                    continue;
                }
            }

            EventList.Add(new HistoryEvent(context, HistoryEvent.ECreatedType.Random));
        }

        foreach (HistoryEvent eventItem in EventList)
        {
            HistoryEventModifiersContext modContext = data.modContextList.Find(x => x.strGuid == eventItem.strGuid);
            if (modContext != null)
            {
                eventItem.ApplyModifiers(modContext);
            }
        }

        EventList.Sort(ComparisonByStartDate);
        NextRndHistoryEventDate = new DateTime(data.nextRndHistEventDate);
    }

    /// <summary>
    /// Orders by StartDate ascending; List.Sort is not stable, so events with equal start dates may
    /// change relative order.
    /// </summary>
    private int ComparisonByStartDate(HistoryEvent left, HistoryEvent right)
    {
        if (left.StartDate < right.StartDate)
        {
            return -1;
        }

        return left.StartDate == right.StartDate ? 0 : 1;
    }

    #endregion
}
