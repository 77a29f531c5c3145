/*
 * A common tutorial action holding an action list and a completion flag; it reports complete on
 * the first check and its update does nothing.
 */
using UnityEngine;

public class SetTutorialCompleteState : GameAction
{
    public ActionList actionList;
    public bool completeState = true;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.Common;
        }
    }

    protected override void InitializeInternal()
    {
        if (actionList != null)
        {
        }
    }

    public override bool IsComplete
    {
        get
        {
            return true;
        }
    }

    public override void UpdateAction(float dt)
    {

    }
}
