using UnityEngine;

public class TrainShakeManager : Singleton<TrainShakeManager>
{
  private const float MaxInertionAngle = 2f; 

  private readonly Carriage _locomotive;
  private float _mainCurveOffset;
  private readonly float _defTrainLength;

  public TrainShakeManager()
  {

    // Reads Train.userTrain at construction, so a user train must already exist.
    _defTrainLength = Train.userTrain.DefaultLength * SpecialModifiersTrain.Context.trainLengthMultiplier;
		
    _locomotive = Train.userTrain.Locomotive;
	  
  }
	
  public void Update(float dt)
  {

    // Fraction of a train length still left in the current cycle, from 1 down toward 0; e.g. 30 m
    // on a 20 m length gives 0.5.
    _mainCurveOffset = 1f - Train.userTrain.MileageMeters % _defTrainLength / _defTrainLength;

  }

  // Shake of a point of the train: the curves are read at the main offset shifted by the point's
  // distance from the locomotive, in train lengths. Returns the position shift along direction;
  // rotationOffset holds the rotation about X, in degrees, kept within MaxInertionAngle.
  public Vector3 GetOffsetByPosition(Vector3 position, Vector3 direction, float lengthOffset, out Vector3 rotationOffset)
  {
    SpecialModifiersTrainContext context = SpecialModifiersTrain.Context;
    float distance = (_locomotive != null ? Vector3.Distance(_locomotive.Position, position) : 0f) + lengthOffset;
    float time = Mathf.Repeat(_mainCurveOffset + distance / _defTrainLength, 1f);
    rotationOffset = new Vector3(Mathf.Clamp(context.rotationXCurve.Evaluate(time), -MaxInertionAngle, MaxInertionAngle), 0f, 0f);
    return direction.normalized * context.positionXCurve.Evaluate(time);
  }
}
