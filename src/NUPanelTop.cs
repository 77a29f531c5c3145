/*
 * Drives the top HUD bar. On wake it subscribes to the UI manager's update loop, to localization
 * and, when a timeline exists, to the one-minute tick; OnDestroy undoes these. OnEnterScene resets
 * the bar for the current scene, sets up station widgets and ends with UpdateInfo, which also runs
 * on every event update and refreshes shares, rail plant progress, town name, attitude and button
 * states. UpdateTime is throttled and caches the date text, and the money label is animated only
 * from CheckPlayerMoney. The events tab copies the timeline's time-event flags into toggles when
 * opened and writes them back as a bitmask when closed.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUPanelTop : NUBaseObject, IEventUpdateable, ITimeMinuteUpdateable, ILocalized
{
	public Text Shares;
	public Text Railplant;
	public Text Money;
	public Text DateText;
	public Text TimeText;
	public Text AMPMText;
	public Text Coal;
	public Text Cargo;
	public Text Passengers;
	public Text TownName;
	public GameObject AttitudeFlagObj;
	public Text Attitude;
	public Button WMTButton;
	public Image WMTIcon;
	public Sprite WorldMapIcon;
	public Sprite TownIcon;
	public Image SoundIcon;
	public Sprite SoundOnIcon;
	public Sprite SoundOffIcon;
	public Image MusicIcon;
	public Sprite MusicOnIcon;
	public Sprite MusicOffIcon;
	public NUToolTip TimeSkipButtonTooltip;
	public Toggle MainMenuButton;
	public Button SurrenderButton;
	public Transform DimmerTransform;
	public GameObject buttonsMenu;
	public GameObject eventsPanel;
	public GameObject buttonShowTownBuildingIcons;
	public Button loadGameButton;
	public Button saveGameButton;
	public NUAnimatedLabel animatedMoneyLabel;
	public NUStationButtonsPanel stationButtonsPanel;
	public NUEventPanelMgr eventPanelManager;

	/// <summary>
	/// Created on the first station entry that has a current town, then reused and refreshed;
	/// destroyed in OnDestroy.
	/// </summary>
	private NUPanelHistoryEventsIcons _panelHistoryEventsIcons;

	public Image imgAttitude;
	public Toggle skipTimeEventToggle;

	/// <summary>
	/// _coalTimeOfDay holds the last displayed time of day, and _prevDate the day whose text is
	/// cached in _txtDate, so labels are rewritten only when these change.
	/// </summary>
	private TimeSpan _coalTimeOfDay;
	private DateTime _prevDate;
	private string _txtDate;
	/// <summary>
	/// Last money value shown; CheckPlayerMoney starts an animation only when the player's money
	/// differs from it.
	/// </summary>
	private float _oldMoney;
	/// <summary>
	/// GameTime point after which UpdateTime may next read the clock.
	/// </summary>
	private float _prevCheckTime;

	#region Events Tab
	[Header("Events Tab")]
	public Toggle TS_OneHourPassed;
	public Toggle TS_EightHoursPassed;
	public Toggle TS_DayNightStarted;
	public Toggle TS_OneDayPassed;
	public Toggle TS_HealingOrRepairComplete;
	public Toggle TS_TaskChanged;
	public Toggle TS_EventStarted;
	#endregion

	#region GUI methods

	public static NUPanelTop Create()
	{
		GameObject newGameObject = Instantiate(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefPanelTop);
		newGameObject.transform.SetParent(UIManager.instance.NURoot, false);
		return newGameObject.GetComponent<NUPanelTop>();
	}

	[UsedImplicitly]
	private void Awake()
	{
		UIManager.instance.SubscribeForUpdate(this);
		LocalizationHelper.RegisterLocalized(this);
		if (Game.timeLine != null)
		{
			Game.timeLine.RegisterOneMinuteListener(this);
		}
	}

	public void OnEventUpdate()
	{
		UpdateInfo();
	}

	/// <summary>
	/// Unless forced, the clock is read at most once per second of GameTime: a check at time 10.2
	/// allows the next one only after 11.2. An unchanged time of day returns without touching the
	/// labels, and the date string is rebuilt only when the day changes, so most checks set just
	/// the time and AM/PM labels.
	/// </summary>
	public void UpdateTime(bool forced = false)
	{
		float s = GameTime.time.Time;
		if (_prevCheckTime < s || forced)
		{
			_prevCheckTime = s + 1f;
			TimeSpan t = Game.timeLine.Date.TimeOfDay;
			if (_coalTimeOfDay == t && !forced) { return; }
			_coalTimeOfDay = t;
			if (!Game.timeLine.Date.IsTheSameDay(_prevDate) || forced)
			{
				_prevDate = Game.timeLine.Date;
				_txtDate = UIHelper.DateToString(Game.timeLine.Date);
			}

			DateText.text = _txtDate;
			TimeText.text = UIHelper.HoursToString(t, false);
			AMPMText.text = UIHelper.AMPM(t);
		}
	}

	public void UpdateTrainMovementDependingValues()
	{
		AttitudeFlagObj.SetActive(Game.player.CurrentTown != null);
	}

	public override void Show(bool showState = true)
	{
		if (showState)
		{
			UpdateTime(true);
			// Saving and loading are both blocked when the NoSaves difficulty flag is set or
			// during the preface.
			saveGameButton.interactable = (Game.player.DifficultyFlags & EHardcoreOptions.NoSaves) == 0 && !Game.IsPreface;
			loadGameButton.interactable = (Game.player.DifficultyFlags & EHardcoreOptions.NoSaves) == 0 && !Game.IsPreface;
		}

		// SetActive is called only when the state really changes.
		if (gameObject.activeSelf != showState)
		{
			gameObject.SetActive(showState);
		}
	}

	public void OnEnterScene()
	{
		// In the world-map debug test with the world map visible, only the station buttons and
		// market panel are hidden and the rest of the setup is skipped.
		if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.worldMapTest && WorldMapSwitcher.Instance.IsVisible)
		{
			stationButtonsPanel.gameObject.SetActive(false);
			UIManager.instance.MarketGoodsPanel.gameObject.SetActive(false);
			return;
		}

		skipTimeEventToggle.isOn = false;
		// Sets the money label without animation, so entering a scene does not animate from an old
		// amount; later changes go through CheckPlayerMoney.
		_oldMoney = Game.player.Money;
		animatedMoneyLabel.SetValue(_oldMoney);
		stationButtonsPanel.gameObject.SetActive(false);
		UIManager.instance.MarketGoodsPanel.gameObject.SetActive(false);
		AttitudeFlagObj.SetActive(Game.player.CurrentTown != null && Game.player.CurrentTown.government.Org != null);

		// OpenPanel runs before the node lookup, so it happens even when the node is missing; a
		// missing node then returns before UpdateInfo and the events panel update.
		UIManager.instance.MarketGoodsPanel.OpenPanel();

		WorldMapNode node = Game.wmNodeManager.GetNode(Game.player.CurrentNodeId);
		if (node == null ) { return; }

		if (Game.IsStation)
		{
			ShowEventsPanel();
			
			// Station buttons appear only for real towns; they were hidden above for every other
			// case.
			if (node.IsRealTown)
			{
				stationButtonsPanel.gameObject.SetActive(true);
				stationButtonsPanel.Init(Station.Instance.StationMode);

			}
			Game.historyEventManager.UpdateTownIcons();

            
			WorldMapTown town = Game.player.CurrentTown;
			if (town != null)
			{
				// Created once and afterwards only updated, so later station entries reuse the
				// same icons.
				if (_panelHistoryEventsIcons == null)
				{
					_panelHistoryEventsIcons = new NUPanelHistoryEventsIcons(town, true);
				}
				else
				{
					_panelHistoryEventsIcons.Update(MathHelper.Vec3Zero);
				}
			}

			UIManager.instance.MarketGoodsPanel.gameObject.SetActive(true);
			UIManager.instance.MarketGoodsPanel.IsRealTown = node.IsRealTown;
			UIManager.instance.MarketGoodsPanel.CheckState();
		}
		UpdateInfo();
		// The events panel is fully rebuilt only when the world map is shown.
		UpdateEventsPanel(Game.IsWorldMap);
	}

	public void UpdateInfo()
	{
		SurrenderButton.gameObject.SetActive(Game.IsAction);

		// Both values are shown as percentages, for example 40 becomes "40%".
		int railPlantProgress = Game.questManager.CounterValue(Game.player.DLC_1_TotalProgressCounter);
		Railplant.text = railPlantProgress + "%";
		int shares = Game.economyManager.shareManager.WalterShares();
		Shares.text = shares + "%";

		var currentTownName = Game.wmNodeManager.CurrentStationCaption;
		if (!string.IsNullOrEmpty(currentTownName))
		{
			var prettyName = currentTownName.Localize(ELCategory.Name);
			if (!string.IsNullOrEmpty(prettyName))
			{
				// Upper-cases only the first character of the localized name. For example, "abc"
				// becomes "Abc".
				char firstLetterUC = char.ToUpper(prettyName[0]);
				prettyName = firstLetterUC + prettyName.Substring(1);
			}

			TownName.text = prettyName;
			WorldMapTown town = Game.player.CurrentTown;
			if (town != null)
			{
				int attitude = town.government.UIAttitude(0);
				Attitude.text = attitude.ToString("0");
				imgAttitude.sprite = UIHelper.GetAttitudeSprite(attitude);

				if (_panelHistoryEventsIcons != null)
				{
					_panelHistoryEventsIcons.Update(MathHelper.Vec3Zero);
					_panelHistoryEventsIcons.Show(town.IsNpcTown == false && Game.IsStation);
				}
			}
		}

		// The button icon shows the destination: the town icon while on the world map, the world
		// map icon elsewhere.
		WMTIcon.sprite = Game.IsWorldMap ? TownIcon : WorldMapIcon;
		var isNotWorldMapTrainMoving = WorldMap.instance == null || WorldMap.instance.IsTrainMoving == false;
		// Usable only with a current town and the WM_Button feature enabled, and then either at a
		// station or on the world map with the train stopped.
		WMTButton.interactable = Game.wmNodeManager.CurrentTown != null && Game.featureManager.FeatureValue(new CustomWhatKey("WM_Button"), true) && (Game.IsStation || (Game.IsWorldMap && isNotWorldMapTrainMoving));
		// The main menu is locked while the world-map train moves; OnMainMenuButtonClicked checks
		// the same condition.
		MainMenuButton.interactable = isNotWorldMapTrainMoving;

		// Unforced, so the one-second throttle in UpdateTime still applies.
		UpdateTime();
		UIManager.instance.MarketGoodsPanel.CheckState();
	}

	public void ShowEventsPanel()
	{
		eventPanelManager.ShowPanels();
	}

	public void SwitchToQuestPanel()
	{
		eventPanelManager.QuestsToggleButton.isOn = true;
	}

	public void UpdateEventsPanel(bool forceRebuild = false)
	{
		eventPanelManager.UpdateInfo(forceRebuild);
	}

	#endregion

	#region Button Handlers
	public void OnReputationButtonClicked()
	{
		UIManager.instance.ReputationDialog.Show(true);
	}

	public void OnMoneyButtonClick()
	{
		if (Game.IsPreface) { return; }
		UIManager.instance.Economy.Show(true);
	}

	public void OnTasksButtonClicked()
	{
		UIManager.instance.JournalDialog.Show(-1, string.Empty);
	}

	public void OnSharesButtonClicked()
	{
		UIManager.instance.SharesDialog.Show(true);
	}

	public void OnRailplantButtonClicked()
	{
		UIManager.instance.Dlc1GoalsDialog.Show(true);
	}

	public void OnWorldMapButtonClicked()
	{
		WorldMap.EnterWorldMapOrTown();
	}

	public void OnTimeOptionsButtonClicked()
	{
		// Opening the tab loads the toggles from the timeline's flags; closing it writes the
		// toggle states back, so changes made in the tab are stored when it closes.
		eventsPanel.SetActive(!eventsPanel.activeSelf);
		if (eventsPanel.activeSelf)
		{
			InitEventTab();
		}
		else
		{
			SaveTimeEventMask();
		}
	}

	public void OnTimeSkipButtonClicked()
	{
		// Clears the skip toggle before advancing time to the next event.
		skipTimeEventToggle.isOn = false;
		Game.timeLine.AdvanceTimeUntilEvent(0);
	}

	public void ShowDownMenu(bool on)
	{
		buttonsMenu.SetActive(on);
	}
	#endregion

	#region Main Menu Handlers
	public void OnMainMenuButtonClicked()
	{
		if (WorldMap.instance == null || WorldMap.instance.IsTrainMoving == false)
		{
			UIManager.instance.MainMenuDialog.Show(true);
		}
	}

	public void OnClickTrainCargoButton()
	{
		if (Game.IsPreface) { return; }
		UIManager.instance.PlayerStaff.Show(true);
	}

	public void OnMMRestartButtonClicked()
	{
	}

	public void OnMMSurrenderButtonClicked()
	{
	}

	public void OnMMLoadGameButtonClicked()
	{
		MainMenuButton.isOn = false;
	}
	public void OnMMSaveGameButtonClicked()
	{
		MainMenuButton.isOn = false;
	}
	#endregion

	public void LocalizationChanged()
	{
		// Skipped while inactive in the hierarchy; the forced UpdateTime rebuilds the cached date
		// text in the new language.
		if (gameObject.activeInHierarchy)
		{
			UpdateInfo();
			UpdateTime(true);
			eventPanelManager.UpdateInfo(true);
		}
	}

	[UsedImplicitly]
	private void OnDestroy()
	{
		if (_panelHistoryEventsIcons != null)
		{
			_panelHistoryEventsIcons.Destroy();
		}
		// Unsubscribes from updates only while the UI manager still exists.
		if (UIManager.IsAlive) { UIManager.instance.UnSubscribeForUpdate(this); }
		LocalizationHelper.UnregisterLocalized(this);
		Game.timeLine.UnregisterOneMinuteListener(this);
		animatedMoneyLabel.Clear();
	}

	public void OnMinuteUpdate(int minutes)
	{
		UpdateTime();
	}

	public void CheckPlayerMoney()
	{
		float newMoney = Game.player.Money;
		// Compared with a float tolerance helper, so tiny differences do not start an animation.
		if (MathHelper.AreFloatsEqual(_oldMoney, newMoney))
		{ return; }
		_oldMoney = newMoney;
		animatedMoneyLabel.SetValueAnimated(newMoney);
	}

	public void InitEventTab()
	{
		var flags = Game.timeLine.currentTimeEventFlags;
		TS_OneHourPassed.isOn = flags.IsSet(ETimeEventFlags.EveryHour);
		TS_EightHoursPassed.isOn = flags.IsSet(ETimeEventFlags.Every8Hours);
		TS_DayNightStarted.isOn = flags.IsSet(ETimeEventFlags.DayNightStarted);
		TS_OneDayPassed.isOn = flags.IsSet(ETimeEventFlags.EveryDay);
		TS_HealingOrRepairComplete.isOn = flags.IsSet(ETimeEventFlags.HealingOrRepairComplete);
		TS_TaskChanged.isOn = flags.IsSet(ETimeEventFlags.QuestChanged);
		TS_EventStarted.isOn = flags.IsSet(ETimeEventFlags.EventStarted);

		// When the skip toggle is off, the tooltips are not refreshed.
		if (!skipTimeEventToggle.isOn)
		{ return; }

		// Tooltip texts are looked up from fixed keys each time the tab opens with the skip toggle
		// on.
		TS_OneHourPassed.GetComponent<NUToolTip>().text = "TimeSkip_OneHourPassed_Tooltip".Localize(ELCategory.Tooltip);
		TS_EightHoursPassed.GetComponent<NUToolTip>().text = "TimeSkip_EightHoursPassed_Tooltip".Localize(ELCategory.Tooltip);
		TS_DayNightStarted.GetComponent<NUToolTip>().text = "TimeSkip_DayNightStarted_Tooltip".Localize(ELCategory.Tooltip);
		TS_OneDayPassed.GetComponent<NUToolTip>().text = "TimeSkip_OneDayPassed_Tooltip".Localize(ELCategory.Tooltip);
		TS_HealingOrRepairComplete.GetComponent<NUToolTip>().text = "TimeSkip_HealingOrRepairComplete_Tooltip".Localize(ELCategory.Tooltip);
		TS_TaskChanged.GetComponent<NUToolTip>().text = "TimeSkip_TaskChanged_Tooltip".Localize(ELCategory.Tooltip);
		TS_EventStarted.GetComponent<NUToolTip>().text = "TimeSkip_EventStarted_Tooltip".Localize(ELCategory.Tooltip);
	}

	public void SaveTimeEventMask()
	{
		// Packs the toggles into bits 1 to 64 in the same order that InitEventTab reads them; for
		// example, with only the one-hour and one-day toggles on the mask is 1 | 8 = 9.
		var flags = (ETimeEventFlags)((TS_OneHourPassed.isOn ? 1 : 0) |
					(TS_EightHoursPassed.isOn ? 2 : 0) |
					(TS_DayNightStarted.isOn ? 4 : 0) |
					(TS_OneDayPassed.isOn ? 8 : 0) |
					(TS_HealingOrRepairComplete.isOn ? 16 : 0) |
					(TS_TaskChanged.isOn ? 32 : 0) |
					(TS_EventStarted.isOn ? 64 : 0));
		// Replaces the timeline's whole mask, so any bit without a toggle here ends up cleared.
		Game.timeLine.currentTimeEventFlags = flags;
	}
}
