/*
 * Serializable FancyList of QuestAction items whose copy constructor copies each action.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class QuestActionFList : FancyList<QuestAction>
{
	public QuestActionFList()
	{
	}

	public QuestActionFList(QuestActionFList other)
	{
		list = new List<QuestAction>();

		foreach (var action in other.list)
		{
			// A new QuestAction is built from each action, not added by reference.
			list.Add (new QuestAction(action));
		}
	}
}
