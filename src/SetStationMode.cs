/*
 * Switches the station to the configured mode and completes at once.
 */
using UnityEngine;

public class SetStationMode : GameAction
{
    public EStationMode mode;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.Common;
        }
    }

    protected override void InitializeInternal()
    {
        if (Game.IsStation)
        {
            Station.Instance.StationMode = mode;
        }
        else
        {
            // Outside station mode the step disables itself and leaves the mode unchanged.
            isEnabled = false;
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
