using System;
using UnityEngine;

/// <summary>
/// Timer helper
/// </summary>
public class Timer
{
    public bool isLoop;

    private readonly Action _onTimer;
    private float _currentTime;
    private bool _enable;
    private float _duration;

    public Timer(float duration, Action onTimer)
    {
        // Negative durations clamp to 0; a zero duration keeps the timer from being enabled.
        Duration = Mathf.Clamp(duration, 0, duration);
        _onTimer = onTimer;
    }

    public Timer(float duration, bool isLoop = true)
    {
        this.isLoop = isLoop;
        Duration = Mathf.Clamp(duration, 0, duration);
    }

    /// <summary>
    /// Total time of timer iteration
    /// </summary>
    public float Duration
    {
        get { return _duration; }
        set { _duration = Mathf.Clamp(value, 0, value); }
    }

    /// <summary>
    /// Steals data about current progress
    /// </summary>
    /// <param name="newInterval">Sets new interval</param>
    public void ToggleProgress(float newInterval = -1f)
    {
        var progress = Progress;
        // Keeps the share of the iteration already done so it carries over to the new duration.
        var t = Mathf.Clamp(1f - progress, 0, 1);

        // -1 means "keep the current duration".
        if (MathHelper.AreFloatsNotEqual(newInterval, -1f)) //that means there is new interval
        {
            Duration = newInterval;
        }

        // For example, at 0.25 progress a new 8-second interval leaves 6 seconds remaining.
        _currentTime = (1f - t) * Duration;
    }

    /// <summary>
    /// Is timer enabled
    /// </summary>
    public bool Enable
    {
        get { return _enable; }
        set
        {
            if (_enable == value)
            {
                return;
            }

            // Enabling only works when the duration is not zero; otherwise the timer stays off.
            _enable = value && MathHelper.IsFloatNotNull(Duration);

            if (_enable)
            {
                // Every enable restarts a full iteration.
                _currentTime = Duration;
            }
        }
    }

    /// <summary>
    /// Update
    /// </summary>
    /// <param name="dt">Delta time</param>
    public void Update(float dt)
    {
        if (!Enable)
        {
            return;
        }

        _currentTime -= dt;
        if (_currentTime <= 0)
        {
            if (!isLoop)
            {
                Enable = false;
            }
            else
            {
                // Adding the duration instead of setting it keeps any overshoot, so loop timing
                // doesn't drift.
                _currentTime += Duration;
            }
            if (_onTimer != null)
            {
                _onTimer();
            }
        }
    }

    /// <summary>
    /// Progress of current iteration
    /// </summary>
    public float Progress
    {
        get { return MathHelper.IsFloatNull(Duration) ? 0 : Mathf.Clamp(1f - _currentTime / Duration, 0f, 1f); }
    }

    /// <summary>
    /// Resets timer
    /// </summary>
    public void Reset(float newDuration = 0)
    {
        // Disabling first makes the Enable setter go past its early return, so the time is always
        // reset.
        Enable = false;
        Enable = true;
        // A positive newDuration only shortens the time left for this iteration; Duration itself
        // stays the same.
        if ((newDuration > 0) && (_currentTime > (newDuration)))
        {
            _currentTime = newDuration;
        }
    }
}
