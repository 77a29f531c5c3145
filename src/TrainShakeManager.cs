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
}
