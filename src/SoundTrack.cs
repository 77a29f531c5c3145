/*
 * Plays a list of clips in random order on one AudioSource, waiting soundTrackDelay seconds
 * between clips; the class is marked obsolete. Update drives it: when the source is not playing,
 * it either picks the next clip at once (zero delay) or enables the timer, whose callback loads
 * and plays a clip. GetNext avoids playing the same clip twice in a row.
 */
using UnityEngine;

[System.Obsolete]
public class SoundTrack
{
	private readonly Timer _timer;

	private bool _isPaused;

	private int _lastIndex;
	private readonly AudioSource _source;
	private readonly AudioClip[] _trackList;

	public SoundTrack(AudioSource source, AudioClip[] trackList)
	{
		_source = source;
		_source.playOnAwake = false;
		_trackList = trackList;
		_timer = new Timer(SpecialModifiersSound.Context.soundTrackDelay, OnTimer);
	}

	public AudioSource AudioSource
	{
		get { return _source; }
	}

	public bool Enable
	{
		set
		{
			_source.enabled = value;
			// Enabling the source while paused pauses it again, so re-enabling does not resume
			// playback.
			if (_isPaused)
			{
				_source.Pause();
			}
		}
	}

	public bool Pause
	{
		get { return _isPaused; }
		set
		{
			_isPaused = value;
			if (_isPaused)
			{
				_source.Pause();
			}
			else
			{
				_source.UnPause();
			}
		}
	}

	public void Update(float dt)
	{
		if (_isPaused)
		{
			return;
		}
		_timer.Update(dt);
		if (_isPaused || _source.isPlaying)
		{
			return;
		}
		// A zero delay starts the next clip on this frame; otherwise the timer fires OnTimer
		// later.
		if (MathHelper.IsZero(_timer.Duration))
		{
			OnTimer();
		}
		else
		{
			_timer.Enable = true;
		}
	}

	private void OnTimer()
	{
		AudioClip clip = GetNext();
		if (clip == null)
		{
			return;
		}
		_source.clip = clip;
		// A clip is still assigned to a disabled source, so it is ready when the source is
		// enabled.
		if (_source.enabled)
		{
			_source.Play();
		}
	}

	private AudioClip GetNext()
	{
		int count = _trackList.Length;
		if (count == 0)
		{
			return null;
		}
		int i = Game.random.Range(0, count);
		// When more than one clip exists, a repeat of the last index moves to the next, wrapping:
		// with 3 clips and last index 2, a roll of 2 becomes 0. Since _lastIndex starts at 0, the
		// first pick avoids clip 0.
		if ((i == _lastIndex) && (count > 1))
		{
			i = (i >= count - 1) ? 0 : (i + 1);
		}
		_lastIndex = i;
		return _trackList[i];
	}
}
