/*
 * Turns HP changes into floating "-N" or "+N" balloons and sums changes over time so that small
 * steps show as one number. OnHpChanged adds each change to a buffer and shows a balloon once the
 * total exceeds hpDiffToShow and at least showInterval seconds have passed since the last one.
 * Update advances that timer and flushes a total that crossed the threshold while the timer was
 * still running.
 */
using UnityEngine;

public class HpChangePopUpView
{
    public const float DefaultPopUpSpeed = 0.25f;

    private readonly float _hpDiffToShow;

    private readonly BaloonViewProperties _hpDecrease;
    private readonly BaloonViewProperties _hpIncrease;
    private readonly BaloonViewProperties _hpCritical;

    private float _previousHp;
    private float _accumulatedBuffer;
    private float _currentDuration;
    private float _showInterval = 0.5f;
    private Transform _lastTransform;
    private bool _lastIsCritical;

    public HpChangePopUpView(float initialHp, float hpDiffToShow, BaloonViewProperties hpDecrease, BaloonViewProperties hpIncrease, BaloonViewProperties hpCritical, float showInterval = 0.5f)
    {
        _hpDecrease = hpDecrease;
        _hpIncrease = hpIncrease;
        _hpCritical = hpCritical;

        _previousHp = initialHp;
        _hpDiffToShow = hpDiffToShow;
        _showInterval = showInterval;
    }

    public void Update(float dt)
    {
        if (_currentDuration < _showInterval)
        {
            _currentDuration += dt;
        }

        if (_currentDuration >= _showInterval && Mathf.Abs(_accumulatedBuffer) > _hpDiffToShow && _lastTransform != null)
        {
            // Passing the stored HP adds nothing to the buffer, so this only shows the total
            // already collected, at the last reported transform and criticality.
            OnHpChanged(_previousHp, _lastTransform, _lastIsCritical);
        }
    }

    public void OnHpChanged(float newHp, Transform transform, bool isCritical)
    {
        // Positive for damage and negative for healing; HP going from 100 to 90 and then to 95
        // leaves a buffer of 5.
        _accumulatedBuffer += (_previousHp - newHp);
        var accumulatedHpDiff = Mathf.Abs(_accumulatedBuffer);

        _previousHp = newHp;
        _lastTransform = transform;
        _lastIsCritical = isCritical;

        if (accumulatedHpDiff > _hpDiffToShow && _currentDuration >= _showInterval)
        {
            if (_accumulatedBuffer > 0)
            {
                var balloon = UIManager.instance.BaloonManager.GetBalloon();

                // The value is truncated, so 7.9 shows as "-7"; critical damage adds "!" and uses
                // its own style.
                var message = isCritical ? "-" + (int)accumulatedHpDiff + "!" : "-" + (int)accumulatedHpDiff;
                var properties = isCritical ? _hpCritical : _hpDecrease;
                balloon.Show(transform, message, properties);
            }
            else if (_accumulatedBuffer < 0)
            {
                var balloon = UIManager.instance.BaloonManager.GetBalloon();

                var message = "+" + (int)accumulatedHpDiff;
                balloon.Show(transform, message, _hpIncrease);
            }

            // Clearing both after a balloon starts a fresh sum and a fresh wait.
            _accumulatedBuffer = 0;
            _currentDuration = 0;
        }
    }

    public void Destroy()
    {

    }
}
