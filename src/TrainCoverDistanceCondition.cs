/*
 * Waits until the player train has travelled coverDistance meters past the mileage recorded at
 * initialization.
 */
using UnityEngine;

public class TrainCoverDistanceCondition : GameAction
{
    private float _startDistance;

    public float coverDistance;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.TrainAction;
        }
    }

    protected override void InitializeInternal()
    {
        if (Train.userTrain != null)
        {
            // Baseline mileage; each re-initialization takes it again.
            _startDistance = Train.userTrain.MileageMeters;
        }
        else
        {
            isEnabled = false;
        }
    }

    public override bool IsComplete
    {
        get
        {
            if(Train.userTrain == null)
            {
                // A missing train ends the wait immediately.
                return true;
            }

            // Start 1500 with coverDistance 300 completes at 1800 meters.
            return Train.userTrain.MileageMeters >= coverDistance + _startDistance;
        }
    }

    public override void UpdateAction(float dt)
    {
    }
}
