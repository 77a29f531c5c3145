/*
 * Drives locomotive chimney smoke. SetSpeed maps a 0 to 1 speed fraction onto the emitter's upward
 * velocity, particle energy and emission. SetPower stores a target power that Update eases toward
 * each frame. The eased value tints the smoke material and the optional pistonSmoke system.
 * OnEnableInternal reads the upper velocity and energy limits from the emitter.
 */
using UnityEngine;

public class LocomotiveSmokeController : BaseParticleController
{
	#region Consts
	private const float MinYVelocity = 3.0f;
	private const float MinEnergy = 1.0f;
	private const float PowerBoostingSpeed = 1.0f;
	private const float DefaultBoostRatio = 1.0f;
	#endregion
	
	#region Fields
	private Material _smokeMaterial;
	public ParticleSystem pistonSmoke;
	
	private float _speed;
	private float _energy;

	private float _expectedPower;
	private float _currentPower;

	private float _maxYVelocity = 6.0f;
	private float _maxEnergy = 2.0f;

	private float _boostRatio = DefaultBoostRatio;
	#endregion
	
	#region Methods
	protected override void OnEnableInternal()
	{
		_smokeMaterial = particleRenderer.material;
		// The emitter's configured velocity and energy become the upper ends of the SetSpeed
		// interpolation, replacing the field initializers.
		_maxYVelocity = baseParticleEmitter.localVelocity.y;
		_maxEnergy = baseParticleEmitter.maxEnergy;
	}
	
	public void SetPower(float value)
	{
		_expectedPower = Mathf.Clamp01(value);
		
		if (_smokeMaterial != null)
		{
			// The tint uses the eased _currentPower from Update, not the value just passed in, so
			// the colour trails the target; at power 0 the tint is black.
			Color newTint = RenderSettings.ambientLight * RenderSettings.ambientIntensity * _currentPower;
			_smokeMaterial.SetColor("_TintColor", newTint);

			if(pistonSmoke != null)
			{
				pistonSmoke.startColor = newTint;
			}
		}
	}
	
	public void SetSpeed(float value)
	{
		// Mathf.Lerp clamps its fraction, so with _maxEnergy 2 a value of 0.5 gives energy 1.5 and
		// any value above 1 gives 2.
		_energy = Mathf.Lerp(MinEnergy, _maxEnergy, value);
		_speed = Mathf.Lerp(MinYVelocity, _maxYVelocity, value);
		if(pistonSmoke != null)
		{
			// The lifetime is not clamped: 0.5 s at value 0 and 1 s at value 1.
			pistonSmoke.startLifetime = 0.5f + 0.5f*value;
		}

		baseParticleEmitter.localVelocity = new Vector3(0.0f, _speed*_boostRatio, 0.0f);
		baseParticleEmitter.maxEnergy = _energy*_boostRatio;
		baseParticleEmitter.maxEmission = baseMaxEmission*_boostRatio;
	}
	
	void Update()
	{
		// Exponential easing: with deltaTime 0.02, each frame closes 2% of the remaining gap to
		// the target.
		_currentPower = Mathf.Lerp(_currentPower, _expectedPower/_boostRatio, Time.deltaTime * PowerBoostingSpeed);
	}
	
	public void SetBoost(bool value)
	{
	}
	#endregion
}
