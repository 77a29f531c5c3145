/*
 * Waits until the player train's speed, converted with MathHelper.CnvMeterPerSecToMilePerHour, is
 * at or above, or at or below, expectedValue.
 */
using UnityEngine;
public class TrainSpeedCondition : GameAction
{
    private Train _train;

	/// <summary>
	/// Inspector range of the threshold in converted units, from 0 to 60.
	/// </summary>
	[Range(0, 60f)]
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
        if (Train.userTrain != null  && Train.userTrain.Locomotive != null)
        {
            _train = Train.userTrain;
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
            // Both branches compare the converted speed; expectedValue 30 passes from 30 upward
            // with GreatOrEqualThan and from 30 downward with LessThan.
            var speed = _train.Speed * MathHelper.CnvMeterPerSecToMilePerHour;

            if (condition == ExpectedPower.GreatOrEqualThan)
            {
                return _train.Speed * MathHelper.CnvMeterPerSecToMilePerHour >= expectedValue;
            }
            else if(condition == ExpectedPower.LessThan)
            {
                return speed <= expectedValue;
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
