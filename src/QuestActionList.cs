/*
 * Holds a condition tag and an ordered list of quest actions, and runs such lists.
 * PerformActionList copies the given actions and a starting variable list, then walks the actions
 * in order. Program actions append their variables to the running list, fix randoms and compute
 * strings, and stop the run if that fails. Other actions first absorb every variable gathered so
 * far. An action with a positive delayDays is scheduled as an event without that field; any other
 * action runs at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class QuestActionList
{
    public QuestActionList.ECondition condition;
    public List<QuestAction> actionList;

    public QuestActionList()
    {
        condition = ECondition.None;
        actionList = new List<QuestAction>();
    }

    /// <summary>
    /// Builds a new list holding a new QuestAction made from each of other's actions, so adding or
    /// removing entries here does not change other's list.
    /// </summary>
    public QuestActionList(QuestActionList other)
    {
        this.condition = other.condition;
        this.actionList = new List<QuestAction>();
        for (int i = 0, c = other.actionList.Count; i < c; i++)
        {
            var questAction = other.actionList[i];
            this.actionList.Add(new QuestAction(questAction));
        }
    }

    public bool IsEmpty
    {
        get
        {
            return actionList.Count == 0;
        }
    }

    public static bool PerformActionList(ICollection<QuestAction> actions, WariantFList orgProgram = null, bool notify = true, Quest quest = null)
    {
        // When orgProgram is null the run starts from an empty variable list; otherwise it starts
        // from a new list built from it.
        var program = orgProgram == null ? new WariantFList() : new WariantFList(orgProgram);

        List<QuestAction> actionsToProcess = new List<QuestAction>();
        foreach (var questActionToClone in actions)
        {
            var questAction = new QuestAction(questActionToClone);
            actionsToProcess.Add(questAction);
        }

        foreach (var action in actionsToProcess)
        {
            if (action.type == QuestAction.EType.Program)
            {
                // Only the variable list at index 0 of a Program action is appended.
                var actionToAbsorb = action.walue.ByIndex<VValueWariantFList>(0).value;
                foreach (var wariant in actionToAbsorb)
                {
                    program.Add(new Wariant(wariant));
                }
                program.FixRandoms();

                // On failure the method returns false at once, so later actions are skipped while
                // earlier ones have already run or been scheduled.
                bool success = program.CalculateStrings(quest);
                if (!success)
                {
                    return false;
                }
            }
            else
            {
                foreach (Wariant wariant in program)
                {
                    // The program list grows as the loop goes, so an action sees only variables
                    // from Program actions placed before it.
                    action.walue.TryToAbsorb(wariant);
                    if (wariant.Count > 0 && quest != null)
                    {
                        quest.UpdateLocalizeDictionary(wariant.ByIndex(0));
                    }
                }

                // If it is an event then we don't want to repeat delay.
                // Creating a new 'QuestAction' from the old one, that has no 'delayDays' attribute, otherwise
                // a new delayAction would be created.
                var delay = action.walue.Value<VValueFloat>("delayDays", false);
                // A missing delay, or one of zero or less, makes the action run immediately.
                if (delay != null && delay.value > 0)
                {
                    var delayActions = new List<QuestAction>();
                    var noDelayAction = new QuestAction(action);

                    int index = noDelayAction.walue.IndexOf("delayDays");
                    noDelayAction.walue.RemoveValue(index); // Remove delay from the action.
                    delayActions.Add(noDelayAction);

                    Game.geventManager.CreateEvent(delayActions, delay.value);
                }
                else
                {
                    action.Action(notify, quest);
                }
            }
        }

        // True means no Program action failed its string calculation.
        return true;
    }

    public enum ECondition
    {
        None,
        Successful,
        Failed,
    }
}
