/*
 * Sets whether buildings in the current station can be entered, then completes at once.
 */
using UnityEngine;

public class StationSetEnterBuildingsAction : GameAction
{
    public bool canEnterBuildings;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.Common;
        }
    }

    protected override void InitializeInternal()
    {
        if (Station.Instance != null)
        {
            Station.Instance.CanEnterBuildings = canEnterBuildings;
        }
        else
        {
            // Without a station instance the step disables itself.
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
