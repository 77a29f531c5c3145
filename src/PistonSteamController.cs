/*
 * Piston steam emitter whose emission is its baseline times a clamped fraction plus a boost
 * offset. Each emission update also retints its material to the scene ambient colour. Start
 * snapshots the baselines so Reset can restore them.
 */
using UnityEngine;

public class PistonSteamController : BaseParticleController
{
	#region Consts
	private const float DefaultRatio = 0.0f;
	private const float DefaultBoostRatio = 0.5f;
	#endregion
	
	#region Fields
	private Material _smokeMaterial;
	private float _steamBaseMaxEnergy;
	private float _steamBaseMaxEmission;
	
	private float _boostRatio;
	#endregion

	#region Methods
	protected override void OnEnableInternal()
	{
		_smokeMaterial = particleRenderer.material;
	}
	
	public void Start()
	{
		_steamBaseMaxEnergy = baseMaxEnergy;
		_steamBaseMaxEmission = baseMaxEmission;
	}
	
	public override void SetMaxEmission(float value)
	{
		value = Mathf.Clamp(value, 0.0f, 1.0f);
		
		if (baseParticleEmitter != null)
		{
			// Base 20, value 0.35 and boost on (0.5) give 20 × 0.85 = 17, so boost can push
			// emission up to 1.5 times the baseline.
			baseParticleEmitter.maxEmission = baseMaxEmission * (value + _boostRatio);
		}
		
		if (_smokeMaterial != null)
		{
			Color newTint = RenderSettings.ambientLight * RenderSettings.ambientIntensity;
			_smokeMaterial.SetColor("_TintColor", newTint);
		}
	}
	
	public void SetBoost(bool value)
	{
		// _boostRatio is 0 until the first call, the same as DefaultRatio.
		_boostRatio = value ? DefaultBoostRatio : DefaultRatio;
	}
	
	public void Reset()
	{
		// Restores the values captured in Start; the emitter itself changes only on the next
		// SetMaxEmission call.
		baseMaxEmission = _steamBaseMaxEmission;
		baseMaxEnergy = _steamBaseMaxEnergy;
	}
	#endregion
}
