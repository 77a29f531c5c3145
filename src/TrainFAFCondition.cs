/*
 * Waits until the locomotive engine's Faf active state equals boosterState.
 */
using UnityEngine;

public class TrainFAFCondition : GameAction
{
    public bool boosterState = true;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.TrainAction;
        }
    }

    protected override void InitializeInternal()
    {
        if (Train.userTrain == null || Train.userTrain.Locomotive == null)
        {
            // Disables the step when there is no train or locomotive.
            isEnabled = false;
        }
    }

    public override bool IsComplete
    {
        get
        {
            if (Train.userTrain == null || Train.userTrain.Locomotive == null)
            {
                // If the train or locomotive is gone later, the wait simply ends.
                return true;
            }

            return Train.userTrain.Locomotive.Engine.Faf.IsActive == boosterState;
        }
    }

    public override void UpdateAction(float dt)
    {
    }
}
