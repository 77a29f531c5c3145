/*
 * Keeps the in-game info message log and the last entered town id, and converts both to and from
 * the serializable Data used for saving.
 */
using System;
using System.Collections.Generic;

public class NUManager
{
	[Serializable]
	public class DateTextPair
	{
		public DateTime date;

		public string text;

		public DateTextPair()
		{
		}

		public DateTextPair(DateTime date, string text)
		{
			this.date = date;
			this.text = text;
		}

		public DateTextPair(DateTextPair old)
		{
			date = old.date;
			text = old.text;
		}
	}

	[Serializable]
	public class Data
	{
		[Obsolete]
		public bool isShowWorldMap;

		public int lastEnteredTownId;

		public List<DateTextPair> messageList;
	}

	public List<DateTextPair> InfoMessageLog { get; private set; }

	public void Add(DateTime date, string text)
	{
		InfoMessageLog.Add(new DateTextPair(Game.timeLine.Date, text));
		// When maxCountInfoMessage is not -1 and the log exceeds it, the oldest entry is dropped:
		// with a cap of 3, a fourth Add removes index 0. InfoMessageLog is created only by Load,
		// which must run first.
		if (SpecialModifiersGUI.Context.maxCountInfoMessage < InfoMessageLog.Count && SpecialModifiersGUI.Context.maxCountInfoMessage != -1)
		{
			InfoMessageLog.RemoveRange(0, 1);
		}
	}

	public static Data GetInitData()
	{
		return new Data
		{
			messageList = new List<DateTextPair>(),
			lastEnteredTownId = -1
		};
	}

	public Data GetSaveData()
	{
		Data data = new Data();
		data.lastEnteredTownId = WorldMapSwitcher.Instance.LastEnteredTownId;
		data.messageList = new List<DateTextPair>();
		foreach (DateTextPair item in InfoMessageLog)
		{
			// Entries are copied, so later changes to the log don't alter saved data.
			data.messageList.Add(new DateTextPair(item));
		}
		return data;
	}

	public void Load(Data data)
	{
		WorldMapSwitcher.Instance.LastEnteredTownId = data.lastEnteredTownId;
		InfoMessageLog = new List<DateTextPair>();
		foreach (DateTextPair message in data.messageList)
		{
			InfoMessageLog.Add(new DateTextPair(message));
		}
	}
}
