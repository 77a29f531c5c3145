/*
 * Fills the player locomotive's furnace to a share of its maximum coal mass and completes at once.
 */
using UnityEngine;

public class TrainSetFurnaceCoal : GameAction
{
    [Range(0f, 1f)]
    public float relaticeCoalAmount;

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
            // A share of 0.5 with a 200 maximum sets 100.
            Train.userTrain.Locomotive.Engine.CoalMassInFurnace = relaticeCoalAmount * Train.userTrain.Locomotive.Engine.CoalMassInFurnaceMax;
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
