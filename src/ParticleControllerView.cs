/*
 * Couples a carriage's simulation state to its particle effects. Start gathers the controllers
 * into one list. Init subscribes to carriage and engine state changes, which a
 * ParticleStateVisitor turns into whistle or emergency-brake effects; it also switches sparks and
 * whistle steam off and, outside stations, hooks piston animation events. Each frame Update feeds
 * direction, speed and engine power into the smoke, piston steam and booster effects, and keeps
 * emergency braking running until the carriage stops or expected power rises. Update does nothing
 * until Init has set _carriage.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class ParticleControllerView : MonoBehaviour
{
	#region Consts
	private const float Tollerance = 0.01f;
	#endregion
	
	#region Fields
	/// <summary>
	/// Built in Init around this view, so visitor callbacks can reach its public controllers and
	/// brake methods.
	/// </summary>
	private ParticleStateVisitor _particleStateVisitor;
	private Carriage _carriage;
	
	private Vector3 _lastDirection;
	private float _lastSpeed;
	/// <summary>
	/// The engine's ExpectedPower from the previous frame; a rise above it ends emergency braking.
	/// </summary>
	private float _prewExpectedPower;

	/// <summary>
	/// Set by EmergencyBrake and cleared by StopEmergencyBrake; while true, Update rescales spark
	/// emission every frame.
	/// </summary>
	private bool _emergencyBraking;
	
	/// <summary>
	/// Public because ParticleStateVisitor reads it directly to start the whistle.
	/// </summary>
	public LocomotiveSmokeController _locomotiveSmokeController;
	public LocomotiveSteamController _locomotiveSteamController;
	public ParticleSystem boosterLeftPiston;
	public ParticleSystem boosterRightPistion;
	public ParticleSystem powerPiston;
	
	public List<PistonSteamController> _pistonSteamControllers;
	public List<BrakingSparksController> _brakingSparksControllers;
	public List<EmergencySparksController> _emergencySparksControllers;
	
	/// <summary>
	/// Flattened list of every controller; in this class it is read only for the velocity broadcast
	/// in Update.
	/// </summary>
	private List<BaseParticleController> _baseParticleControllers;
	
	private AnimatedCarriageView _provider;
	
    #endregion

    #region Methods

	#region MonoBehaviour
	public void Start()
	{		
		_baseParticleControllers = new List<BaseParticleController>();
		
		_baseParticleControllers.Add(_locomotiveSmokeController);
		_baseParticleControllers.Add(_locomotiveSteamController);
		// The smoke controller tints this system along with its own material and sets its lifetime
		// from speed.
		_locomotiveSmokeController.pistonSmoke = powerPiston;

		foreach(PistonSteamController pistonSteamController in _pistonSteamControllers)
		{
			_baseParticleControllers.Add(pistonSteamController);
		}
		
		foreach(BrakingSparksController brakingSparksController in _brakingSparksControllers)
		{
			_baseParticleControllers.Add(brakingSparksController);
		}
		
		foreach(EmergencySparksController emergencySparksController in _emergencySparksControllers)
		{
			_baseParticleControllers.Add(emergencySparksController);
		}
	}
	#endregion

	public void Init(Carriage carriage, AnimatedCarriageView eventProvider)
	{
		_particleStateVisitor = new ParticleStateVisitor(this);
		
		_carriage = carriage;
		_carriage.OnPrimaryStateChanged += OnStateChanged;
		
		if (_carriage.Engine != null)
		{
			_carriage.Engine.OnPrimaryStateChanged += OnStateChanged;
		}
		
		if (_brakingSparksControllers != null)
		{	
			for (int index = 0; index < _brakingSparksControllers.Count; ++index)
			{
				_brakingSparksControllers[index].SetEmitterState(false);
			}
		}
		
		if (_emergencySparksControllers != null)
		{	
			for (int index = 0; index < _emergencySparksControllers.Count; ++index)
			{
				_emergencySparksControllers[index].SetEmitterState(false);
			}
		}
		
		_locomotiveSteamController.SetEmitterState(false);
		
		// At a station, piston steam is only switched off and no animation events are hooked, so
		// PlayLeft and PlayRight never fire.
		if(Game.IsStation)
		{	for (int index = 0; index < _pistonSteamControllers.Count; ++index)
			{
				PistonSteamController pistonSteamController = _pistonSteamControllers[index];
				pistonSteamController.SetEmitterState(false);
			}
		}
		else
		{
			// Kept so OnDestroy can unsubscribe the same handlers.
			_provider = eventProvider;
			if(_provider != null)
			{
				for (int index = 0; index < _pistonSteamControllers.Count; ++index)
				{
					PistonSteamController pistonSteamController = _pistonSteamControllers[index];
					pistonSteamController.SetEmitterState(false);
				}
				_provider.AnimationListener.OnLeftPistonOut += PlayLeft;
				_provider.AnimationListener.OnRightPistonOut += PlayRight;
			}
		}
	}

	/// <summary>
	/// Both piston-out events replay the same powerPiston system.
	/// </summary>
	void PlayLeft()
	{
		if(powerPiston != null)
		{
			powerPiston.Play();
		}
	}

	void PlayRight()
	{
		if(powerPiston != null)
		{
			powerPiston.Play();
		}		
	}

	public void Update()
	{
		if (_carriage == null)
		{
			return;
		}
		
		// Broadcasts only when the direction changes at all or the speed moves by more than
		// Tollerance (0.01), so nothing is sent while motion is steady.
		if ((_lastDirection - _carriage.Direction).sqrMagnitude > 0.0f || Mathf.Abs(_lastSpeed - _carriage.Speed) > Tollerance)
		{
			_lastDirection = _carriage.Direction;
			_lastSpeed = _carriage.Speed;
			
			if (_baseParticleControllers != null)
			{
				for (int index = 0; index < _baseParticleControllers.Count; ++index)
				{
					// Particles receive the opposite of the carriage's motion vector.
					_baseParticleControllers[index].SetVelocity(-(_lastDirection * _lastSpeed));
				}
			}
		}
		if (_emergencyBraking)
		{
			Train train = Train.userTrain;
			// The force is speed relative to half the maximum speed: speed 10 with MaxSpeed 40
			// gives 0.5. SetMaxEmission clamps values above 1, so sparks stay at full strength
			// until speed drops below half the maximum.
			SetBrakingForce(_carriage.Speed / (train.Movement.MaxSpeed / 2.0f));
			// _prewExpectedPower is still last frame's value here, because it is updated below;
			// this check must stay before that update.
			if (_carriage.Speed <= 0.0f || (_carriage.Engine != null && _carriage.Engine.ExpectedPower > _prewExpectedPower))
			{
				StopEmergencyBrake();
			}
		}

		if (_carriage.Engine != null)
		{
			// Recorded after the braking check, so the next frame compares against this frame's
			// value.
			_prewExpectedPower = _carriage.Engine.ExpectedPower;
		}
		if (_carriage.Engine != null)
		{
			if(boosterRightPistion != null && boosterLeftPiston != null)
			{
				if(_carriage.Engine.Faf.IsActive)
				{
					boosterRightPistion.Play();
					boosterLeftPiston.Play();
				}
				else
				{
					boosterRightPistion.Stop();
					boosterLeftPiston.Stop();
				}
			}
			
			const float maxPowerRatio = 1.0f;
			
			float maxPower = _carriage.Engine.MaxPower;
			
			// Keeps the ratio divisions below from dividing by zero.
			if(maxPower == 0.0f)
			{
				maxPower = 1.0f;
			}
			
			// One minus the gap between actual and expected power as a fraction of max: MaxPower
			// 100, Power 40, ExpectedPower 70 gives 1 − 30/100 = 0.7. Matched power gives 1.
			float smokeRatio = maxPowerRatio - Mathf.Clamp(Mathf.Abs(_carriage.Engine.Power - _carriage.Engine.ExpectedPower), 0.0f, _carriage.Engine.MaxPower)/maxPower;
			float speedRatio = _carriage.Engine.ExpectedPower/maxPower;
			
			float speedFraction = 0.0f;
			if (Train.userTrain.Movement.MaxSpeed > 0.0f)
			{
				// Example: speed 20, MaxSpeed 40 and speedRatio 0.5 give 20 / 40.5 / 2 ≈ 0.247.
				speedFraction = _carriage.Speed / (Train.userTrain.Movement.MaxSpeed + speedRatio) / 2.0f;
			}
			else
			{
				// Fallback fraction when the train reports no positive maximum speed.
				speedFraction = 0.1f;	// 1/10
			}
			
			// The square root lifts middle values, so a ratio of 0.25 becomes 0.5.
			_locomotiveSmokeController.SetPower(Mathf.Sqrt(smokeRatio));
			_locomotiveSmokeController.SetSpeed(speedFraction);
			_locomotiveSmokeController.SetBoost(_carriage.Engine.Faf.IsActive);
			
			SetSteamBoost(_carriage.Engine.Faf.IsActive);
			// Steam is the complement of smoke: a smokeRatio of 0.7 gives 0.35, and matched power
			// still leaves 0.05.
			SetSteamPower(maxPowerRatio - smokeRatio + 0.05f);
		}
	}
	
	public void SetSteamBoost(bool value)
	{
		for (int index = 0; index < _pistonSteamControllers.Count; ++index)
		{
			PistonSteamController pistonSteamController = _pistonSteamControllers[index];
			pistonSteamController.SetBoost(value);
		}
	}
	
	public void SetSteamPower(float value)
	{
		for (int index = 0; index < _pistonSteamControllers.Count; ++index)
		{
			PistonSteamController pistonSteamController = _pistonSteamControllers[index];
			pistonSteamController.SetMaxEmission(value);
		}
	}
	
	public void EnableSteam()
	{
		for (int index = 0; index < _pistonSteamControllers.Count; ++index)
		{
			PistonSteamController pistonSteamController = _pistonSteamControllers[index];
			pistonSteamController.SetEmitterState(true);
		}
	}
	
	public void DisableSteam()
	{
		for (int index = 0; index < _pistonSteamControllers.Count; ++index)
		{
			PistonSteamController pistonSteamController = _pistonSteamControllers[index];
			pistonSteamController.SetEmitterState(false);
		}
	}
	
	/// <summary>
	/// Only the new state is dispatched; the visitor decides which effect, if any, follows.
	/// </summary>
	void OnStateChanged(BaseState newState, BaseState oldState)
	{
		newState.Accept(_particleStateVisitor);
	}
	
	public void Brake()
	{
		for (int index = 0; index < _brakingSparksControllers.Count; ++index)
		{
			_brakingSparksControllers[index].SetEmitterState(true);
		}
	}

	public void StopBrake()
	{
		for (int index = 0; index < _brakingSparksControllers.Count; ++index)
		{
			_brakingSparksControllers[index].SetEmitterState(false);
		}
	}
	
	/// <summary>
	/// Turns on both spark groups and sets the flag, so Update starts scaling their emission by
	/// speed.
	/// </summary>
	public void EmergencyBrake()
	{
		for (int index = 0; index < _emergencySparksControllers.Count; ++index)
		{
			_emergencySparksControllers[index].SetEmitterState(true);
		}
		
		for (int index = 0; index < _brakingSparksControllers.Count; ++index)
		{
			_brakingSparksControllers[index].SetEmitterState(true);
		}
		
		_emergencyBraking = true;
	}

	/// <summary>
	/// Both spark groups get the same fraction; the flag is set again here as well.
	/// </summary>
	private void SetBrakingForce(float force)
	{
		for (int index = 0; index < _emergencySparksControllers.Count; ++index)
		{
			_emergencySparksControllers[index].SetMaxEmission(force);
		}

		for (int index = 0; index < _brakingSparksControllers.Count; ++index)
		{
			_brakingSparksControllers[index].SetMaxEmission(force);
		}
		_emergencyBraking = true;
	}
	
	/// <summary>
	/// Switches both groups off and clears the flag; the last emission fractions stay on the
	/// emitters.
	/// </summary>
	void StopEmergencyBrake()
	{
		for (int index = 0; index < _emergencySparksControllers.Count; ++index)
		{
			_emergencySparksControllers[index].SetEmitterState(false);
		}

		for (int index = 0; index < _brakingSparksControllers.Count; ++index)
		{
			_brakingSparksControllers[index].SetEmitterState(false);
		}

		_emergencyBraking = false;
	}
	
	#region Unity lifecycle
	/// <summary>
	/// Unsubscribes so the animation listener no longer calls into a destroyed view.
	/// </summary>
	void OnDestroy()
	{
		if(_provider != null)
		{
			_provider.AnimationListener.OnLeftPistonOut -= PlayLeft;
			_provider.AnimationListener.OnRightPistonOut -= PlayRight;
		}
	}
	#endregion
	#endregion
}

/// <summary>
/// Maps engine and carriage states to effects: WhistleState starts the steam whistle and
/// HandleBrakingState starts emergency braking, while the other visits do nothing.
/// </summary>
class ParticleStateVisitor : BaseStateVisitor
{
	#region Fields
	private readonly ParticleControllerView _particleControllerView;
	#endregion
	
	#region Constructors
	public ParticleStateVisitor(ParticleControllerView particleController)
	{
		_particleControllerView = particleController;
	}
	#endregion
	
	#region Methods
	public override void Visit(EngineSpeedUpState state)
	{
	}
	
	public override void Visit(WhistleState state)
	{
		_particleControllerView._locomotiveSteamController.Vhistle();
	}
	
	public override void Visit(HandleBrakingState state)
	{
		_particleControllerView.EmergencyBrake();
	}
	
	public override void Visit(CarriageRollState state)
	{
	}
	
	public override void Visit(CarriageStopState state)
	{
	}

	public override void Visit(CarriageDetachedState state)
	{
	}
	#endregion
}
