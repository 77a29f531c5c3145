/*
 * Waits until the player train reports handle braking; the train is captured once at
 * initialization.
 */
using UnityEngine;

public class TrainIsBreakingCondition : GameAction
{
    private Train _train;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.TrainAction;
        }
    }

    protected override void InitializeInternal()
    {
        _train = Train.userTrain;
        if(_train == null)
        {
            // No player train disables the step.
            isEnabled = false;
        }
    }

    public override bool IsComplete
    {
        get
        {
            return _train.IsHandleBraking;
        }
    }

    public override void UpdateAction(float dt)
    {
    }
}
