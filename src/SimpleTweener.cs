/*
 * Loops an object's position from 'from' to 'to' along positionCurve every duration seconds of
 * real time, restarting at zero.
 */
using UnityEngine;
using ModelPart;

public class SimpleTweener : MonoBehaviour 
{
  public Vector3 from;
  public Vector3 to;
  public float duration = 1;
  public AnimationCurve positionCurve;

  private float _time;
  private float _curveValue;

  public void Update()
  {
    if (_time < duration)
	{
      _time += Game.RealDeltaTime;	
	}
 
    if (_time >= duration)
    {
      _time= 0;
    }

    _curveValue = positionCurve.Evaluate(_time / duration);
    // Lerp clamps the curve output to 0..1, so overshooting curves stop at the endpoints.
    transform.position = Vector3.Lerp (from, to, _curveValue);
  }
}
