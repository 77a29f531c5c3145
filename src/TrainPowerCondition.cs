/*
 * Waits until the locomotive engine's power, as a share of MaxPower, passes a threshold in the
 * chosen direction.
 */
using UnityEngine;

/// <summary>
/// Comparison direction, also used by TrainSpeedCondition; LessThan is checked as at-or-below.
/// </summary>
public enum ExpectedPower
{
	GreatOrEqualThan,
	LessThan
}

public class TrainPowerCondition : GameAction
{
    private TrainEngine _engine;

    [Range(0f, 0.9f)]
    public float expectedValue;

    public ExpectedPower condition;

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
            // Disables the step without a train or locomotive.
            isEnabled = false;
        }
    }

    public override bool IsComplete
    {
        get
        {
            if (condition == ExpectedPower.GreatOrEqualThan)
            {
                // Power 450 of MaxPower 1000 gives 0.45, which meets expectedValue 0.4.
                return _engine.Power / _engine.MaxPower >= expectedValue;
            }
            else if(condition == ExpectedPower.LessThan)
            {
                return _engine.Power / _engine.MaxPower <= expectedValue;
            }
            else
            {
                // Reached only for values outside the two named members, and such a step never
                // completes.
                return false;
            }
        }
    }

    public override void UpdateAction(float dt)
    {

    }
}
