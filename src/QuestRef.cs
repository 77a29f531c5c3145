/*
 * Serializable reference to a quest by its id string.
 */
using System;

[Serializable]
public class QuestRef
{
	[NonLocalizable]
	public string questId;

	public QuestRef()
	{
	}
	
	public QuestRef( QuestRef other )
	{
		questId = other.questId;
	}
	
	public QuestRef( string _questId )
	{
		questId = _questId;
	}
}
