/*
 * Sets whether the player locomotive's power handle may be used, then completes at once.
 */
using UnityEngine;

public class TrainSetPowerHandle : GameAction
{
    public bool hadnleEnabled = false;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.TrainAction;
        }
    }

    protected override void InitializeInternal()
    {
        if (Train.userTrain != null && Train.userTrain.Locomotive != null)
        {
            Train.userTrain.Locomotive.Engine.CanUseHandle = hadnleEnabled;
        }
        else
        {
            // Disables the step when the player train or its locomotive is missing.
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
