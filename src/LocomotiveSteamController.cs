/*
 * Turns the whistle steam emitter on when Vhistle is called and hands OnTimer, which turns it off,
 * to a Timer of VhistleTime seconds that Update ticks. The timer is created in OnEnableInternal,
 * so Update needs the component to have been enabled first.
 */
using UnityEngine;

public class LocomotiveSteamController : BaseParticleController
{
	#region Consts
	const float VhistleTime = 1.0f;
    #endregion
	
	#region Fields
	private Timer _vhistleTimer;
	private bool _isVistle;
	#endregion
	
	#region Methods
	protected override void OnEnableInternal()
	{
		_vhistleTimer = new Timer (VhistleTime, OnTimer);
		_isVistle = false;
	}
	
	void Update()
	{
		_vhistleTimer.Update(Time.deltaTime);
	}
	
	public void Vhistle()
	{
		_isVistle = true;
		_vhistleTimer.Enable = true;
		
		SetEmitterState(_isVistle);
	}

	void OnTimer()
	{
		_isVistle = false;
		
		SetEmitterState(_isVistle);
	}
	#endregion
}
