/*
 * Holds the quest manager's saved state: sets of quest ids for each lifecycle and panel state, the
 * quest dictionary, quest counters, the next generated id, elapsed game days and two contract
 * multipliers. The difficulty constructor loads the prefab quests, puts every loaded id into
 * sleepingSet and reads the contract multipliers from the difficulty list. The copy constructor
 * builds new sets, a new dictionary holding Quest copies and new counter entries, so changes to
 * the copy's collections do not reach the source.
 */
using System;
using System.Collections.Generic;

using UnityEngine.Serialization;

using Newtonsoft.Json;

[Serializable]
public class QuestManagerData
{
	public bool veryFirstUpdate = true;
	
	public HashSet<string> sleepingSet = new HashSet<string>();
	public HashSet<string> shownSet = new HashSet<string>();
	public HashSet<string> activeSet = new HashSet<string>();
	public HashSet<string> completedSet = new HashSet<string>();
	public HashSet<string> failedSet = new HashSet<string>();
	public HashSet<string> archivedSet = new HashSet<string>();
	public HashSet<string> expandedInPanelSet = new HashSet<string>();
	public HashSet<string> blinkingInPanelSet = new HashSet<string>();
	
	public int nextFreeGenId = 1;
	
	public float gameDays = 0.0f;
	
	public Dictionary<string, Quest> quests = new Dictionary<string, Quest>();

	public List<QuestHolder.InitialQuestCounter> questCounters = new List<QuestHolder.InitialQuestCounter>();

	public float contractProfit = 1.0f;
	public float contractTime = 1.0f;

	public QuestManagerData()
	{
	}
	
	public QuestManagerData( Difficulties difficulties ) : this()
	{
		// LoadPrefab replaces both initialized collections through its out parameters.
		QuestManager.LoadPrefab(out quests, out questCounters);
		
		foreach( Quest q in quests.Values )
		{
			// Each prefab quest starts in sleepingSet; every other state set starts empty.
			sleepingSet.Add(q.id);
		}
		
		// A multiplier stays 1.0 when its flag is absent; if a flag appears more than once, the
		// last matching entry wins.
		foreach( Difficulty difficulty in difficulties.list )
		{
			if ( difficulty.flag == EHardcoreOptions.ContractProfit )
			{
				contractProfit = difficulty.value;
			}
			if ( difficulty.flag == EHardcoreOptions.ContractTime )
			{
				contractTime = difficulty.value;
			}
		}
	}
	
	public QuestManagerData( QuestManagerData other )
	{
		veryFirstUpdate = other.veryFirstUpdate;
		nextFreeGenId = other.nextFreeGenId;
		gameDays = other.gameDays;
		
		sleepingSet = GetCopy(other.sleepingSet);
		shownSet = GetCopy(other.shownSet);
		activeSet = GetCopy(other.activeSet);
		completedSet = GetCopy(other.completedSet);
		failedSet = GetCopy(other.failedSet);
		archivedSet = GetCopy(other.archivedSet);
		expandedInPanelSet = GetCopy(other.expandedInPanelSet);
		blinkingInPanelSet = GetCopy(other.blinkingInPanelSet);
		
		// Entries are re-keyed by each quest's own id rather than the source key, and Add throws
		// if two quests share an id.
		quests = new Dictionary<string, Quest>();
		foreach( Quest q in other.quests.Values)
			quests.Add(q.id, new Quest(q));
		
		questCounters = new List<QuestHolder.InitialQuestCounter>();
		foreach (QuestHolder.InitialQuestCounter otherQuestCounter in other.questCounters)
		{
			questCounters.Add(new QuestHolder.InitialQuestCounter()
			{
				guidRef = new GuidContext(otherQuestCounter.guidRef),
				questCounter = new QuestCounter(otherQuestCounter.questCounter)
			});
		}
		
		contractProfit = other.contractProfit;
		contractTime = other.contractTime;
	}
	
	/// <summary>
	/// Copies element by element into a new set that uses the default comparer, so later edits to
	/// either set do not affect the other.
	/// </summary>
	private static HashSet<T> GetCopy<T> ( HashSet<T> reference )
	{
		HashSet<T> set = new HashSet<T>();
		foreach (var col in reference)
			set.Add(col);
		return set;
	}
}
