/*
 * Copies canCharactersInteraction into the station instance's CanCharactersInteraction at
 * initialization and reports completion on every check, acting as a one-shot toggle.
 */
using UnityEngine;

public class SetCharactersInteraction : GameAction
{
    public bool canCharactersInteraction;

    public override GameActionType Actiontype
    {
        get { return GameActionType.Common; }
    }

    protected override void InitializeInternal()
    {
        Station.Instance.CanCharactersInteraction = canCharactersInteraction;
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
