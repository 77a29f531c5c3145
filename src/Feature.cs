/*
 * Holds the runtime state of one game feature: whether it takes part at all, its current on/off
 * value, the value to report when its usage check fails, the conditions and actions tied to a
 * toggle, and whether its conditions survive a toggle. FeatureManager keeps these in a map keyed
 * by FeatureRef and builds them from InitialFeature entries.
 */
using System.Collections.Generic;

public class Feature
{
    public bool active = false;
    public bool value = false;
    public bool usageFailedValue = false;
    public GameUsage gameUsage = null;
    public QuestCheckList toggleConditions = null;
    public bool externalToggleCheck = false;
    public bool recurrent = false;
    public List<QuestAction> toggleActions = null;

    public Feature()
    {
        gameUsage = new GameUsage();
        toggleConditions = new QuestCheckList();
        toggleActions = new List<QuestAction>();
    }

    public Feature(Feature another)
    {
        active = another.active;
        value = another.value;
        gameUsage = new GameUsage(another.gameUsage);
        toggleConditions = new QuestCheckList(another.toggleConditions);
        externalToggleCheck = another.externalToggleCheck;
        recurrent = another.recurrent;
        toggleActions = new List<QuestAction>(another.toggleActions);
    }

    /// <summary>
    /// Builds the runtime copy from an editor entry. The lists and usage object are new instances,
    /// but toggleActions still holds the same QuestAction objects.
    /// </summary>
    public Feature(InitialFeature f)
    {
        active = f.active;
        value = f.value;
        gameUsage = new GameUsage(f.gameUsage);
        usageFailedValue = f.usageFailedValue;
        toggleActions = new List<QuestAction>(f.toggleActions);
        toggleConditions = new QuestCheckList(f.toggleConditions);
        externalToggleCheck = f.externalToggleCheck;
        recurrent = f.recurrent;
    }
}
