/*
 * Animates a numeric label through a queue of target values. Update starts the next queued value
 * only when the Timer is idle: it shows the signed change on a background coloured by its sign,
 * then moves the main text from the old to the new value over the timer while fading the group by
 * curve. OnTimer snaps to the final value and hides the overlay. An empty formatText formats
 * values as money; otherwise valueKey in formatText is replaced by the number.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class NUAnimatedLabel : MonoBehaviour
{
	public const string valueKey = "$val$";

	public AnimationCurve curve;
	public float duration = 1f;
	public Text componentText;
	public Text animatedText;
	public Image bkgPanel;
	public string formatText;
	public Color positiveBkgColor;
	public Color negativeBkgColor;

	CanvasGroup _canvasGroup;

	float _value;
	float _newValue;
	readonly Queue<float> _queue = new Queue<float>();

	Timer _timer;

	void Awake()
	{
		_timer = new Timer(duration, OnTimer);
		componentText.text = UIHelper.MoneyToString(0f);

		_canvasGroup = GetComponent<CanvasGroup>();
		_canvasGroup.alpha = 0f;
	}

	void Update()
	{
		if (_queue.Count != 0)
		{
			if (!_timer.Enable)
			{
				_value = _newValue;
				_newValue = _queue.Dequeue();

				// The purchase sound plays only outside action scenes and only for money-formatted
				// labels.
				if (!Game.IsAction && Game.soundManager != null && string.IsNullOrEmpty(formatText))
				{
					Game.soundManager.Play(ESoundUI.Purchase);
				}

				_timer.Enable = true;
				var diff = _newValue - _value;
				bkgPanel.color = diff > 0 ? positiveBkgColor : negativeBkgColor;
				animatedText.text = string.IsNullOrEmpty(formatText) ? UIHelper.MoneyToStringWithSign(diff) :
					GetFormatString(diff);
			}
		}

		_timer.Update(Game.RealDeltaTime);
		if (!_timer.Enable)
			return;


		float progress = _timer.Progress;
		var diffValue = _newValue - _value;
		var currentValue = _value + (diffValue * progress);
		componentText.text = string.IsNullOrEmpty(formatText) ? UIHelper.MoneyToString(currentValue) :
			GetFormatString(currentValue, false);

		_canvasGroup.alpha = curve.Evaluate(progress);
	}

	string GetFormatString(float val, bool sign = true)
	{
		// The "0" format drops decimals, so 12.6 shows as 13.
		var valStr = sign ? UIHelper.NumberWithSignToString(val, "0") : val.ToString("0");
		return new System.Text.StringBuilder(formatText).Replace(valueKey, valStr).ToString();
	}

	public void SetValueAnimated(float val)
	{
		_queue.Enqueue(val);
	}

	/// <summary>
	/// Drops queued and running animations and sets both ends to the value, so the next animation
	/// starts from here.
	/// </summary>
	public void SetValue(float newValue)
	{
		Clear();
		_value = _newValue = newValue;
		componentText.text = string.IsNullOrEmpty(formatText) ? UIHelper.MoneyToString(_value) : GetFormatString(_value, false);
	}

	void OnTimer()
	{
		_canvasGroup.alpha = 0f;
		_value = _newValue;
		componentText.text = string.IsNullOrEmpty(formatText) ? UIHelper.MoneyToString(_value) : GetFormatString(_value, false);
	}

	public void Clear()
	{
		_timer.Enable = false;
		_canvasGroup.alpha = 0f;
		_queue.Clear();
	}
}
