/*
 * Plays a scripted sequence of speech balloons above a target transform, advanced by its owner
 * calling Update(dt) each frame. Each line waits its startDelay, then shows a localized balloon
 * for that line's own duration. After the last line the sequence either stops or, with repeat on,
 * starts again after repeatDelay plus the first line's startDelay. Restart rewinds to before the
 * first line, and Destroy only stops further updates.
 */
using System;
using UnityEngine;

public class ChatterboxView
{
	private float _delay;
	private float _additionalDelay;

	private readonly StringsContext[] _speech;
	private readonly Transform _target;
	private readonly bool _repeat;
	private bool _isActive;
	private readonly float _repeatDelay;

	/// <summary>
	/// -1 means the sequence has not started yet or is waiting to start again.
	/// </summary>
	private int _index = -1;
	private readonly int _count;

	private BaloonViewProperties _speechProperties;

	public ChatterboxView(ChatterboxContext context, Transform target)
	{
		_target = target;
		_speech = context.strings;
		_repeat = context.repeat;
		_repeatDelay = context.repeatDelay;
		_speechProperties = new BaloonViewProperties
		{
			fontSize = context.textFontSize,
			offset = new Vector3(0.0f, 1.75f, 0.0f),
			fontColor = context.textColor,
			outlineColor = Color.white,
			duration = 5.0f,
			popUpSpeed = 0.25f,
			drawBackground = true,
			drawShadow = true,
			drawOutline = false,
		};

		_count = _speech.Length;
		_isActive = true;
	}

	public bool IsWorking()
	{
		return IsSpeechAvaialable() || _delay > 0.0f;
	}

	public bool IsSpeechAvaialable()
	{
		// Turns false once _index reaches _count after the last line without repeat, which makes
		// Update do nothing from then on.
		return _speech != null && _count > 0 && _count > _index;
	}

	public void Restart()
	{
		_index = -1;
		_delay = 0.0f;
	}

	public void Update(float dt)
	{
		if (!_isActive)
		{
			return;
		}

		if (IsSpeechAvaialable())
		{
			// On a start or restart, the pending repeat pause is folded into the first line's
			// wait: repeatDelay 3 and startDelay 1 give a 4-second wait.
			if (_index < 0 && _delay <= 0.0f)
			{
				_index = 0;
				_delay = _speech[_index].startDelay + _additionalDelay;
				_additionalDelay = 0.0f;
			}

			// This runs in the same frame as the start step, so a combined delay of zero shows the
			// first line at once.
			if (_delay <= 0.0f)
			{
				var speechContext = _speech[_index++];
				var balloon = UIManager.instance.BaloonManager.GetBalloon();

				_speechProperties.duration = speechContext.duration;

				balloon.Show(
				    _target,
				    speechContext.sentence.Localize(ELCategory.Balloon),
				    _speechProperties);

				if (_index >= _count)
				{
					if (_repeat)
					{
						_index = -1;
						_additionalDelay = _repeatDelay;
					}
				}
				else
				{
					// The wait for the next line is counted from when this balloon appears, not
					// from when it ends, so a startDelay shorter than the previous duration makes
					// balloons overlap.
					_delay = _speech[_index].startDelay;
				}
			}
			else
			{
				// Time is taken off only on frames that show nothing.
				_delay -= dt;
			}
		}
	}

	public void Destroy()
	{
		_isActive = false;
	}

	[Serializable]
	public class StringsContext
	{
		public string sentence;
		public float startDelay;
		public float duration = 5.0f;
	}

	[Serializable]
	public class ChatterboxContext
	{
		//info: text context
		public StringsContext[] strings;

		public bool repeat; //info: enables restart capability
		public float repeatDelay; //info: just a pause before repeat event

		public Color textColor = Color.black; //info: strings text base color
		public Vector3 textOffset = Vector3.zero; //info: just a positional offset
		public int textFontSize = 45; //info: strings text font size
	}
}
