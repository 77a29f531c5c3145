/*
 * Pulses a UI Image's colour between its starting colour and targetColor while blinking is on. A
 * timer ping-pongs between 0 and duration, and blinkCurve maps its fraction of duration to the
 * blend amount. StopBlink puts the starting colour back.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageBlinker : MonoBehaviour {

	public Image target;
	public float duration = 1;
	public Color targetColor;

	private Color _baseColor;

	public AnimationCurve blinkCurve;
	private float _timer;
	public bool _isBlinkEnabled;
	private bool _isTimeGrow;

	void Awake()
	{
		// Random.value lies between 0 and 1, so separate blinkers start at different phases.
		_timer = Random.value;

		if (target != null)
		{
			// Captured once, so any colour set on target after Awake is not what StopBlink
			// restores.
			_baseColor = target.color;
		}
	}

	public void StartBlink()
	{
		_isBlinkEnabled = true;
	}

	public void StopBlink()
	{
		_isBlinkEnabled = false;
		target.color = _baseColor;
	}

	void Update()
	{
		if (target != null)
		{
			if (_isBlinkEnabled) 
			{
				if (duration > 0)
				{
					if (_isTimeGrow)
					{
						_timer += Game.RealDeltaTime;
					} else
					{
						_timer -= Game.RealDeltaTime;
					}

					// The direction flips only after the timer has crossed a bound, so the
					// fraction can go slightly past 0 or 1 for one frame.
					if (_isTimeGrow)
					{
						if (_timer > duration)
						{
							_isTimeGrow = false;
						}
					} else
					{
						if (_timer < 0)
						{
							_isTimeGrow = true;
						}
					}

					float colorp = blinkCurve.Evaluate(_timer / duration);
				
					target.color = Color.Lerp (_baseColor, targetColor, colorp);
				}
			}
		}
	}
}
