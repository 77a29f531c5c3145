/*
 * Models one scheduled world event: its time window, affected towns, goods changes, quests, mail
 * and the text shown for it. A constructor copies a HistoryEventContext, and an auction
 * constructor also pulls its company and start price. InitQuests spawns the event's quests and
 * ties each quest's first phase back to this event's GUID. Setting State to Active runs Apply,
 * which pushes the event into the economy, NPC and map managers and marks towns. Completing it
 * unmarks the towns. The text properties fill placeholders such as {effectTime} and {townList}
 * through ReplaceText, using the event's current towns, goods and Wanted data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class HistoryEvent
{
	#region Enums
	/// <summary>
	/// Lifecycle stage; the State setter rejects assigning the same stage again.
	/// </summary>
	public enum EState
	{
		NotActive,
		Active,
		Completed
	}

	/// <summary>
	/// How the event came about; Random events are gated by a different feature flag from the
	/// others when activated.
	/// </summary>
	public enum ECreatedType
	{
		Mandatory,
		Variability,
		Random
	}
	#endregion

	#region Private Fields
	private readonly string _futureText;
	private readonly string _description;
	private EState _state;

	/// <summary>
	/// Read by ReplaceText to choose between the highlight color and a default Color; it is only
	/// ever set inside CaptionForDialog, which ends by setting it to true.
	/// </summary>
	private bool _enableHighlight;

	/// <summary>
	/// Spawners run by InitQuests without a town; each must yield quests or initialization fails.
	/// </summary>
	private readonly List<QuestSpawner> _eventQuestSpawners;
	/// <summary>
	/// Spawners run by InitQuests with the first town in TownIdList as their "town" value.
	/// </summary>
	private readonly List<QuestSpawner> _townQuestSpawners;
	private readonly TownRef[] _townFractionArray;
	private readonly MailRef _mailRef;

	/// <summary>
	/// Shared lazy caches keyed by type, built once from the HistoryEventTypeHolder prefab.
	/// </summary>
	private static Dictionary<EHistoryEventType, HistoryEventTypeHolder.TypeData> _typeDescriptorMap;
	private static Dictionary<EHistoryEventRndType, HistoryEventTypeHolder.RndTypeData> _typeRndDescriptorMap;

	private Color HighlightColor {
		get {
			return UIHelper.ClrHighlight;
		}
	}
	#endregion

	#region Public Fields
	public QuestCheckList finishCondition;
	#endregion

	#region Public Save Fields
	/// <summary>
	/// Target and two town names for Wanted events, filled either from spawned quest values or from
	/// the NPC list in Apply.
	/// </summary>
	[Serializable]
	public class WantedInfo
	{
		public PersonRef targetPerson;
		public string townA;
		public string townB;

		public WantedInfo()
		{
			targetPerson = new PersonRef();
		}

		/// <summary>
		/// Copies the person into a new PersonRef so the restored event does not share it with the
		/// save context.
		/// </summary>
		public WantedInfo(WantedInfo other)
		{
			targetPerson = new PersonRef(other.targetPerson);
			townA = other.townA;
			townB = other.townB;
		}
	};
	#endregion

	#region Public Properties
	public string Name { get; private set; }
	public bool ShowFinish { get; private set; }
	public EHistoryEventType Type { get; private set; }
	public ECreatedType CreatedType { get; private set; }
	public DateTime StartDate { get; private set; }
	public DateTime FinishDate { get; private set; }
	public string strGuid { get; private set; }
	public List<int> TownIdList { get; private set; }
	public EconomyGoodsWithTypeContext[] GoodsArray { get; private set; }
	public EFraction NewFraction { get; private set; }
	public bool IsActive { get { return State == EState.Active; } }
	public NPCItemFList NpcList { get; private set; }
	public WantedInfo Wanted { get; private set; }
	public bool IsReviewed { get; set; }
	public bool IsShow { get; set; }
	public bool SaveOldEconomy { get; set; }

	//for Auction
	public string CompanyName { get; private set; }
	public float PriceStart { get; private set; }

	public int GameLevel { get; private set; }

	public EventPanelItemState PanelState { get; set; }
	public string ToolTipText { get; private set; }

	/// <summary>
	/// Length of the whole window, independent of the current game date.
	/// </summary>
	public TimeSpan EffectTime {
		get {
			return FinishDate - StartDate;
		}
	}

	/// <summary>
	/// These economy-only types have no town marker and no info-panel message.
	/// </summary>
	public bool IsHeaden {
		get {
			return (Type == EHistoryEventType.Consumption ||
					Type == EHistoryEventType.Production ||
					Type == EHistoryEventType.GoodsNeutral);
		}
	}
	#endregion

	#region Ctor
	/// <summary>
	/// Builds an auction event. FinishDate is StartDate plus the context's effect time, goods are
	/// empty and no quest spawners or description are set.
	/// </summary>
	public HistoryEvent(HistoryEventContext context, AuctionBase auction)
	{
		CreatedType = ECreatedType.Random;
		StartDate = context.startDate.SystemDateTime;
		FinishDate = StartDate + context.effectTime.SystemTimeSpan;
		strGuid = context.strGuid;
		Type = context.type;
		ShowFinish = true;
		Name = context.name;
		_futureText = context.futureEffectToHistory;
		PanelState = EventPanelItemState.Expanded;
		IsShow = true;
		// Falls back to the auction's description when no company is attached.
		CompanyName = auction.Company != null ? auction.Company.Name : auction.Description;
		PriceStart = auction.PriceStart;
		TownIdList = GetTownIdList(context.townArray);
		GoodsArray = new EconomyGoodsWithTypeContext[0];
		Wanted = new WantedInfo();
		SaveOldEconomy = context.saveOldEconomy;

		// Only Mail events keep a mail copy; Apply spawns it on activation.
		if (Type == EHistoryEventType.Mail) {
			_mailRef = new MailRef(context.mailRef);
		}

		finishCondition = new QuestCheckList(context.finishCondition);
	}

	/// <summary>
	/// Builds a planned or variability event from its context, keeping the context's FinishTime as
	/// given.
	/// </summary>
	public HistoryEvent(HistoryEventContext context, ECreatedType createdType = ECreatedType.Mandatory)
	{
		CreatedType = createdType;
		StartDate = context.startDate.SystemDateTime;
		FinishDate = context.FinishTime;
		strGuid = context.strGuid;
		Type = context.type;
		ShowFinish = context.showFinishData;
		Name = context.name;
		_futureText = context.futureEffectToHistory;
		_description = context.description;
		NpcList = context.npcList;
		NewFraction = context.newFraction;
		GameLevel = context.gameLevel;
		SaveOldEconomy = context.saveOldEconomy;

		// Copies the spawner lists so later changes to the context do not affect this event; null
		// becomes an empty list.
		_eventQuestSpawners = context.eventQuestSpawners != null ? new List<QuestSpawner>(context.eventQuestSpawners) : new List<QuestSpawner>();
		_townQuestSpawners = context.townQuestSpawners != null ? new List<QuestSpawner>(context.townQuestSpawners) : new List<QuestSpawner>();

		GoodsArray = context.goodsArray;
		_townFractionArray = context.townFractionArray;

		PanelState = EventPanelItemState.Expanded;
		IsShow = true;
		TownIdList = GetTownIdList(context.townArray);
		Wanted = new WantedInfo();

		if (Type == EHistoryEventType.Mail) {
			_mailRef = new MailRef(context.mailRef);
		}

		finishCondition = new QuestCheckList(context.finishCondition);
	}
	#endregion

	#region Public static utility functions
	/// <summary>
	/// Lazily fills the random-type map on first call and returns the entry for the type, or the
	/// holder's empty descriptor when it is missing. Duplicate types in the prefab list keep the
	/// first entry. If the holder component is absent, the map stays empty for the rest of the run
	/// because it is no longer null.
	/// </summary>
	public static HistoryEventTypeHolder.RndTypeData GetRndTypeDescriptor(EHistoryEventRndType type)
	{
		if (_typeRndDescriptorMap == null) {
			_typeRndDescriptorMap = new Dictionary<EHistoryEventRndType, HistoryEventTypeHolder.RndTypeData>();
			HistoryEventTypeHolder holder = SpecialModifiersGUI.Context.PrefHistoryEventTypes.GetComponent<HistoryEventTypeHolder>();
			if( holder != null)
			{
				foreach (HistoryEventTypeHolder.RndTypeData data in holder.rndEventList) {
					if (_typeRndDescriptorMap.ContainsKey(data.type)) {
						continue;
					}
					_typeRndDescriptorMap.Add(data.type, data);
				}
			}
		}

		return _typeRndDescriptorMap.ContainsKey(type) ? _typeRndDescriptorMap[type] : HistoryEventTypeHolder.GetEmptyRndDescriptor();
	}

	/// <summary>
	/// Same lazy lookup as GetRndTypeDescriptor but over the holder's main type list.
	/// </summary>
	public static HistoryEventTypeHolder.TypeData GetTypeDescriptor(EHistoryEventType type)
	{
		if (_typeDescriptorMap == null) {
			_typeDescriptorMap = new Dictionary<EHistoryEventType, HistoryEventTypeHolder.TypeData>();
			HistoryEventTypeHolder holder = SpecialModifiersGUI.Context.PrefHistoryEventTypes.GetComponent<HistoryEventTypeHolder>();
			if (holder != null) {
				foreach (HistoryEventTypeHolder.TypeData data in holder.list) {
					if (_typeDescriptorMap.ContainsKey(data.type)) {
						continue;
					}

					_typeDescriptorMap.Add(data.type, data);
				}
			}			
		}

		return _typeDescriptorMap.ContainsKey(type) ? _typeDescriptorMap[type] : HistoryEventTypeHolder.GetEmptyDescriptor();
	}
	#endregion

	#region Properties

	/// <summary>
	/// True only for a not-yet-activated event whose window contains the current date.
	/// </summary>
	public bool CanActivate {
		get {
			// валидный сценарий - заигранный сейв
			if (State != EState.NotActive) {
				return false;
			}
			return CanActivateByTime;
		}
	}

	private bool CanActivateByTime {
		// проверяем коректность времени начала события и его времени действия относительно игрового времени
		get { return StartDate <= Game.timeLine.Date && StartDate + EffectTime > Game.timeLine.Date; }
	}

	/// <summary>
	/// Returns null when no fraction towns are configured, but an empty list when all configured
	/// towns are null or unknown, so callers can tell the two cases apart.
	/// </summary>
	public List<int> TownIdForChangeFractionList {
		get {
			// список id ктои квестоых городов для смены 
			TownRef[] array = _townFractionArray;
			if (array == null || array.Length == 0) {
				return null;
			}

			List<int> townList = new List<int>();
			for (int i = 0, len = array.Length; i < len; ++i) {
				TownRef townRef = array[i];
				if (townRef == null) {
					continue;
				}

				int townId = WorldMap.TownIdByName(townRef.townName);
				if (townId == -1) {
					continue;
				}

				townList.Add(townId);
			}

			return townList;
		}
	}
	#endregion

	#region methods
	/// <summary>
	/// Goes through the State setter, so the towns are unmarked; completing twice only logs an
	/// error.
	/// </summary>
	public void Complete()
	{
		State = EState.Completed;
	}

	/// <summary>
	/// Ends on either condition: a non-empty finish check list that is satisfied, or the finish
	/// date reached.
	/// </summary>
	public bool IsOver {
		get {
			return (!finishCondition.IsEmpty && finishCondition.IsOk) || FinishDate <= Game.timeLine.Date;
		}
	}


	/// <summary>
	/// Assigning the current value logs an error and changes nothing.
	/// </summary>
	public EState State {
		get { return _state; }
		set {
			if (_state == value) {
				Debug.LogError("Wrong HE logic");
				return;
			}

			// When the matching feature flag (default true) is off, activation is silently dropped
			// and the state stays as it was.
			if (value == EState.Active) {
				if (CreatedType == ECreatedType.Random) {
					if (!Game.featureManager.FeatureValue(Game.featureManager.randomEventsEnabledKey, true)) {
						return;
					}
				}
				else {
					if (!Game.featureManager.FeatureValue(Game.featureManager.plannedEventsEnabledKey, true)) {
						return;
					}
				}
			}

			_state = value;
			// Apply must run before Update so the tooltip is built after the Wanted data and towns
			// are set.
			switch (_state) {
				case EState.Active:
					this.Apply();
					this.Update();
					Game.timeLine.RaiseEventFlags(ETimeEventFlags.EventStarted);
					break;
				case EState.Completed:
					RemoveEventFromTown();
					break;
			}
		}
	}

	/// <summary>
	/// Resolves town names to ids, skipping null refs and names that map to -1; never returns null.
	/// </summary>
	private List<int> GetTownIdList(TownRef[] townRefArray)
	{
		List<int> townId = new List<int>();
		if (townRefArray == null) {
			return townId;
		}

		for (int i = 0, leni = townRefArray.Length; i < leni; ++i) {
			TownRef td = townRefArray[i];
			if (td == null) {
				continue;
			}
			int tid = WorldMap.TownIdByName(td.townName);
			if (tid == -1) {
				continue;
			}
			townId.Add(tid);
		}

		return townId;
	}

	/// <summary>
	/// Returns false if any event spawner yields nothing, or if town spawners exist but no town is
	/// known or none of them yields quests. Each spawned quest gets a finish-event action on its
	/// first phase, which links it back to this event's GUID.
	/// </summary>
	public bool InitQuests()
	{
		bool success = true;

		float eventDurationDays = (float)this.EffectTime.TotalDays;

		if (_eventQuestSpawners != null && _eventQuestSpawners.Count > 0) {
			WariantFList context = new WariantFList();
			// Quests can read the full effect length in days as "eventDuration".
			context.Value<VValueFloat>("eventDuration", true).value = eventDurationDays;

			foreach (QuestSpawner spawner in _eventQuestSpawners) {
				List<Tuple<string,WariantFList>> spawnedQuests = spawner.SpawnMaximum(context);

				if (spawnedQuests == null || spawnedQuests.Count == 0) {
					// разрешаем событие только в том случаи, если квесты можно активировать
					success = false;
					// Stops at the first empty spawner; the town spawners are then skipped.
					break;
				}

				foreach (Tuple<string, WariantFList> tFList in spawnedQuests) {
					Quest quest = Game.questManager.QuestById(tFList.First);
					quest.CurrentPhases[0].beginActions.Add(QuestAction.FinishEventAction(this.strGuid));
				}
				
			}
		}

		if (!success) {
			return false;
		}


		if (_townQuestSpawners != null && _townQuestSpawners.Count > 0) {
			// With town spawners, success needs at least one of them to produce quests.
			success = false;

			if (TownIdList.Count > 0) {
				int townId = TownIdList[0];
				WariantFList context = new WariantFList();
				// установить контекст
				context.Value<VValueTownRef>("town", true).value = new TownRef(townId);
				context.Value<VValueFloat>("eventDuration", true).value = eventDurationDays;
				// Applied once before spawning so every town spawner sees the same town and
				// duration.
				context.ApplyValues();
				
				foreach (QuestSpawner spawner in _townQuestSpawners) {
					List<Tuple<string,WariantFList>> spawnedQuests = spawner.SpawnMaximum(context);
					if (spawnedQuests == null || spawnedQuests.Count == 0) {
						
					} else {
						foreach (Tuple<string, WariantFList> tFList in spawnedQuests) {
							Quest quest = Game.questManager.QuestById(tFList.First);
							if( quest.CurrentPhases.Count > 0 ) {
								quest.CurrentPhases[0].beginActions.Add(QuestAction.FinishEventAction(this.strGuid));
							}
							
						}
						success = true;

						// The first spawned quest's values define the target and two towns.
						// TownIdList is replaced by those towns, and killing the target becomes a
						// way to finish the event.
						if (Type == EHistoryEventType.Wanted) {
							PersonRef tref = spawnedQuests[0].Second.Value<VValuePersonRef>("targetPerson", true).value;
							Wanted.targetPerson = tref;
							Wanted.townA = spawnedQuests[0].Second.ApplyToText("{townA}", false, false, "#113311", "#551111");								
							Wanted.townB = spawnedQuests[0].Second.ApplyToText("{townB}", false, false, "#113311", "#551111");
							TownIdList.Clear();
							TownIdList.Add(WorldMap.TownIdByName(Wanted.townA));
							TownIdList.Add(WorldMap.TownIdByName(Wanted.townB));
							finishCondition.checkList.Add(QuestCheck.PersonIsDead(Wanted.targetPerson));
						}
					}
				}
			}
		}
		return success;

	}


	/// <summary>
	/// Restores saved runtime data. The backing field is assigned directly, so a saved Active state
	/// does not rerun Apply, spawn mail or raise the start flag; only the tooltip is rebuilt.
	/// </summary>
	public void ApplyModifiers(HistoryEventModifiersContext modContext)
	{
		_state = modContext.state;
		CreatedType = modContext.createdType;
		Wanted = new WantedInfo(modContext.wantedInfo);
		IsReviewed = modContext.isReviewed;
		TownIdList = new List<int>(modContext.townIdList);
		PanelState = modContext.panelState;
		CompanyName = modContext.companyName;
		PriceStart = modContext.priceStart;
		IsShow = modContext.isShow;
		finishCondition = new QuestCheckList(modContext.finishCondition);
		Update();
	}

	[Obsolete("Use new HistoryEventModifiersContext() instead")]
	public HistoryEventModifiersContext GetModifier()
	{
		return new HistoryEventModifiersContext(this);
	}

	/// <summary>
	/// Adds this GUID to each target town once and marks the town dirty; Epidemic also sets the
	/// town's epidemic flag. Does nothing while the event is not active.
	/// </summary>
	public void ApplyEventToTownView()
	{
		// headen events doesn't have visual model 
		if (IsHeaden) {
			return;
		}
		foreach (int townId in TownIdList) {
			if (!IsActive) {
				continue;
			}
			WorldMapTown town = Game.wmNodeManager.GetTown(townId);
			if (town == null || town.historyEventList.Contains(strGuid)) {
				continue;
			}
			town.historyEventList.Add(strGuid);
			town.IsDirty = true;
			if (Type == EHistoryEventType.Epidemic) {
				town.Epidemy = true;
			}
		}
	}

	/// <summary>
	/// Reverse of ApplyEventToTownView, run for every listed town regardless of state.
	/// </summary>
	public void RemoveEventFromTown()
	{
		foreach (int townId in TownIdList) {
			WorldMapTown town = Game.wmNodeManager.GetTown(townId);
			if (town == null) {
				continue;
			}
			town.historyEventList.Remove(strGuid);
			town.IsDirty = true;
			if (Type == EHistoryEventType.Epidemic) {
				town.Epidemy = false;
			}
		}
	}

	/// <summary>
	/// Shared by Apply to decide whether activation posts to the info panel.
	/// </summary>
	private bool EnableInfoMessage(EHistoryEventType type)
	{
		// prevent information in info panel about head events etc
		return type != EHistoryEventType.Wanted && type != EHistoryEventType.Auction && type != EHistoryEventType.Mail && !IsHeaden;
	}

	/// <summary>
	/// Runs on activation. It spawns mail, optionally posts the caption, and hands the event to the
	/// economy, NPC and map managers. It then handles NPC quests and Wanted data and finally marks
	/// towns and refreshes the event panel.
	/// </summary>
	private void Apply()
	{
		if (Type == EHistoryEventType.Mail) {
			Game.mailManager.SpawnMail(_mailRef);
		}

		if (HistoryEventManager.EventListHolder.enableInfoMessage && EnableInfoMessage(this.Type) && Options.ShowNotificationHistoryEvent) {
			UIManager.instance.InfoPanel.AddText(this.LocalizedCaption, false);
		}

		Game.economyManager.ApplyHistoryEvent(this);
		Game.wmNpcManager.ApplyHistoryEvent(this);
		Game.wmNodeManager.ApplyHistoryEvent(this);

		// Remaining days: a 10-day event activated 3 days after its start shows quests for 7 days;
		// nothing is shown once no time remains.
		float eventDurationDays = (float)EffectTime.TotalDays;
		eventDurationDays -= (float)(Game.timeLine.Date - StartDate).TotalDays;
		if (NpcList != null && eventDurationDays > 0f) {
			foreach (HistoryEventContext.NPCItem item in NpcList) {
				if (item.quest != null && !string.IsNullOrEmpty(item.quest.questId)) {
					Game.questManager.ShowEventQuest(item.quest.questId, strGuid, eventDurationDays);
				}

				// Each NPC's area adds its towns to TownIdList, and the area must yield at least
				// two towns for townA and townB. The target is the first person on the NPC prefab,
				// or an empty PersonRef.
				if (Type == EHistoryEventType.Wanted) {
					List<string> towns = Game.wmNpcManager.GetTownsByAreaName(item.area.name);

					foreach (string town in towns) {
						TownIdList.Add(WorldMap.TownIdByName(town));
					}

					PersonRef tref = new PersonRef();
					GameObject prefab = Preloader.LoadPrefab(item.npc.uri);
					if (prefab != null) {
						WMNpcContext npc = prefab.GetComponent<WMNpcHolder>().Context;
						if (npc.persons.Count > 0) {
							tref = new PersonRef(npc.persons[0]); 
						}
					}

					Wanted.targetPerson = tref;
					Wanted.townA = towns[0];
					Wanted.townB = towns[1];
				}
			}
		}


		// Runs after the Wanted branch so towns added from NPC areas are marked too.
		ApplyEventToTownView();
		UIManager.instance.UpdateEventPanel(false);
	}

	/// <summary>
	/// Localized type label colored by category: cyan for Wanted, the negative color for disasters,
	/// the highlight color otherwise.
	/// </summary>
	public string TypeToString {
		get {
			switch (Type) {
				case EHistoryEventType.Global:
				case EHistoryEventType.Wealth:
				case EHistoryEventType.Storyline:
				case EHistoryEventType.Demand:
				case EHistoryEventType.Auction:
				case EHistoryEventType.Mail:
					return SystemClassExtension.SetColor(SystemClassExtension.Localize(this.Type.ToString(), ELCategory.Event), UIHelper.ClrHighlight);
				case EHistoryEventType.Wanted:
					return SystemClassExtension.SetColor(SystemClassExtension.Localize(this.Type.ToString(), ELCategory.Event), Color.cyan);
				case EHistoryEventType.Fire:
				case EHistoryEventType.Epidemic:
				case EHistoryEventType.Revolution:
				case EHistoryEventType.War:
					return SystemClassExtension.SetColor(SystemClassExtension.Localize(this.Type.ToString(), ELCategory.Event), UIHelper.clrNegativeDarkBG);
				default:
					return SystemClassExtension.SetColor(SystemClassExtension.Localize(this.Type.ToString(), ELCategory.Event), UIHelper.ClrHighlight);
			}
		}

	}

	/// <summary>
	/// Days text for {effectTime}: the full length, or the remaining days plus one. Start day 0,
	/// 10-day effect and current day 4 give 6 + 1 = 7. A negative result appears only when the
	/// finish date is two or more whole days past, and it is replaced by the full length.
	/// </summary>
	private string GetEffectTime(bool isAllPeriod = false)
	{
		int effectDays = isAllPeriod ? (this.EffectTime.Days) : (this.StartDate + this.EffectTime - Game.timeLine.Date).Days ;
		effectDays++;
		// hack для событий видимых недо запуска
		if (effectDays < 0) {
			effectDays = EffectTime.Days;
		}
		return SystemClassExtension.SetColor(UIHelper.DaysToString(effectDays), HighlightColor);
	}

	/// <summary>
	/// The flag turns true once any non-null goods entry is found; with none, an empty string is
	/// returned. Otherwise the non-null goods are listed as highlighted, comma-separated localized
	/// names.
	/// </summary>
	private string GoodsListToString {
		get {
			bool isEmpty = false;
			foreach (EconomyGoodsWithTypeContext context in GoodsArray) {
				if (context != null) {
					isEmpty = true;
				}
			}
			if (!isEmpty) {
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder();
			EconomyGoodsWithTypeContext[] goodsArray = Array.FindAll(GoodsArray, x => !(x == null));
			for (int i = 0, leni = goodsArray.Length; i < leni; ++i) {
				sb.Append(SystemClassExtension.SetColor(SystemClassExtension.Localize(goodsArray[i].type.ToString(), ELCategory.GameLogic), HighlightColor));
				if (i < leni - 1) {
					sb.Append(", ");
				}
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Localized names of TownIdList in order, comma-separated; empty when the list is empty.
	/// </summary>
	public string TownsToString {
		get {
			StringBuilder sb = new StringBuilder();
			for (int i = 0, leni = TownIdList.Count; i < leni; ++i) {
				int tid = TownIdList[i];
				string name = SystemClassExtension.Localize(WorldMap.TownNameById(tid), ELCategory.Name);
				sb.Append(name);
				if (i < leni - 1) {
					sb.Append(", ");
				}
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Tooltip: highlighted type label, a line break, then the future-effect text with the
	/// remaining duration.
	/// </summary>
	public void Update()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(SystemClassExtension.SetColor(TypeToString, HighlightColor));
		sb.AppendLine(string.Empty);
		sb.Append(this.FutureEffectWithRelativeDuration);
		ToolTipText = sb.ToString();
	}

	#region Text object
	/// <summary>
	/// Builds the caption with highlighting turned off, then turns highlighting on for later text.
	/// </summary>
	public string CaptionForDialog {
		get {
			_enableHighlight = false;
			string result = LocalizedCaption;
			_enableHighlight = true;
			return result;
		}
	}

	/// <summary>
	/// Auctions are described from the live auction found by GUID, and an empty string is returned
	/// if it is gone. Random events add "in {townList}", or use the Wanted template. Other events
	/// show just their localized name.
	/// </summary>
	public string LocalizedCaption {
		get {
			StringBuilder sb = new StringBuilder();
			if (Type == EHistoryEventType.Auction) {
				AuctionBase auction = Game.economyManager.auctionManager.GetAuctionByGuid(strGuid);
		
				if (auction == null) {
					return sb.ToString();
				}
				
				if (auction.Company != null) {
					sb.Append(SystemClassExtension.Localize("Auction", ELCategory.GameLogic));
					sb.Append(" ");
					sb.Append(SystemClassExtension.Localize("in {townList}", ELCategory.Event));
				}
				else {
					sb.Append(SystemClassExtension.Localize("{share} of shares - Auction on {townList}", ELCategory.GameLogic));
					sb.Replace("{share}", UIHelper.IntPercentToString(auction.Share));
				}

				ReplaceText(sb, GetEffectTime());
				return sb.ToString();
			}

			if (CreatedType == ECreatedType.Random) {
				if (Type == EHistoryEventType.Wanted) {
					sb.Append(SystemClassExtension.Localize("{targetPerson} wanted in {townA} and {townB}", ELCategory.Event));
				} else {
					sb.Append(SystemClassExtension.Localize(Name, ELCategory.Event));
					sb.Append(" ");
					sb.Append(SystemClassExtension.Localize("in {townList}", ELCategory.Event));
				}
			} else {
				sb.Append(SystemClassExtension.Localize(Name, ELCategory.Event));
			}
			ReplaceText(sb, GetEffectTime());
			return sb.ToString();
		}
	}

	/// <summary>
	/// History text: auctions use a company and price template with remaining time; others use the
	/// full effect length.
	/// </summary>
	public string FutureEffectToHistory {
		get {
			StringBuilder sb = new StringBuilder();

			if (Type == EHistoryEventType.Auction) {
				sb.Append(SystemClassExtension.Localize("{companyName}, start price is: {priceStart}", ELCategory.GameLogic));
				ReplaceText(sb, GetEffectTime(false));
				return sb.ToString();
			}

			sb.Append(SystemClassExtension.Localize(_futureText, ELCategory.Event));
			ReplaceText(sb, GetEffectTime(true));
			return sb.ToString();
		}
	}

	public string FutureEffectWithRelativeDuration {
		get {
			StringBuilder sb = new StringBuilder(SystemClassExtension.Localize(_futureText, ELCategory.Event));
			sb = ReplaceText(sb, GetEffectTime(false));
			return sb.ToString();
		}
	}

	public string Description {
		get {
			StringBuilder sb = new StringBuilder(SystemClassExtension.Localize(_description, ELCategory.Event));
			ReplaceText(sb, GetEffectTime(false));
			return sb.ToString();
		}
	}

	/// <summary>
	/// Fills the placeholders in place and returns the same builder. The Wanted placeholders are
	/// only replaced once their values are set, so before that they stay in the text literally.
	/// </summary>
	private StringBuilder ReplaceText(StringBuilder sb, string effectTime)
	{
		Color color = _enableHighlight ? HighlightColor : new Color();
		sb.Replace("{effectTime}", SystemClassExtension.SetColor(effectTime, color));
		sb.Replace("{townList}", SystemClassExtension.SetColor(TownsToString, color));
		sb.Replace("{goodsList}", SystemClassExtension.SetColor(GoodsListToString, color));
		sb.Replace("{companyName}", SystemClassExtension.Localize(this.CompanyName, ELCategory.GameLogic));
		sb.Replace("{priceStart}", SystemClassExtension.SetColor(UIHelper.MoneyToString(this.PriceStart), color));
		sb.Replace("{MainGameCompany}", SystemClassExtension.Localize("MainGameCompany", ELCategory.GameLogic));

		if (!string.IsNullOrEmpty(Wanted.townA)) {
			sb.Replace("{townA}", SystemClassExtension.SetColor(SystemClassExtension.Localize(Wanted.townA, ELCategory.Name), color));
		}

		if (!string.IsNullOrEmpty(Wanted.townB)) {
			sb.Replace("{townB}", SystemClassExtension.SetColor(SystemClassExtension.Localize(Wanted.townB, ELCategory.Name), color));
		}

		if (Wanted.targetPerson != null && !string.IsNullOrEmpty(Wanted.targetPerson.personName)) {
			sb.Replace("{targetPerson}", SystemClassExtension.SetColor(Wanted.targetPerson.LocalizedName, color));
		}

		return sb;
	}
	#endregion

	public Sprite Icon {
		get {
			return HistoryEvent.GetTypeDescriptor(this.Type).icon;
		}
	}


	public Color Color {
		get {
			switch (Type) {
				case EHistoryEventType.Global:
				case EHistoryEventType.Wealth:
				case EHistoryEventType.Storyline:
				case EHistoryEventType.Demand:
					return UIHelper.clrPositiveDarkBG;
				case EHistoryEventType.Auction:
					return SpecialModifiersGUI.Context.clrAuctionHistoryEvent;
				default:
					return UIHelper.clrNegativeDarkBG;
			}
		}
	}

	public string LifeTime {
		get {
			// Whole days left until FinishDate; becomes negative after the event ends.
			return "" + (FinishDate - Game.timeLine.Date).Days + " day(s)";
		}
	}

	/// <summary>
	/// Appends a debug block with a 55-character separator. A null event writes an "EMPTY EVENT"
	/// block with only the day gap.
	/// </summary>
	public static void WriteToStream(HistoryEvent historyEvent, StringBuilder sb, int daysFromLastEvent)
	{
		sb.AppendLine(new string('=', 55));
		if (historyEvent == null) {
			string empty = string.Format("EMPTY EVENT, gone {0} day(s)", daysFromLastEvent);
			sb.AppendLine(empty);
			sb.AppendLine(new string('=', 55));
			sb.AppendLine(string.Empty);
			return;
		}
		string str = string.Format("{0} -  {1}, gone {2} day(s)", historyEvent.TypeToString.ToUpper(), UIHelper.DateToString(historyEvent.StartDate), SystemClassExtension.SetColor(daysFromLastEvent.ToString(), UIHelper.ClrHighlight));
		sb.AppendLine(str);
		sb.AppendLine(new string('-', 55));
		sb.AppendLine(string.Format("Effect time: {0} day(s)", SystemClassExtension.SetColor(historyEvent.EffectTime.TotalDays.ToString(), UIHelper.ClrHighlight)));
		sb.AppendLine(new string('-', 55));
		str = "Location: ";
		for (int i = 0; i < historyEvent.TownIdList.Count; i++) {
			str += SystemClassExtension.SetColor(WorldMap.TownNameById(historyEvent.TownIdList[i]), UIHelper.ClrHighlight);
			str += " ";
		}
		sb.AppendLine(str);
		sb.AppendLine(new string('-', 55));

		HistoryEvent.EconomyToStream(sb, historyEvent.GoodsArray);
		if (historyEvent.Type == EHistoryEventType.Epidemic) {
			sb.AppendLine(new string('-', 55));
		}
		
		sb.AppendLine(new string('=', 55));
		sb.AppendLine(Environment.NewLine);
	}

	/// <summary>
	/// The array index is cast to EEconomyGoodsType, so position i must hold the entry for goods
	/// type i. The header is written before the first non-null row, and "not changed" is written
	/// when there is none.
	/// </summary>
	public static void EconomyToStream(StringBuilder sb, EconomyGoodsWithTypeContext[] goodsArray)
	{
		bool isTitleWriten = false;
		bool isChanged = false;
		for (int i = 0, leni = goodsArray.Length; i < leni; ++i) {
			if (goodsArray[i] == null) {
				continue;
			}
			EconomyGoodsContext context = goodsArray[i].context;
			if (context == null) {
				continue;
			}
			if (!isTitleWriten) {
				sb.AppendLine("Economy:");
				string title = string.Format("\t{0,-8} {1,7} {2, 10} {3, 10}",
						                      "Goods", "Inc Rate", "Quantity", "Price Buy");
				sb.AppendLine(title);
				isTitleWriten = true;
			}

			isChanged = true;
			string economyInfo = string.Format("\t{0,-8} {1,7} {2, 10} {3, 10}",
						                        (EEconomyGoodsType)i, context.QuantityIncrementRatio.ToString("0.0"), context.Quantity.ToString("0"), context.PriceBuy.ToString("0"));
			sb.AppendLine(economyInfo);
		}
		if (!isChanged) {
			sb.AppendLine("Economy: " + SystemClassExtension.SetColor("not changed", UIHelper.ClrHighlight));
		}
	}

	/// <summary>
	/// Plain summary of town names and goods types for debugging; returns empty when there are no
	/// towns, and omits goods when none are set.
	/// </summary>
	public string EconomyInfoToString()
	{
		if (TownIdList.Count == 0) {
			return string.Empty;
		}
		string result = SystemClassExtension.SetColor("town: ", Color.gray);
		int length = TownIdList.Count;
		for (int i = 0; i < length; ++i) {
			result += WorldMap.TownNameById(TownIdList[i]);
			result += i != length - 1 ? ", " : "; ";
		}
		if (GoodsArray.Length == 0) {
			return result;
		}
		string goodsString = string.Empty;
		int lenGA = GoodsArray.Length;
		for (int i = 0; i < lenGA; ++i) {
			if (GoodsArray[i] == null) {
				continue;
			}
			goodsString += GoodsArray[i].type;
			goodsString += i != lenGA-1 ? ", " : string.Empty;
		}
		if (!string.IsNullOrEmpty(goodsString)) {
			result += SystemClassExtension.SetColor("\tgoods: ", Color.gray) + goodsString;
		}
		return result;
	}

	/// <summary>
	/// Concatenates name and area for each non-null NPC item without separators between items.
	/// </summary>
	public string NpcInfoToString()
	{
		string result = string.Empty;
		if (NpcList == null) {
			return result;
		}
		foreach (HistoryEventContext.NPCItem item in NpcList) {
			if (item == null) {
				continue;
			}
			result += SystemClassExtension.SetColor("npc: ", Color.gray) + item.npc.name;
			result += "\tAREA: " + item.area.name;
		}
		return result;
	}
	#endregion
}
