/*
 * Waits until the player locomotive's furnace holds at least a set share of its maximum coal.
 */
using UnityEngine;

public class TrainCoalInFurnaceCondition : GameAction
{
    private TrainEngine _engine;

    [Range(0f, 1f)]
    public float expectedRrelativeCoal = 0.8f;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.TrainAction;
        }
    }

    protected override void InitializeInternal()
    {
        if(Train.userTrain != null  && Train.userTrain.Locomotive != null)
        {
            _engine = Train.userTrain.Locomotive.Engine;
        }
        else
        {
            // Without a train or locomotive the step disables itself.
            isEnabled = false;
        }
    }

    public override bool IsComplete
    {
        get
        {
            // Compares the fill ratio: 170 of 200 gives 0.85, which meets the default 0.8.
            return _engine.CoalMassInFurnace / _engine.CoalMassInFurnaceMax >= expectedRrelativeCoal;
        }
    }

    public override void UpdateAction(float dt)
    {

    }
}
