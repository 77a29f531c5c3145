/*
 * Wraps the legacy particle components on one GameObject so callers can scale emission strength by
 * a 0 to 1 fraction. OnEnable caches the animator, renderer and emitter, records the emitter's
 * maxEnergy and maxEmission as baselines, then calls the OnEnableInternal hook. The setters
 * multiply those baselines, so repeated calls never compound.
 */
using UnityEngine;

public class BaseParticleController : MonoBehaviour
{
	#region Fields
	protected ParticleAnimator particleAnimator;
	protected ParticleRenderer particleRenderer;
	protected ParticleEmitter baseParticleEmitter;
	protected float baseMaxEnergy;
	protected float baseMaxEmission;
	
	#endregion
	 
	#region Methods
	
	void OnEnable()
	{
		particleAnimator = GetComponent<ParticleAnimator>();
		particleRenderer = GetComponent<ParticleRenderer>();
		baseParticleEmitter = GetComponent<ParticleEmitter>();
		
		// Baselines are captured on each enable, and the scaling setters multiply them rather than
		// the emitter's current values: base 40 with value 0.5 gives 20 however often it is
		// called.
		baseMaxEnergy = baseParticleEmitter.maxEnergy;
		baseMaxEmission = baseParticleEmitter.maxEmission;
		
		// Runs after the caches are filled, so overrides can read particleRenderer and
		// baseParticleEmitter.
		OnEnableInternal();
	}
	
	protected virtual void OnEnableInternal()
	{}
	
	public void SetMaxPower(float value)
	{
		if (baseParticleEmitter != null)
		{
			// Out-of-range input is clamped, so 1.5 scales by 1 and -0.2 by 0.
			value = Mathf.Clamp(value, 0.0f, 1.0f);
			baseParticleEmitter.maxEnergy = baseMaxEnergy * value;
		}
	}
	
	public virtual void SetMaxEmission(float value)
	{
		if (baseParticleEmitter != null)
		{
			value = Mathf.Clamp(value, 0.0f, 1.0f);
			baseParticleEmitter.maxEmission = baseMaxEmission * value;
		}
	}
	
	public void SetVelocity(Vector3 velocity)
	{
		if (particleAnimator != null)
		{
		}
	}
	
	public void SetEmitterState(bool state)
	{
		if (baseParticleEmitter != null)
		{
			baseParticleEmitter.emit = state;
		}
	}
	#endregion
}
