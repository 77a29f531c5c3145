/*
 * Waits until the player train brakes for an obstacle or, with useTimer, until waitTime seconds
 * pass, whichever comes first.
 */
using UnityEngine;

public class TrainObstacleCondition : GameAction
{
    private Train _train;

    /// <summary>
    /// Will wait for seconds with timeOut
    /// </summary>
    public bool useTimer;
    public float waitTime;

    private float _timer;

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
            _train = Train.userTrain;
        }
        else
        {
            isEnabled = false;
        }

        if (useTimer)
        {
            _timer = waitTime;
        }
    }

    public override bool IsComplete
    {
        get
        {
            // With waitTime 5, the step ends after about 5 seconds of updates if no obstacle
            // braking happens.
            return _train.IsBrakingByObstacle || (useTimer && _timer <= 0f);
        }
    }

    public override void UpdateAction(float dt)
    {
        if (useTimer && _timer > 0f)
        {
            // Counts down only while positive; IsComplete treats zero or below as expired.
            _timer -= dt;
        }
    }
}
