/*
 * Bobs the object's local height between 2.5 and 3.2 along an animation curve, driven by a looping
 * one-second timer that advances with the game's real delta time.
 */
using UnityEngine;

public class NUTweenPosition : MonoBehaviour
{
    public float offsetY;
    public AnimationCurve curve;

    private Timer _timer;

    private void Awake()
    {
	    _timer = new Timer(1f, true) {Enable = true};
    }

    private void Update()
    {
        _timer.Update(Game.RealDeltaTime);
        
        if (transform == null)
            return;

        Vector3 pos = transform.localPosition;
        // The timer progress (0..1) is passed through the curve; a curve value of 0.5 places the
        // object at 2.85.
        pos.y = Mathf.Lerp(2.5f, 3.2f, curve.Evaluate(_timer.Progress));
        transform.localPosition = pos;
    }
}
