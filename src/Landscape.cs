/*
 * Singleton that moves the user train along its Railroad each frame and reports when the track has
 * ended or when a turn is too sharp for the current speed.
 */
using UnityEngine;

public class Landscape : Singleton<Landscape>
{
	public RailroadJunction railroadJunction = new RailroadJunction();
	public const string DefaultRailroadPrefabPath = "Database/System/RailroadCurves/MainRailroadGraph_use";
	public Railroad Railroad { get; set; }

	private bool _endOfRoad;
	private static bool _relativeMovement = false;
	public bool RelativeMovement {
		get;
		set;
	}


	public bool obstaclePresent;
	public Landscape() {
		_endOfRoad = false;
	}

    public bool IsEndFoRoad() {
		return _endOfRoad;
    }

    public bool GetSignOfSpeedLimitValue()
    {
        var userTrain = Train.userTrain;

        if (userTrain == null || userTrain.Locomotive == null)
        {
            return false;
        }
        Vector3 point, direction;
        var distance = SpecialModifiersTrain.Context.speedLimitCheckDist;
        // Compares the track direction at speedLimitCheckDist ahead and at distance zero with the
        // locomotive heading and keeps the larger angle; the result is true only when that angle
        // exceeds criticalTurnAnlge and the speed exceeds criticalTurnSpeed.
        RailroadHelper.GetRailroadTransform(distance, out point, out direction);
        var angleFront = Vector3.Angle(direction, userTrain.Locomotive.Direction);
        RailroadHelper.GetRailroadTransform(0.0f, out point, out direction);
        var angleBack = Vector3.Angle(direction, userTrain.Locomotive.Direction);
        var maxAngle = Mathf.Max(angleBack, angleFront);

        if (maxAngle > SpecialModifiersTrain.Context.criticalTurnAnlge &&
            userTrain.Speed > SpecialModifiersTrain.Context.criticalTurnSpeed)
        {
            return true;
        }
        return false;
    }

    public void Update(float dTime) {
		var train = Train.userTrain;
		if(!_endOfRoad && train != null && train.Locomotive != null) {
			// Distance this frame is speed times dTime times MovingForce, so 10 × 0.1 × 1 advances
			// 1 unit; a positive return from Advance marks the end of road, which brakes the train
			// fully and stops further advancing until Reset.
			_endOfRoad = Railroad.Advance(train.Speed * dTime * train.Locomotive.MovingForce, train, _relativeMovement) > 0;
			if (_endOfRoad) {
				train.IsFullBrake = true;
			}
		}
	}

	public void Reset() { _endOfRoad = false; }

	protected override void DestroyInstance() {
		if(Railroad != null) {
			Railroad.Destroy();
			Railroad = null;
		}
		base.DestroyInstance();
	}
}
