/*
 * Drives a two-part event panel: one panel for tasks (quests, bank operations, fees) and one for
 * events and announcements, each under its own toggle button. The two panels are found lazily
 * through the Tasks and Events properties. The object registers with the game timeline for ticks.
 * On each tick it either rebuilds both panels when a rebuild is pending, or refreshes their times
 * on a throttled interval. Toggle states are kept in Options, and a closed button is highlighted
 * while its panel has blinking entries.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUEventPanelMgr : NUBaseObject, IEventUpdateable, ITimeTickUpdateable
{
    public Toggle       QuestsToggleButton;
    public Toggle       EventsToggleButton;
    public NUHighlight  questsButtonHilight;
    public NUHighlight  eventsButtonHilight;
    
    /// <summary>
    /// Filled by _initPanels on first access through Tasks or Events; code elsewhere should read
    /// those properties, not these fields.
    /// </summary>
    private NUEventPanel _tasks;
    private NUEventPanel _events;
    
    /// <summary>
    /// Seconds of frame time gathered since the last refresh; reset on each rebuild or time update.
    /// </summary>
    private float _curTime = 0;
    /// <summary>
    /// Starts true so the first tick builds both panels from scratch.
    /// </summary>
    private bool _needRebuild = true;
    /// <summary>
    /// Base refresh interval in seconds; OnTickUpdate multiplies it by 10 while the timeline is
    /// advancing.
    /// </summary>
    private float _nextUpdateTime = 0.1f;

    private void _initPanels()
    {
        // Passing true also finds inactive children, so this works while the panels are collapsed.
        // It relies on at least two panels, in hierarchy order, with tasks first and events
        // second.
        var panels = transform.GetComponentsInChildren<NUEventPanel>(true);
        _tasks  = panels[0];
        _events = panels[1];
        
        // The allowed set is a combination of flag values, so each panel shows only the kinds
        // listed here.
        _tasks.allowedEvents = NUEventPanel.EEventType.Quests | NUEventPanel.EEventType.BankOps | NUEventPanel.EEventType.Fees;
        _tasks.noContentMessage.text = "No Tasks".Localize( ELCategory.UGUI );

        _events.allowedEvents = NUEventPanel.EEventType.Events | NUEventPanel.EEventType.Announcements;
        _events.noContentMessage.text = "No Events".Localize( ELCategory.UGUI );
    }

    private NUEventPanel Tasks
    {
        get
        {
            if( _tasks == null )
                _initPanels();

            return _tasks;
        }
    }

    private NUEventPanel Events
    {
        get
        {
            if( _events == null )
                _initPanels();

            return _events;
        }
    }

    public override void Show(bool showState = true)
    {
        // Calls SetActive only when the state actually changes.
        if (gameObject.activeSelf != showState)
            gameObject.SetActive(showState);
    }

	public void Awake()
	{
	    if( Game.timeLine != null )
            Game.timeLine.RegisterOneTickListener( this );
	}

    public void Start()
    {
        // collapse panels
        var questsPanel = transform.FindChild("QuestsButton/Panel").gameObject;
        var eventsPanel = transform.FindChild("EventsButton/Panel").gameObject;

        // do not animate panels
        questsPanel.SetActive(false);
        eventsPanel.SetActive(false);

        QuestsToggleButton.isOn = Options.QuestPanelShown;
        // At most one panel starts open: if both options are true, quests wins and events is
        // forced off.
        EventsToggleButton.isOn = !QuestsToggleButton.isOn && Options.EventPanelShown;

        // do not animate panels
        questsPanel.SetActive(QuestsToggleButton.isOn);
        eventsPanel.SetActive(EventsToggleButton.isOn);
    }

    public void ShowPanels()
    {
        QuestsToggleButton.isOn = Options.QuestPanelShown;
        EventsToggleButton.isOn = !QuestsToggleButton.isOn && Options.EventPanelShown;
    }

    public void UpdateInfo( bool forceRebuild = false )
    {
        // Marks the panels dirty. Without forceRebuild, the rebuild waits for the next tick,
        // unless the timeline is paused or advancing, in which case it runs right away.
        _needRebuild = true;

        if( forceRebuild )
        {
            // Clearing first means the rebuild below starts from empty panels.
            Tasks.ClearPanel();
            Events.ClearPanel();

            // _needRebuild is already true here, so this call always takes the rebuild branch and
            // resets the timer.
            OnTickUpdate(0);
        }
        else if (Game.timeLine.Paused || Game.timeLine.IsAdvancing)
            OnTickUpdate(0);
    }

    public void OnTickUpdate( int ticks )
    {
        // Counts real frame time, not the ticks argument, so the throttle works in seconds.
        _curTime += Time.deltaTime;

        // Example: with the 0.1 s base, times refresh every 1 s while advancing and every 0.1 s
        // otherwise.
        var updateTime = Game.timeLine.IsAdvancing ? _nextUpdateTime * 10f : _nextUpdateTime;

        if( _curTime > updateTime ||
            _needRebuild )
        {
            _curTime = 0;

            if( _needRebuild )
            {
                Tasks   .RebuildPanel();
                Events  .RebuildPanel();

                _needRebuild = false;
            }
            else
            {
                Tasks   .UpdateTime();
                Events  .UpdateTime();
            }
        }

        _updateBlinking();
    }
    
    public void OnQuestsButtonToggleв(bool on)
    {
        Options.QuestPanelShown = on;
        _updateBlinking();
    }
    
    public void OnEventsButtonToggleв(bool on)
    {
        Options.EventPanelShown = on;
        _updateBlinking();
    }

    private void _updateBlinking()
    {
        // Highlights a button only when its panel is closed and has at least one blinking entry.
        questsButtonHilight.enabled = !QuestsToggleButton.isOn && Tasks.BlinkingCount > 0;
        eventsButtonHilight.enabled = !EventsToggleButton.isOn && Events.BlinkingCount > 0;
    }
    
    public void OnEventUpdate()
    {
        // Timeline events route through UpdateInfo without forcing a clear.
        UpdateInfo();
    }

    [UsedImplicitly]
    private void OnDestroy()
    {
        Game.timeLine.UnregisterOneTickListener( this );
    }
}
