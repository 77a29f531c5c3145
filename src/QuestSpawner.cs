/*
 * Creates quests from one template through Game.questManager and remembers the ids it created.
 * SpawnMaximum makes up to maxCount attempts at once using caller-supplied arguments. UpdateTown
 * tops up a town's quests over time, limited by maxCount, plusCount per call, spawnRate days
 * between calls and a per-attempt probability, with a one-off startCount burst. The runtime fields
 * lastSpawnTime, spawnedQuests and injectedActions are what QuestSpawnerData copies out and
 * applies back.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


[Serializable]
public class QuestSpawner : ICloneable
{
	public string id;
	public bool enabled = true;
	public bool showSpawnedQuest = true; // show spawned quest in list immediately
	
	public QuestTemplateRef questTemplate;
	
	/// <summary>
	/// In UpdateTown maxCount caps the size of spawnedQuests; in SpawnMaximum it is the number of
	/// attempts.
	/// </summary>
	public OptIntParam maxCount = new OptIntParam(1);
	public OptIntParam plusCount = new OptIntParam(1);

	/// <summary>
	/// A positive startCount requests one burst that ignores the rate wait, plusCount and the
	/// remaining room under maxCount; UpdateTown resets it to 0 afterwards.
	/// </summary>
	public int startCount;

	public OptFloatParam spawnRate = new OptFloatParam(5.0f);

	/// <summary>
	/// Each attempt goes ahead when probability &gt;= Game.random.Value; e.g. 0.25 passes only when
	/// the drawn value is at most 0.25.
	/// </summary>
	[Range( 0.0f, 1.0f )]
	public float probability = 1.0f;
	
	public WariantFList wargs; //init local variables

	[HideInInspector]
	public float lastSpawnTime;
	[HideInInspector]
	public HashSet<string> spawnedQuests;
	[HideInInspector]
	public ActionSet injectedActions;
	
	public QuestSpawner()
	{
		questTemplate = new QuestTemplateRef();
		
		maxCount = new OptIntParam(1);
		plusCount = new OptIntParam(1);
		spawnRate = new OptFloatParam();

		wargs = new WariantFList();
		spawnedQuests = new HashSet<string>();
		injectedActions = new ActionSet();
	}
	
	public QuestSpawner( QuestSpawner other )
	{
		id = other.id;
		enabled = other.enabled;
		showSpawnedQuest = other.showSpawnedQuest;

		questTemplate = new QuestTemplateRef( other.questTemplate );

		maxCount = new OptIntParam( other.maxCount );
		plusCount = new OptIntParam( other.plusCount );
		startCount = other.startCount;

		spawnRate = new OptFloatParam( other.spawnRate );

		probability = other.probability;

		wargs = other.wargs.Clone();

		lastSpawnTime = other.lastSpawnTime;
		// A missing set in the source becomes an empty set in the copy.
		spawnedQuests = other.spawnedQuests != null ? new HashSet<string>(other.spawnedQuests) : new HashSet<string>();
		
		if (other.injectedActions != null)
		{
			injectedActions = new ActionSet(other.injectedActions);
		}
		else
		{
			injectedActions = new ActionSet();
		}
	}
	
	/// <summary>
	/// Does not check spawnedQuests against maxCount, and sets lastSpawnTime even when no quest is
	/// created. Returns each created quest id with the arguments it was built from.
	/// </summary>
	public List<Tuple<string, WariantFList>> SpawnMaximum(WariantFList extArgs = null)
	{
		List<Tuple<string, WariantFList>> newQuestIds = new List<Tuple<string, WariantFList>>();
		if( !enabled )
			return newQuestIds;
		
		lastSpawnTime = Game.timeLine.GameDays;
		
		int count = maxCount.Value;
		for( int i = count; i > 0; i-- )
		{
			if( probability >= Game.random.Value )
			{
				// The caller's arguments are cloned before merging, so the caller's list and this
				// spawner's wargs are not changed.
				WariantFList args = extArgs != null ? extArgs.Clone() : new WariantFList();
				args.Merge(wargs.Clone());
				// Injected actions are passed only when present and non-empty; otherwise null.
				Quest quest = Game.questManager.CreateQuestBytemplate(questTemplate.id, ref args, (injectedActions == null || injectedActions.IsEmpty) ? null : injectedActions );
				if( quest != null )
				{
					spawnedQuests.Add( quest.id );
					Game.questManager.AddGeneratedQuest(quest);
					
					if( showSpawnedQuest )
						Game.questManager.ShowQuest( quest.id );
					newQuestIds.Add(new Tuple<string, WariantFList>(quest.id, args));
				}
			}
		}
		return newQuestIds;
	}

	public void UpdateTown( WorldMapTown town, float gameDays, bool resetLastTime = false )
	{
		// These four template ids count as street quests and spawn only in towns whose Buildings
		// include the Haunt flag.
		bool streetQuest = questTemplate.id == "Contraband Delivery" || questTemplate.id == "Contraband Supply" || questTemplate.id == "Bandit Bounty Hunter" || questTemplate.id == "Kidnap Passenger";
		if(streetQuest && (town.Buildings & ETownBuilding.Haunt) == 0)
			return;
		
		int max = maxCount.Value;

		if( spawnedQuests.Count >= max || !enabled )
			return;

		int count = plusCount.Value;
		float rate = spawnRate.Value;
		bool isStartCountRequested = startCount > 0;

		// Without a burst or reset, spawning needs gameDays past lastSpawnTime + rate; e.g. last
		// 10 and rate 5 returns at day 15 and spawns at day 15.1.
		if (!isStartCountRequested && lastSpawnTime + rate >= gameDays && !resetLastTime)
			return;
		
		// E.g. maxCount 4, one already spawned and plusCount 2 gives min(3, 2) = 2 attempts; a
		// burst uses startCount as is.
		int spawnCount = isStartCountRequested ? startCount : (max - spawnedQuests.Count);
		if (spawnCount > count && !isStartCountRequested)
			spawnCount = count;

		bool isDeliveryQuest = QuestManager.options.deliveryTemplate.id == questTemplate.id;

		for ( int i = 0; i < spawnCount; ++i )
		{
			if( probability >= Game.random.Value )
			{
				WariantFList args = town.questWArgs.Clone();
				args.Merge(wargs.Clone());
				Quest quest = Game.questManager.CreateQuestBytemplate(questTemplate.id, ref args, (injectedActions == null || injectedActions.IsEmpty) ? null : injectedActions );
				if( quest != null )
				{
					if( isDeliveryQuest )
					{
						// The goods type is read from the first value of the first step of phase
						// 0, the same place checked on the already spawned quests below.
						EEconomyGoodsType goodsType = quest.phases[0].steps[0].check.walue.ByIndex<VValueGoods>(0).value;
						EconomyItemContext itemContext = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>
							.Context.GetEconomyItemContext(goodsType);
						int sameGoodsCount = 0;
						foreach( string spawnedId in spawnedQuests )
						{
							Quest spawnedQuest = Game.questManager.QuestById(spawnedId);
							if( spawnedQuest != null && spawnedQuest.phases[0].steps[0].check.walue.ByIndex<VValueGoods>(0).value == goodsType )
								sameGoodsCount++;
						}
						// Over the per-goods limit the new quest is discarded: its
						// removeUntakenActions run, the person pool is updated and the quest is
						// neither recorded nor added.
						if( sameGoodsCount >= itemContext.deliveryQuestsLimit )
						{
							if( QuestManager.IsDebug )
								Debug.Log("QuestSystem: <color=purple>" + goodsType + " delivery quest dropped - maximum limit of " + itemContext.deliveryQuestsLimit + " reached in " + town.Name + "</color>");
							QuestActionList.PerformActionList( quest.removeUntakenActions, null, false, quest );
							Game.personPool.UpdateDeadPersons();
							continue;
						}
					}

					spawnedQuests.Add( quest.id );
					Game.questManager.AddGeneratedQuest(quest);
					
					if( showSpawnedQuest )
						Game.questManager.ShowQuest( quest.id );
					if(this.questTemplate.id == "Contraband Delivery")
						Debug.Log("Contraband Delivery quest generated for " + town.Name);
				}
			}
		}

		// Reached only past the early returns, so the rate wait restarts from this call even if
		// every attempt was dropped.
		lastSpawnTime = gameDays;

		if (isStartCountRequested)
			startCount = 0;
	}

	public object Clone()
	{
		return new QuestSpawner(this);
	}
}
