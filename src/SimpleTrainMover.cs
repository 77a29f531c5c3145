/*
 * Eases a train's station position toward a target with Vector3.SmoothDamp and sets
 * IsTargetReached once the squared distance drops to 0.0001 or below. The remaining distance is
 * passed to the train as its instantaneous speed whenever it changes. MoveTo only stores the
 * target, so Update must keep being called to move the train.
 */
using UnityEngine;

public class SimpleTrainMover
{
    public const float DefaultMoveTime = 0.7f;

    private Train _train;
    private float _previousValue;

    private Vector3 _destination;
    /// <summary>
    /// SmoothDamp's velocity state, kept between calls so the easing stays continuous.
    /// </summary>
    private Vector3 _velocity;

    public SimpleTrainMover(Train train)
    {
        MoveTime = DefaultMoveTime;
        _train = train;
    }

    public float MoveTime { get; set; }
    public bool IsTargetReached { get; private set; }

    public void MoveTo(Vector3 destination)
    {
        _destination = destination;
    }

    public void Update(float dt)
    {
        Vector3 distance = _destination - _train.PositionOnStation;

        if (distance.sqrMagnitude > 0.0001f)
        {
            Vector3 result = Vector3.SmoothDamp(_train.PositionOnStation, _destination, ref _velocity, MoveTime);
            // Flags rear movement when this step moves toward smaller x.
            _train.Movement.IsRearMoving = result.x < _train.PositionOnStation.x;
            _train.PositionOnStation = result;
            IsTargetReached = false;
        }
        else
        {
            IsTargetReached = true;
        }

        // The distance is measured before this step's move, so the reported speed trails the
        // position by one update.
        float currValue = distance.magnitude;

        if (MathHelper.AreFloatsNotEqual(_previousValue, currValue))
        {
            _previousValue = currValue;
            _train.SetInstantaneousSpeed(currValue);
        }
    }

    public void Destroy()
    {
        _train = null;
    }
}
