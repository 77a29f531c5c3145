/*
 * Saved runtime state of a QuestSpawner, matched to it by id. One constructor snapshots a spawner
 * and Apply writes the snapshot back, each direction building a new id set and a new ActionSet, so
 * the two objects never hold the same set instance. Configuration such as maxCount, rate or
 * template is not part of the snapshot.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class QuestSpawnerData
{
	public string id;
	public int startCount = 0;
	public float lastSpawnTime;

	public HashSet<string> spawnedQuests;
	public ActionSet injectedActions;

	public QuestSpawnerData()
	{
		spawnedQuests = new HashSet<string>();
		injectedActions = new ActionSet();
	}

	public QuestSpawnerData( QuestSpawnerData other )
	{
		id = other.id;
		startCount = other.startCount;
		lastSpawnTime = other.lastSpawnTime;

		spawnedQuests = other.spawnedQuests != null ? new HashSet<string>( other.spawnedQuests ) : new HashSet<string>();

		if (other.injectedActions != null)
		{
			injectedActions = new ActionSet(other.injectedActions);
		}
		else
		{
			injectedActions = new ActionSet();
		}
	}
	
	public QuestSpawnerData( QuestSpawner qs )
	{
		id = qs.id;
		startCount = qs.startCount;
		lastSpawnTime = qs.lastSpawnTime;

		spawnedQuests = new HashSet<string>( qs.spawnedQuests );

		if (qs.injectedActions != null)
		{
			injectedActions = new ActionSet(qs.injectedActions);
		}
		else
		{
			injectedActions = new ActionSet();
		}
	}

	/// <summary>
	/// Does nothing when the ids differ, so a snapshot only changes the spawner it was taken from.
	/// </summary>
	public void Apply( QuestSpawner qs )
	{
		if( qs.id != id )
			return;

		qs.startCount = startCount;
		qs.lastSpawnTime = lastSpawnTime;

		qs.spawnedQuests = new HashSet<string>(spawnedQuests);

		if (injectedActions != null)
		{
			qs.injectedActions = new ActionSet(injectedActions);
		}
		else
		{
			qs.injectedActions = new ActionSet();
		}
	}
}
