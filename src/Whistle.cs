/*
 * Runs a timed whistle cycle: Run starts the active timer, its expiry starts the recharge timer,
 * and the end of recharge enables the whistle again. Each transition sets IsDirty and notifies
 * subscribers, with the whistle engine state on Run and the regular state when either timer ends.
 * Update must be called repeatedly to advance both timers.
 */
using System;
using UnityEngine;
public class Whistle
{
	private readonly Timer _actionTimer;
	private readonly Timer _rechargeTimer;
	private event Action<BaseState> _onWhistleAction;
	public bool IsEnable { get; private set; }
	public bool IsActive { get; private set; }
	public bool IsRecharge { get; private set; }
	/// <summary>
	/// External gate that Run checks alongside IsEnable; Reset sets it back to true.
	/// </summary>
	public bool CanUse { get; set; }
	public bool IsDirty { get; set; }
	public float RechargeProgress
	{
		get
		{
			return this._rechargeTimer.Progress;
		}
	}
	public Whistle(Action<BaseState> action)
	{
		this._actionTimer = new Timer(BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.whistleWorkTime, new Action(this.OnActiveTimerFinished));
		this._rechargeTimer = new Timer(BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.whistleRechargeTime, new Action(this.OnRechargeTimerFinished));
		this.Reset(action);
	}
	public void AddAction(Action<BaseState> action)
	{
		this._onWhistleAction += action;
	}
	public void RemoveAction(Action<BaseState> action)
	{
		this._onWhistleAction -= action;
	}
	/// <summary>
	/// Replaces all subscribers with the single given action and disables both timers.
	/// </summary>
	public void Reset(Action<BaseState> action)
	{
		this.CanUse = true;
		this.IsEnable = true;
		this.IsRecharge = false;
		this.IsDirty = true;
		this._actionTimer.Enable = false;
		this._rechargeTimer.Enable = false;
		this._onWhistleAction = action;
	}
	public void Run()
	{
		// Ignored when CanUse is off, and during the active and recharge phases, since IsEnable is
		// false then.
		if (!this.CanUse || !this.IsEnable)
		{
			return;
		}
		this._actionTimer.Enable = true;
		this.IsEnable = false;
		this.IsActive = true;
		this.IsDirty = true;
		if (this._onWhistleAction != null)
		{
			this._onWhistleAction(BaseState.Factory.TrainEngineWhistle);
		}
	}
	private void OnActiveTimerFinished()
	{
		this._rechargeTimer.Enable = true;
		this.IsActive = false;
		this.IsRecharge = true;
		this.IsDirty = true;
		if (this._onWhistleAction != null)
		{
			this._onWhistleAction(BaseState.Factory.TrainEngineRegular);
		}
	}
	private void OnRechargeTimerFinished()
	{
		this.IsEnable = true;
		this.IsRecharge = false;
		this.IsDirty = true;
		if (this._onWhistleAction != null)
		{
			this._onWhistleAction(BaseState.Factory.TrainEngineRegular);
		}
	}
	public void Update(float dt)
	{
		this._actionTimer.Update(dt);
		this._rechargeTimer.Update(dt);
	}
	public string StateToString
	{
		get
		{
			// IsEnable is checked first, then IsActive; any other state is reported as recharge
			// with its progress.
			if (this.IsEnable)
			{
				return "Enable";
			}
			if (this.IsActive)
			{
				return "Active " + UIHelper.PercentToString(this._actionTimer.Progress, true);
			}
			return "Recharge " + UIHelper.PercentToString(this._rechargeTimer.Progress, true);
		}
	}
	public void Destroy()
	{
		// Drops every subscriber, so later timer expiries notify no one.
		this._onWhistleAction = null;
	}
}
