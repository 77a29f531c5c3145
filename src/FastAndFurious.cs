/// <summary>
/// Runs a timed power boost that goes through active, recharge and ready phases on two timers. Run
/// starts the active timer only when the boost is enabled and CanUse allows it. When that timer
/// ends, the boost turns inactive and the recharge timer starts. When recharge ends, the boost is
/// enabled again. PowerRatio returns the increase ratio only while the boost is active. Update
/// advances the active timer by raw dt and the recharge timer by dt scaled by the operator's
/// cooldown coefficient. Durations come from the engine context, and SetActiveDurationBonus can
/// lengthen the active phase.
/// </summary>
public class FastAndFurious
{
    private readonly Timer _actionTimer;
    private readonly Timer _rechargeTimer;
	private float _durationBonus = 0;

    public FastAndFurious(TrainEngineContext context)
    {
        PowerIncreaseRatio = context.fafPowerIncreaseRatio;
        ReloadTime = context.fafRechargeTime;
        BaseDuration = context.fafActiveTime;
        _actionTimer = new Timer(context.fafActiveTime, OnActiveTimerFinished);
        _rechargeTimer = new Timer(context.fafRechargeTime, OnRechargeTimerFinished);
        CanUse = true;
        IsEnable = true;
    }

    /// <summary>
    /// An outside gate that only Run checks; clearing it does not stop a boost or a recharge
    /// already running.
    /// </summary>
    public bool CanUse { get; set; }
    public bool IsEnable { get; private set; }
    public bool IsActive { get; private set; }
    public float BaseDuration { get; private set; }
    public float ReloadTime { get; private set; }
    public float PowerIncreaseRatio { get; private set; }
    public float RechargeProgress
    {
        get { return _rechargeTimer.Progress; }
    }

    public float ActiveTimeInterval
    {
        get { return _actionTimer.Duration; }
    }

    public float RechargeTimeInterval
    {
        get { return _rechargeTimer.Duration; }
    }

    public float PowerRatio
    {
        get { return IsActive ? PowerIncreaseRatio : 0f; }
    }

    public float RelativeBoostTime
    {
        get { return _actionTimer.Progress; }
    }

	/// <summary>
	/// The bonus replaces any earlier one rather than adding to it. For example, base 5 with bonus
	/// 2 gives a duration of 7, and a later call with 3 gives 8.
	/// </summary>
	public void SetActiveDurationBonus(float durationBonus)
	{
		_durationBonus = durationBonus;
		_actionTimer.Duration = BaseDuration + _durationBonus;
	}

    private void OnActiveTimerFinished()
    {
        IsActive = false;
        _rechargeTimer.Enable = true;
    }

    private void OnRechargeTimerFinished()
    {
        IsEnable = true;
    }

    public void Run()
    {
        if (IsEnable && CanUse)
        {
            IsEnable = false;
            IsActive = true;
            _actionTimer.Enable = true;
        }
    }

    /// <summary>
    /// Makes the boost usable again at once and stops the active timer; the recharge timer's enable
    /// flag is left as it was.
    /// </summary>
    public void Reset()
    {
        IsEnable = true;
        IsActive = false;
        _actionTimer.Enable = false;
    }

    public void Update(float dt, Character engineOperator)
    {
        _actionTimer.Update(dt);

        // The coefficient speeds up recharge only. For example, 2 with dt 0.1 advances recharge by
        // 0.2, halving the wait. Zero or a negative value falls back to 1, so recharge never
        // stalls or runs backward.
        float coolDownTimeCoefficient = 1;
        if (engineOperator != null && engineOperator.DrivingSkill.FAFCoolDownTimeCoefficient > 0)
        {
            coolDownTimeCoefficient = engineOperator.DrivingSkill.FAFCoolDownTimeCoefficient;
        }

        _rechargeTimer.Update(dt * coolDownTimeCoefficient);
    }
}
