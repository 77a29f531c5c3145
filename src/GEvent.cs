/*
 * Serializable event record: quest actions, creation day and days until activation, with a copy
 * constructor.
 */
using System.Collections.Generic;

[System.Serializable]
public class GEvent
{
    public List<QuestAction> actions;
    public float creationDay;
    public float daysToActivate;

    public GEvent()
    {
        actions = new List<QuestAction>();
    }

    public GEvent(GEvent other)
    {
        // Builds a new list, so adding or removing actions on the copy leaves other's list
        // unchanged.
        actions = new List<QuestAction>();
        foreach (var a in other.actions)
        {
            actions.Add(new QuestAction(a));
        }
        creationDay = other.creationDay;
        daysToActivate = other.daysToActivate;
    }
}
