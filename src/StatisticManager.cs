/*
 * Gathers game statistics and sends them as Unity Analytics custom events. Load must run first,
 * because it creates the collections the other methods use. The manager counts totals, session
 * time and attitude changes. OnDayUpdate compares the in-game date with saved checkpoint lists and
 * sends a summary when each checkpoint is passed. Every event goes through _SendEvent, which adds
 * the "Bd " prefix, upper-cases the name and drops the event once any cheat flag is set.
 * GetSaveData and Load copy the state through Data, so checkpoints and attitudes already reported
 * are not sent again after a reload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;

public class StatisticManager : ITimeDayUpdateable
{
	/// <summary>
	/// Serializable snapshot used both for saving and for new-game defaults from GetInitData.
	/// </summary>
	[Serializable]
	public class Data
	{
		public float totalMoney;

		public float gameSessionTimeSec;

		public ECheatType cheatType;

		public List<DateTime> timeCheckList;

		public List<DateTime> timeCheckGameType;

		public Dictionary<ETotalStatKey, int> totalStatisticDict;

		public List<string> attitudeUSList;

		public List<string> attitudeConfederateList;

		public List<string> attitudeIndiansList;

		public List<string> attitudeBanditsList;
	}

	private float _totalMoney;

	private ECheatType _cheatType;

	private List<DateTime> _timeCheckList;

	private List<DateTime> _timeCheckGameType;

	private Dictionary<ETotalStatKey, int> _totalStatisticDict;

	/// <summary>
	/// Ascending upper bounds of the money brackets used by MoneyRangeToString.
	/// </summary>
	private static readonly List<float> _moneyRangeList;

	private List<string> _attitudeUSList;

	private List<string> _attitudeConfederateList;

	private List<string> _attitudeIndiansList;

	private List<string> _attitudeBanditsList;

	public float GameSessionTimeSec { get; private set; }

	/// <summary>
	/// Cheat flags are only ever added, except by Load. After the first SetCheat, session time
	/// stops counting and no more events are sent.
	/// </summary>
	public bool UsedAnyCheat => _cheatType > ECheatType.None;

	public bool IsEnable => !UsedAnyCheat;

	public StatisticManager()
	{
		// Registers for daily callbacks from the timeline, which arrive in OnDayUpdate.
		Game.timeLine.RegisterOneDayListener(this);
	}

	static StatisticManager()
	{
		_moneyRangeList = new List<float>();
		_moneyRangeList.Add(100f);
		_moneyRangeList.Add(500f);
		_moneyRangeList.Add(1000f);
		_moneyRangeList.Add(2000f);
		_moneyRangeList.Add(5000f);
		_moneyRangeList.Add(10000f);
		_moneyRangeList.Add(20000f);
		_moneyRangeList.Add(30000f);
		_moneyRangeList.Add(50000f);
		_moneyRangeList.Add(100000f);
	}

	public void IncrementTotalMoney(float val)
	{
		_totalMoney += val;
	}

	/// <summary>
	/// Missing keys start at 0, so the first call for a key with the default val stores 1.
	/// </summary>
	public void IncrementTotalStatistic(ETotalStatKey key, int val = 1)
	{
		if (!_totalStatisticDict.ContainsKey(key))
		{
			_totalStatisticDict.Add(key, 0);
		}
		_totalStatisticDict[key] += val;
	}

	/// <summary>
	/// Looks up four organizations by name and reports each one's current attitude if it has not
	/// been reported before.
	/// </summary>
	public void UpdateAttitude()
	{
		OrganizationRef usOrgRef = Game.orgManager.OrgByName("U.S.").GetRef();
		OrganizationRef confederateOrgRef = Game.orgManager.OrgByName("C.S.").GetRef();
		OrganizationRef banditsOrgRef = Game.orgManager.OrgByName("Bandits").GetRef();
		OrganizationRef indiansOrgRef = Game.orgManager.OrgByName("Indians").GetRef();
		CheckAttitude(_attitudeUSList, usOrgRef);
		CheckAttitude(_attitudeConfederateList, confederateOrgRef);
		CheckAttitude(_attitudeBanditsList, banditsOrgRef);
		CheckAttitude(_attitudeIndiansList, indiansOrgRef);
	}

	private void CheckAttitude(ICollection<string> attitudeList, OrganizationRef orgRef)
	{
		// Attitude(0) is turned into a word and the "Attitude_" part removed; the bare word is
		// stored in the list and used as the event value.
		StringBuilder stringBuilder = new StringBuilder(Organization.AttitudeWord(orgRef.Attitude(0)));
		stringBuilder.Replace("Attitude_", string.Empty);
		string attitude = stringBuilder.ToString();
		// Each attitude word is sent at most once per organization, because the lists are saved
		// and restored.
		if (!attitudeList.Contains(attitude))
		{
			attitudeList.Add(attitude);
			string statKey = "Attitude " + orgRef.Name;
			SendEvent(statKey, attitude);
		}
	}

	private string EStatKeyToString(EStatKey type)
	{
		switch (type)
		{
		case EStatKey.DialogAggrNpc:
			return "Dialog aggr NPC";
		case EStatKey.DialogPeacefulNpc:
			return "Dialog peaceful NPC";
		case EStatKey.VisitStation:
			return "Visit station";
		case EStatKey.BuyCarriage:
			return "Buy carriages";
		case EStatKey.BuyLocomotive:
			return "Buy locomotives";
		case EStatKey.BuyGoods:
			return "Buy goods";
		case EStatKey.BattleResult:
			return "Battle result";
		case EStatKey.GameType:
			return "Game type";
		case EStatKey.CarriageUpgrade:
			return "Carriage upgrade";
		case EStatKey.BuyStationCompany:
			return "Buy station company";
		case EStatKey.ReadCredits:
			return "Read credits";
		default:
			return type.ToString();
		}
	}

	private string EStatValToString(EStatVal type)
	{
		switch (type)
		{
		case EStatVal.DlgMoney:
			return "Money";
		case EStatVal.DlgChase:
			return "Chase";
		case EStatVal.DlgAmbush:
			return "Ambush";
		case EStatVal.DlgEnterStation:
			return "Enter station";
		case EStatVal.DlgSkipStatioin:
			return "Skip station";
		case EStatVal.BattleResultWin:
			return "Win";
		case EStatVal.BattleResultLose:
			return "Lose";
		case EStatVal.AuctionWin:
			return "Win";
		case EStatVal.AuctionLose:
			return "Lose";
		case EStatVal.AuctionSkip:
			return "Skip";
		default:
			return type.ToString();
		}
	}

	/// <summary>
	/// With no argument, checks the Money, Teleport and Shares flags together through the IsSet
	/// extension.
	/// </summary>
	public bool HasCheat(ECheatType type = ECheatType.Money | ECheatType.Teleport | ECheatType.Shares)
	{
		return _cheatType.IsSet(type);
	}

	public void SetCheat(ECheatType type)
	{
		_cheatType |= type;
	}

	public void Update(float realDeltaTime)
	{
		if (IsEnable)
		{
			GameSessionTimeSec += realDeltaTime;
		}
	}

	/// <summary>
	/// Whole hours, rounded down; 7250 seconds gives 2.
	/// </summary>
	public int HoursInGame => (int)(GameSessionTimeSec / 3600f);

	/// <summary>
	/// Sends the game-type event once the date reaches the 14-day checkpoint. In sandbox games it
	/// also sends the big summary for each passed time checkpoint. Each checkpoint is removed once
	/// sent.
	/// </summary>
	public void OnDayUpdate(int days)
	{
		if (IsEnable)
		{
			DateTime date = Game.timeLine.Date;
			if (Game.Instance.IsSandBox)
			{
				CheckTimeList(date);
			}
			List<DateTime> timeCheckGameType = _timeCheckGameType;
			// Iterates backwards so removing a checkpoint does not skip the next one. If several
			// days pass at once, every checkpoint passed in that time fires now.
			for (int i = timeCheckGameType.Count - 1; i >= 0; i--)
			{
				if (!(timeCheckGameType[i] > date))
				{
					SendEvent(EStatKey.GameType, Game.Instance.IsSandBox ? "SandBox" : "StoryLine");
					timeCheckGameType.RemoveAt(i);
				}
			}
		}
	}

	private void CheckTimeList(DateTime currentDate)
	{
		List<DateTime> timeCheckList = _timeCheckList;
		for (int i = timeCheckList.Count - 1; i >= 0; i--)
		{
			DateTime dateTime = timeCheckList[i];
			if (!(dateTime > currentDate))
			{
				// The summary key is the checkpoint's distance from the game start date, written
				// as text by UIHelper.
				string timeSinceStart = UIHelper.TimeSpanToString(dateTime - GameTimeLine.startDate);
				SendBigStatistic(timeSinceStart);
				timeCheckList.RemoveAt(i);
			}
		}
	}

	private void AddToDict(Dictionary<string, object> dict, ETotalStatKey startIndex, ETotalStatKey finishIndex)
	{
		// Walks the enum by integer value, both ends included, so every key in the range appears;
		// keys never incremented are sent as 0.
		for (int i = (int)startIndex; i <= (int)finishIndex; i++)
		{
			ETotalStatKey key = (ETotalStatKey)i;
			int count = (_totalStatisticDict.ContainsKey(key) ? _totalStatisticDict[key] : 0);
			dict.Add(key.ToString(), count);
		}
	}

	public void SendQuestEvent(string questId, EStatQuestOperationType operationType)
	{
		// The event name is "Quest", the game type and the operation, separated by spaces; the
		// quest id is the value. The string overload of SendEvent is used, so EStatKeyToString
		// does not rename it.
		StringBuilder stringBuilder = new StringBuilder(EStatKey.Quest.ToString());
		stringBuilder.Append(" ");
		stringBuilder.Append(Game.Instance.IsSandBox ? "SandBox" : "StoryLine");
		stringBuilder.Append(" ");
		stringBuilder.Append(operationType);
		SendEvent(stringBuilder.ToString(), questId);
	}

	public void SendBigStatistic(string statKey)
	{
		// Cash and lifetime money are sent as bracket labels, not exact amounts.
		Dictionary<string, object> dict = new Dictionary<string, object>
		{
			{
				"Money (cash)",
				MoneyRangeToString(Game.player.Money)
			},
			{
				"Money (total)",
				MoneyRangeToString(_totalMoney)
			}
		};
		// Story-line games add "SL " to the key and attach share counts, months and hours played
		// and the language code.
		if (Game.Instance.IsStoryLine)
		{
			statKey = "SL " + statKey;
			int walterShares = Game.economyManager.shareManager.WalterShares();
			int enemyShares = Game.economyManager.shareManager.EnemyShares();
			dict.Add("Walter shares", walterShares);
			dict.Add("Enemy shares", enemyShares);
			dict.Add("Months in game", Game.timeLine.MonthsInGame);
			dict.Add("Language", LocalizationHelper.LanguageCode);
			dict.Add("Hours in game", HoursInGame);
		}
		AddToDict(dict, ETotalStatKey.Carriages, ETotalStatKey.HiredMercs);
		_SendEvent(statKey, dict);
	}

	public void SendEvent(EStatKey statKey, string value)
	{
		Dictionary<string, object> dict = new Dictionary<string, object> { { "Value", value } };
		_SendEvent(EStatKeyToString(statKey), dict);
	}

	public void SendEvent(EStatKey statKey, EStatVal eventKind)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>
		{
			{
				"Value",
				EStatValToString(eventKind)
			}
		};
		_SendEvent(EStatKeyToString(statKey), dict);
	}

	public void SendEvent(EStatKey statKey, IDictionary<string, object> dict)
	{
		_SendEvent(EStatKeyToString(statKey), dict);
	}

	public void SendEvent(string eventName, string value)
	{
		Dictionary<string, object> dict = new Dictionary<string, object> { { "Value", value } };
		_SendEvent(eventName, dict);
	}

	/// <summary>
	/// Every event is dropped while a cheat flag is set. Failures are logged together with the
	/// event's parameters.
	/// </summary>
	private void _SendEvent(string eventName, IDictionary<string, object> dict)
	{
		if (!IsEnable)
		{
			return;
		}
		eventName = "Bd " + eventName;
		if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.newGameStatisticDebugInfo)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("ANALYTICS: " + SystemClassExtension.SetColor(eventName.ToUpper(), UIHelper.ClrHighlight));
			PrintDictToStringBuilder(stringBuilder, dict);
		}
		// The sent name is upper-cased, so "Visit station" goes out as "BD VISIT STATION".
		AnalyticsResult analyticsResult = Analytics.CustomEvent(eventName.ToUpper(), dict);
		if (analyticsResult != AnalyticsResult.Ok)
		{
			StringBuilder errorText = new StringBuilder();
			errorText.AppendLine("Can't send analytic event: " + eventName);
			errorText.AppendLine("Operation result: " + analyticsResult);
			PrintDictToStringBuilder(errorText, dict);
			Debug.LogError(errorText.ToString());
		}
		else if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.newGameStatisticDebugInfo)
		{
			Debug.Log("Analityc event was sended successfully");
		}
	}

	private void PrintDictToStringBuilder(StringBuilder sb, IDictionary<string, object> dict)
	{
		foreach (KeyValuePair<string, object> item in dict)
		{
			sb.Append("[" + item.Key + ", " + item.Value + "] ");
		}
	}

	/// <summary>
	/// Builds defaults for a new game: starting money from the difficulty, empty attitude lists and
	/// stats, summary checkpoints 1, 2, 3, 6 and 9 months and 1, 2, 3 and 5 years after the start
	/// date, and one game-type checkpoint 14 days in.
	/// </summary>
	public static Data GetInitData(Difficulties difficulties = null)
	{
		Data data = new Data
		{
			totalMoney = Player.GetStartMoney(difficulties),
			gameSessionTimeSec = 0f,
			cheatType = ECheatType.None
		};
		data.attitudeUSList = new List<string>();
		data.attitudeConfederateList = new List<string>();
		data.attitudeIndiansList = new List<string>();
		data.attitudeBanditsList = new List<string>();
		DateTime startDate = GameTimeLine.startDate;
		List<DateTime> timeCheckList = (data.timeCheckList = new List<DateTime>());
		timeCheckList.Add(startDate.AddMonths(1));
		timeCheckList.Add(startDate.AddMonths(2));
		timeCheckList.Add(startDate.AddMonths(3));
		timeCheckList.Add(startDate.AddMonths(6));
		timeCheckList.Add(startDate.AddMonths(9));
		timeCheckList.Add(startDate.AddYears(1));
		timeCheckList.Add(startDate.AddYears(2));
		timeCheckList.Add(startDate.AddYears(3));
		timeCheckList.Add(startDate.AddYears(5));
		List<DateTime> timeCheckGameType = (data.timeCheckGameType = new List<DateTime>());
		timeCheckGameType.Add(startDate.AddDays(14.0));
		data.totalStatisticDict = new Dictionary<ETotalStatKey, int>();
		return data;
	}

	public Data GetSaveData()
	{
		// Copies every collection so later changes to the live state do not alter the saved
		// snapshot.
		return new Data
		{
			totalMoney = _totalMoney,
			gameSessionTimeSec = GameSessionTimeSec,
			cheatType = _cheatType,
			timeCheckList = new List<DateTime>(_timeCheckList ?? new List<DateTime>()),
			timeCheckGameType = new List<DateTime>(_timeCheckGameType ?? new List<DateTime>()),
			totalStatisticDict = new Dictionary<ETotalStatKey, int>(_totalStatisticDict ?? new Dictionary<ETotalStatKey, int>()),
			attitudeUSList = new List<string>(_attitudeUSList),
			attitudeConfederateList = new List<string>(_attitudeConfederateList),
			attitudeIndiansList = new List<string>(_attitudeIndiansList),
			attitudeBanditsList = new List<string>(_attitudeBanditsList)
		};
	}

	public void Load(Data data)
	{
		// A missing save falls back to new-game defaults built with no difficulty argument.
		if (data == null)
		{
			data = GetInitData();
		}
		_totalMoney = data.totalMoney;
		GameSessionTimeSec = data.gameSessionTimeSec;
		_cheatType = data.cheatType;
		// Null collections in older or partial saves become empty ones, so later Add and Contains
		// calls do not fail.
		_timeCheckList = new List<DateTime>(data.timeCheckList ?? new List<DateTime>());
		_timeCheckGameType = new List<DateTime>(data.timeCheckGameType ?? new List<DateTime>());
		_totalStatisticDict = new Dictionary<ETotalStatKey, int>(data.totalStatisticDict ?? new Dictionary<ETotalStatKey, int>());
		_attitudeUSList = new List<string>(data.attitudeUSList ?? new List<string>());
		_attitudeConfederateList = new List<string>(data.attitudeConfederateList ?? new List<string>());
		_attitudeIndiansList = new List<string>(data.attitudeIndiansList ?? new List<string>());
		_attitudeBanditsList = new List<string>(data.attitudeBanditsList ?? new List<string>());
	}

	/// <summary>
	/// Returns the bracket that contains the amount. For 750, the loop passes 100 and 500 and stops
	/// at 1000, giving "500 - 1000". Negative amounts fall in "0 - 100", and 100000 or more gives
	/// "&gt; 100000", each formatted by UIHelper.MoneyToString.
	/// </summary>
	public string MoneyRangeToString(float money)
	{
		float lowerBound = 0f;
		int i = 0;
		for (int count = _moneyRangeList.Count; i < count; i++)
		{
			float upperBound = _moneyRangeList[i];
			if (money < upperBound)
			{
				return UIHelper.MoneyToString(lowerBound, true, false, false) + " - " + UIHelper.MoneyToString(upperBound, true, false, false);
			}
			lowerBound = upperBound;
		}
		return "> " + UIHelper.MoneyToString(_moneyRangeList[_moneyRangeList.Count - 1], true, false, false);
	}
}
