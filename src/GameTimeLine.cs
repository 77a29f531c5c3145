/*
 * Keeps the game's calendar date and moves it forward from real frame time. Time runs either at a
 * fixed scale or, in advancing mode, in fixed steps until a chosen time event. Update adds elapsed
 * game time to _date and routes whole days through AddDays into DeltaDays. It then notifies tick,
 * minute, hour and day listeners whenever the matching stamp lags by more than one interval.
 * AdvanceTimeUntilEvent sets a flag mask and target times, and Update trims its steps to land on
 * those times. Load and GetSaveData carry the date, fractional days, pause state and flags through
 * Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class GameTimeLine
{
    [Serializable]
    public class Data
    {
        public long currentGameDate;
        public long lastUpdateDayStamp;
        public float cachedDays;
        public bool gameTimePaused;
        public ETimeEventFlags timeEventFlags;
    }

    public static readonly DateTime startDate = new DateTime(1860, 8, 25);
    public static readonly DateTime JudgmentDayDate = DateTime.MaxValue;
    public static readonly TimeSpan MiddayOffset = new TimeSpan(0, 12, 0, 0);
    public static readonly TimeSpan OneDayInterval = new TimeSpan(1, 0, 0, 0);
    public static readonly DateTimeUnityEditorSpan timeSpan50years = new DateTimeUnityEditorSpan(50, 0, 0);
    /// <summary>
    /// Multiplies dt in Update, which then divides by MathHelper.SecondsInDay to get game days, so
    /// doubling this value doubles the pace of game time.
    /// </summary>
    public static float realToGameScale = 15f;

    private readonly TimeSpan _oneTickInterval = new TimeSpan(0, 0, 0, 1);
    private readonly TimeSpan _oneMinuteInterval = new TimeSpan(0, 0, 1, 0);
    private readonly TimeSpan _oneHourInterval = new TimeSpan(0, 1, 0, 0);

    private readonly List<ITimeTickUpdateable> _oneTickListeners;
    private readonly List<ITimeMinuteUpdateable> _oneMinuteListeners;
    private readonly List<ITimeHourUpdateable> _oneHourListeners;
    private readonly List<ITimeDayUpdateable> _oneDayListeners;

    public int MonthsInGame
    {
        // Whole elapsed days divided by 30 with integer division, so 59 days gives 1 and 60 gives
        // 2.
        get { return (Date - startDate).Days / 30; }
    }

    public DateTime Date
    {
        get { return _date; }
    }

    public int DeltaDays
    {
        get { return _deltaDays; }
    }

    public float GameDays
    {
        // Fractional game days since startDate; event deadlines and score board day marks are
        // compared against it.
        get { return (float) ((_date - startDate).TotalMinutes / MathHelper.CnvDaysToMinutes); }
    }

    public float DayTime01
    {
        get
        {
            var time = _date.TimeOfDay;
            // Seconds are ignored: 18:30 gives 1110 / 1440 ≈ 0.771.
            return (time.Hours * 60 + time.Minutes) / (60 * 24f);
        }
        set
        {
            var time = _date.TimeOfDay;
            // Keeps the date and replaces the time of day. Example: 0.75 gives hours 18 and
            // minutes (int)1080 - 1080 = 0, so 18:00. Seconds end up zero, and 1.0 rolls over to
            // midnight of the next day.
            _date = _date.Subtract(time);
            var hours = (int) (value * 24);
            var minutes = (int) (value * 60 * 24) - hours * 60;

            _date = _date.Add(new TimeSpan(0, hours, minutes, 0));
        }
    }

    public float DayHour
    {
        get
        {
            var time = _date.TimeOfDay;
            return time.Hours + time.Minutes / 60f;
        }
    }

    public float sunRiseHour = 5f; // the hour of morning
    public float sunSetHour = 20f; // the hour of night

    public bool IsAdvancing
    {
        get { return _advancing; }
    }

    public bool Paused
    {
        get { return _paused; }
        set
        {
            // Assigning the current value does nothing and skips the top-panel refresh.
            if (_paused == value)
            {
                return;
            }

            _paused = value;
            if (UIManager.IsAlive && !Game.IsAction)
            {
                UIManager.instance.PanelTop.UpdateInfo();
            }
        }
    }

    private DateTime _date;
    private DateTime _lastTickStamp;
    private DateTime _lastMinuteStamp;
    private DateTime _lastHourStamp;
    private DateTime _lastDayStamp;
    private DateTime _advancingStartDate;
    private DateTime _advancingStopDate;
    private DateTime _advancingNearestOfficeTime;
    private DateTime _advancingNearestDayNightBorder;
    private int _deltaDays;

    private float _cachedDays; // amount of accumulated days
    private bool _paused;

    /// <summary>
    /// Default stop mask for AdvanceTimeUntilEvent when it is called without one; it is saved and
    /// loaded with the timeline.
    /// </summary>
    public ETimeEventFlags currentTimeEventFlags;
    /// <summary>
    /// Flags raised since the current advance began; cleared when a new advance starts.
    /// </summary>
    private ETimeEventFlags _timeEventFlags;
    /// <summary>
    /// Flags that end the current advance as soon as any of them is raised.
    /// </summary>
    private ETimeEventFlags _advancingMask;
    private bool _advancing;

    public GameTimeLine()
    {
        _timeEventFlags = 0;
        _advancingMask = 0;
        _oneTickListeners = new List<ITimeTickUpdateable>();
        _oneMinuteListeners = new List<ITimeMinuteUpdateable>();
        _oneHourListeners = new List<ITimeHourUpdateable>();
        _oneDayListeners = new List<ITimeDayUpdateable>();
        Reset();
    }

    public void Update(float dt)
    {
        // A pause or the world map freezes normal flow, but advancing mode below replaces dDays
        // with its own step.
        var timeScale = _paused || Game.IsWorldMap ? 0f : 1f;
        var dDays = dt * realToGameScale * timeScale / MathHelper.SecondsInDay;
        var refreshPanel = false;

        if (_advancing)
        {
            var advanceToEvent = false; // advanced to tick/minute/hour break?
            // While advancing, every frame moves by this fixed step regardless of dt or pause; the
            // checks below shorten it so it stops exactly on an event.
            dDays = MathHelper.CnvHoursToDays;
            var date = _date.AddDays(dDays);
            var duration = date - _advancingStartDate;

            // The first time an advance passes one hour after its start, the step is trimmed to
            // land on that hour. Example: a start of 10:00 and an untrimmed step ending at 11:20
            // give a duration of 1:20, so 20 minutes are removed and the date lands on 11:00.
            if (duration >= _oneHourInterval &&
                (_timeEventFlags & ETimeEventFlags.EveryHour) == 0)
            {
                RaiseEventFlags(ETimeEventFlags.EveryHour);
                dDays -= (float) (duration - _oneHourInterval).TotalDays;
                advanceToEvent = true;
                date = _date.AddDays(dDays);
                duration = date - _advancingStartDate;
            }
            if (duration.TotalHours > 8)
            {
                RaiseEventFlags(ETimeEventFlags.Every8Hours);
            }
            if (duration.TotalHours > 24)
            {
                RaiseEventFlags(ETimeEventFlags.EveryDay);
            }
            // Office and day/night borders count only when they are in the mask; the step is then
            // cut back to end exactly at the precomputed target time.
            if ((_advancingMask & ETimeEventFlags.OfficeOpenedOrClosed) != 0 &&
                date >= _advancingNearestOfficeTime)
            {
                RaiseEventFlags(ETimeEventFlags.OfficeOpenedOrClosed);
                dDays -= (float) (date - _advancingNearestOfficeTime).TotalDays;
                advanceToEvent = true;
                date = _date.AddDays(dDays);
            }
            if ((_advancingMask & ETimeEventFlags.DayNightStarted) != 0 &&
                date >= _advancingNearestDayNightBorder)
            {
                RaiseEventFlags(ETimeEventFlags.DayNightStarted);
                // date is not recomputed after this cut, because below it is read only in the stop
                // branch, and that branch skips it when advanceToEvent is true.
                dDays -= (float) (date - _advancingNearestDayNightBorder).TotalDays;
                advanceToEvent = true;
            }

            if ((_timeEventFlags & _advancingMask) != 0)
            {
                _advancing = false;
                if (!advanceToEvent)
                {
                    // RaiseEventFlags set _advancingStopDate to the date before this step, so date
                    // minus that date equals the whole step and dDays drops to about zero. A stop
                    // on an untrimmed flag such as Every8Hours therefore leaves the clock where it
                    // was.
                    dDays -= (float) (date - _advancingStopDate).TotalDays;
                }
                if (UIManager.IsAlive)
                {
                    UIManager.instance.PanelTop.UpdateEventsPanel(true);
                    refreshPanel = true;
                }
            }
            refreshPanel = true;
        }

        if (dDays > 0f)
        {
            // Example: _cachedDays 0.98 and dDays 0.05 give 1.03. The addition is undone and
            // AddDays applies it instead, moving the date by 0.05, setting DeltaDays to 1 and
            // leaving 0.03 cached.
            _cachedDays += dDays;
            if (_cachedDays >= 1f)
            {
                _cachedDays -= dDays;
                AddDays(dDays);
            }
            else
            {
                _date = _date.AddDays(dDays);
            }
        }

        // Listener notifications are suspended while Game.IsAction is true. The stamps are not
        // updated meanwhile, so the first update after it ends reports the whole gap.
        if (!Game.IsAction)
        {
            // The argument is the total whole seconds of the gap. A 1 min 5 s gap passes 65.
            if (_oneTickInterval < _date - _lastTickStamp)
            {
                var duration = _date - _lastTickStamp;
                _lastTickStamp = _date;
                // n is read once, so a listener registered during a callback is first called on
                // the next firing.
                for (int i = 0, n = _oneTickListeners.Count; i < n; i++)
                {
                    _oneTickListeners[i].OnTickUpdate((int) duration.TotalSeconds);
                }
            }

            if (_oneMinuteInterval < _date - _lastMinuteStamp)
            {
                var duration = _date - _lastMinuteStamp;
                _lastMinuteStamp = _date.Set0s0ms();
                for (int i = 0, n = _oneMinuteListeners.Count; i < n; i++)
                {
                    // Listeners get the gap truncated to whole minutes; a gap of 2 min 50 s passes
                    // 2.
                    _oneMinuteListeners[i].OnMinuteUpdate((int) duration.TotalMinutes);
                }
            }

            if (_oneHourInterval < _date - _lastHourStamp)
            {
                var duration = _date - _lastHourStamp;
                _lastHourStamp = _date.Set0m0s0ms();
                for (int i = 0, n = _oneHourListeners.Count; i < n; i++)
                {
                    // Passes the hours component of the gap rather than its total: a gap of 1 day
                    // 3 hours passes 3.
                    _oneHourListeners[i].OnHourUpdate(duration.Hours);
                }
            }

            if (OneDayInterval < _date - _lastDayStamp)
            {
                var duration = _date - _lastDayStamp;
                _lastDayStamp = _date.Date.Set0h0m0s0ms();
                for (int i = 0, n = _oneDayListeners.Count; i < n; i++)
                {
                    // Passes the whole days of the gap; a gap of 1 day 20 hours passes 1.
                    _oneDayListeners[i].OnDayUpdate(duration.Days);
                }

                _updateScoreRecords();
                UIManager.instance.UpdateUI();
            }
        }

        if (refreshPanel)
        {
            UIManager.instance.PanelTop.UpdateTime(true);
        }
    }

    /// <summary>
    /// Adds to both the date and the fraction counter. Once the counter reaches a whole day, its
    /// integer part becomes DeltaDays and only the fraction is kept. Example: 0.3 cached plus 1.8
    /// gives 2.1, so DeltaDays is 2 and 0.1 remains.
    /// </summary>
    public void AddDays(float days)
    {
        _cachedDays += days;
        _date = _date.AddDays(days);
        if (_cachedDays < 1f)
        {
            return;
        }

        _deltaDays = (int) _cachedDays;
        _cachedDays -= _deltaDays;
    }

    public void AdvanceTimeUntilEvent(ETimeEventFlags setMaskTo = ETimeEventFlags.None)
    {
        // Acts as a toggle: a call made during an advance cancels it and starts nothing.
        if (_advancing)
        {
            _advancing = false;
            return;
        }

        _timeEventFlags = ETimeEventFlags.None;
        // An explicit mask is used as given; otherwise currentTimeEventFlags is used with
        // GameOverEvent removed.
        _advancingMask = setMaskTo != ETimeEventFlags.None ? setMaskTo : currentTimeEventFlags;
        if (setMaskTo == ETimeEventFlags.None)
        {
            _advancingMask &= ~ETimeEventFlags.GameOverEvent;
        }

        _advancing = true;
        _advancingStopDate = _advancingStartDate = _date;

        if ((_advancingMask & ETimeEventFlags.DayNightStarted) != 0)
        {
            _advancingNearestDayNightBorder = _advancingStartDate.Set0h0m0s0ms();

            // Picks the next day/night border after the current hour. Example with daylife from 6
            // and nightlife from 22: at 03:00 the target is 06:00 today, at 14:00 it is 22:00
            // today, and at 23:00 it is 06:00 tomorrow.
            var hour = (int) _advancingStartDate.TimeOfDay.TotalHours;
            var extra = 0;
            if (hour < PersonPool.options.daylifeBeginHour)
            {
                extra = PersonPool.options.daylifeBeginHour;
            }
            else if (hour >= PersonPool.options.nightlifeBeginHour)
            {
                extra = PersonPool.options.daylifeBeginHour + 24;
            }
            else
            {
                extra = PersonPool.options.nightlifeBeginHour;
            }

            _advancingNearestDayNightBorder = _advancingNearestDayNightBorder.AddHours(extra);
        }

        if ((_advancingMask & ETimeEventFlags.OfficeOpenedOrClosed) != 0)
        {
            bool ok = false;
            _advancingNearestOfficeTime = _advancingStartDate;

            int townId = Game.player.CurrentNodeId;
            WorldMapTown town = Game.wmNodeManager.GetTown(townId);
            if(town != null)
            {
                double hour = _date.TimeOfDay.TotalMinutes / 60.0;
                
                List<float> hours = new List<float>();
                // Bit i of town.Buildings selects entry i of buildingDefArray.
                for(int i = 0; i < BuildingDescriptionHolder.BuildingKindQuantity; i++)
                {
                    if(((int) town.Buildings & (1 << i)) != 0) //town contains building, we don't neeed actual network id...
                    {
                        BuildingDescriptionHolder.BuildingDef def = Building.BuildingDescription.buildingDefArray[i];
                        if (!def.openingHours.x.Equals(def.openingHours.y)) //if openingHours is equal, building works 24/7
                        {
                            hours.Add(def.openingHours.x);
                            hours.Add(def.openingHours.y);
                        }
                    }
                }

                // After sorting, the first hour strictly later than now wins. Example: hours [8,
                // 18] at 19.5 match nothing, so the fallback below targets 08:00 tomorrow.
                hours.Sort();
                foreach (float h in hours)
                {
                    if (h > hour) //this opening hour matches condition
                    {
                        _advancingNearestOfficeTime = _advancingNearestOfficeTime.Set0h0m0s0ms().AddHours(h);
                        ok = true;
                        break;
                    }
                }

                //twon has no office, or town earlier had today opening hour
                if (!ok && hours.Count > 0)
                {
                    _advancingNearestOfficeTime = _advancingNearestOfficeTime.Set0h0m0s0ms().AddHours(24 + hours[0]); //next day, earliest building start 
                    ok = true;
                }
            }

            //in case that town don't have and buildings (or just has all findings 24/7)
            if (!ok)
            {
                // With no candidate time the office flag is removed from the mask, so this advance
                // ignores offices.
                _advancingMask &= ~ETimeEventFlags.OfficeOpenedOrClosed;
            }
        }
    }

    public void StopAdvancingTime()
    {
        _advancing = false;
    }

    /// <summary>
    /// Records the stop date as _date at the moment of raising; Update reads it when it ends an
    /// advance on an untrimmed flag.
    /// </summary>
    public void RaiseEventFlags(ETimeEventFlags flags)
    {
        _timeEventFlags |= flags;
        _advancingStopDate = _date;
    }

    /// <summary>
    /// Each register call ignores a listener that is already present and each unregister call
    /// ignores one that is absent; listeners are notified in registration order.
    /// </summary>
    public void RegisterOneTickListener(ITimeTickUpdateable listener)
    {
        if (!_oneTickListeners.Contains(listener))
        {
            _oneTickListeners.Add(listener);
        }
    }

    public void UnregisterOneTickListener(ITimeTickUpdateable listener)
    {
        if (_oneTickListeners.Contains(listener))
        {
            _oneTickListeners.Remove(listener);
        }
    }

    public void RegisterOneMinuteListener(ITimeMinuteUpdateable listener)
    {
        if (!_oneMinuteListeners.Contains(listener))
        {
            _oneMinuteListeners.Add(listener);
        }
    }

    public void UnregisterOneMinuteListener(ITimeMinuteUpdateable listener)
    {
        if (_oneMinuteListeners.Contains(listener))
        {
            _oneMinuteListeners.Remove(listener);
        }
    }

    public bool IsExistsHourListener(ITimeHourUpdateable listener)
    {
        return _oneHourListeners.Contains(listener);
    }

    public void RegisterOneHourListener(ITimeHourUpdateable listener)
    {
        if (!IsExistsHourListener(listener))
        {
            _oneHourListeners.Add(listener);
        }
    }

    public void UnregisterOneHourListener(ITimeHourUpdateable listener)
    {
        if (_oneHourListeners.Contains(listener))
        {
            _oneHourListeners.Remove(listener);
        }
    }

    public void RegisterOneDayListener(ITimeDayUpdateable listener)
    {
        if (!_oneDayListeners.Contains(listener))
        {
            _oneDayListeners.Add(listener);
        }
    }

    public void UnregisterOneDayListener(ITimeDayUpdateable listener)
    {
        if (_oneDayListeners.Contains(listener))
        {
            _oneDayListeners.Remove(listener);
        }
    }

    public static Data GetInitData()
    {
        var data = new Data();
        data.gameTimePaused = false;
        data.cachedDays = 0f;
        // A new game starts startTimeHoursOffset hours after startDate, at midday, and
        // lastUpdateDayStamp is set twelve hours earlier.
        var date = startDate.AddHours(SpecialModifiers.Context.startTimeHoursOffset);
        data.currentGameDate = (date + MiddayOffset).ToBinary();
        data.lastUpdateDayStamp = (date - MiddayOffset).ToBinary();
        data.timeEventFlags = SpecialModifiers.Context.timeEventFlags;
        return data;
    }

    public void Reset()
    {
        _date = startDate + MiddayOffset;
        _lastTickStamp = _date;
        _lastMinuteStamp = _date.Set0s0ms();
        _lastHourStamp = _date.Set0m0s0ms();
        _lastDayStamp = _date.Set0h0m0s0ms();
        _cachedDays = 0f;
    }

    public void Load([NotNull] SaveGameData data)
    {
        var timeLineData = data.timeLineData;
        _date = new DateTime(timeLineData.currentGameDate);
        // The stamps restart at the loaded date, so the first update after loading reports no gap
        // from the previous session.
        _lastTickStamp = _date;
        _lastMinuteStamp = _date.Set0s0ms();
        _lastHourStamp = _date.Set0m0s0ms();
        _lastDayStamp = _date.Set0h0m0s0ms();
        _cachedDays = timeLineData.cachedDays;
        _paused = timeLineData.gameTimePaused;
        currentTimeEventFlags = timeLineData.timeEventFlags;
        if (currentTimeEventFlags == ETimeEventFlags.None)
        {
            currentTimeEventFlags = SpecialModifiers.Context.timeEventFlags;
        }
    }

    public Data GetSaveData()
    {
        var data = new Data();
        data.currentGameDate = _date.ToBinary();
        // Stores the latest noon that is not after _date: at 14:00 it saves today's noon, at 09:00
        // yesterday's noon.
        if (_date.TimeOfDay >= MiddayOffset)
        {
            data.lastUpdateDayStamp = (_date.Date + MiddayOffset).ToBinary();
        }
        else
        {
            data.lastUpdateDayStamp = (_date.Date - OneDayInterval + MiddayOffset).ToBinary();
        }

        data.cachedDays = _cachedDays;
        data.gameTimePaused = _paused;
        data.timeEventFlags = currentTimeEventFlags;
        return data;
    }

    /// <summary>
    /// Calls every listener once with a zero gap, in tick, minute, hour, day order; FirstTimeUpdate
    /// exposes this.
    /// </summary>
    private void _updateAllTimeListeners()
    {
        for (int i = 0, n = _oneTickListeners.Count; i < n; i++)
        {
            _oneTickListeners[i].OnTickUpdate(0);
        }

        for (int i = 0, n = _oneMinuteListeners.Count; i < n; i++)
        {
            _oneMinuteListeners[i].OnMinuteUpdate(0);
        }

        for (int i = 0, n = _oneHourListeners.Count; i < n; i++)
        {
            _oneHourListeners[i].OnHourUpdate(0);
        }

        for (int i = 0, n = _oneDayListeners.Count; i < n; i++)
        {
            _oneDayListeners[i].OnDayUpdate(0);
        }
    }

    public void FirstTimeUpdate()
    {
        _updateAllTimeListeners();
    }

    private void _updateScoreRecords()
    {
        var context = SpecialModifiers.Context;
        for (int i = 0; i < context.scoreBoards.Length; i++)
        {
            var board = context.scoreBoards[i];
            var day = GameDays;
            // A board qualifies while GameDays lies in [dayMark, dayMark + 1.01), its sandbox
            // setting matches the game, and the player has no record with its id yet. That last
            // check stops it from being added again on a later day.
            if (day >= board.dayMark && day < board.dayMark + 1.01f
                                     && (Game.Instance.IsSandBox == board.sandbox)
                                     && (Game.player.ScoreRecord(board.id) == null))
            {
                Game.player.AddScoreRecord(board);
            }
        }
    }
}
