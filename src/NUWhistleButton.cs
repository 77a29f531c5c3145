/*
 * ParticalEmitterOptions records a particle emitter's authored values so code that later
 * overwrites the emitter can scale from them. NUWhistleButton sways the whistle handle at idle,
 * shows recharge progress from the engine's Whistle, and on Run plays a Horn coroutine. That
 * coroutine pulls the handle down, stretches the cable and scales both emitters along one curve
 * for the whistle's work time. Init must supply the whistle before Run or the recharge display do
 * anything.
 */
using System.Collections;

using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ParticalEmitterOptions
{
    public float baseMinEmission;
    public float baseMaxEmission;
    public float baseMinEnergy;
    public float baseMaxEnergy;
    public float baseMinSize;
    public float baseMaxSize;

    /// <summary>
    /// Min and max emission, energy and size are all read once at construction; later changes to
    /// the emitter do not update them.
    /// </summary>
    public ParticalEmitterOptions(ParticleEmitter emitter)
    {
        baseMinEmission = emitter.minEmission;
        baseMaxEmission = emitter.maxEmission;
        baseMinEnergy = emitter.minEnergy;
        baseMaxEnergy = emitter.maxEnergy;
        baseMaxSize = emitter.maxSize;
        baseMinSize = emitter.minSize;
    }
}

public class NUWhistleButton : MonoBehaviour
{
    public AnimationCurve ACIdleRotation;
    public AnimationCurve ACWhistleAction;
    public Transform whistleHandle;
    public Transform whistleCable;
    public Transform whistleRoot;
    public GameObject rechargePanelGo;
    public Image imgRecharge;

    private float _elapsedTime;
	private float _whistleScale;
    public ParticleEmitter whistleParticleEmitter;
    public ParticleEmitter jetParticleEmitter;

	private float _elapsedWhislteTime;
    private float _maxWhistleTime;

    private ParticalEmitterOptions whistleOptions;
    private ParticalEmitterOptions jetOptions;

    private Whistle _whistle;

    public void Awake()
    {
        // The cable's original vertical scale is the base for the stretch; curve value 1 makes it
        // 2.6 times as long.
        _whistleScale = whistleCable.transform.localScale.y;
        // The whistle duration is read once here, so later changes to the context do not affect
        // this button.
        _maxWhistleTime = SpecialModifiersTrain.Context.whistleWorkTime;
        whistleOptions = new ParticalEmitterOptions(whistleParticleEmitter);
        jetOptions = new ParticalEmitterOptions(jetParticleEmitter);
        whistleParticleEmitter.maxEmission = 0;
        jetParticleEmitter.maxEmission = 0;
    }

    public void Init(TrainEngine engine)
    {
        _whistle = engine.Whistle;
    }

    protected void Update()
    {
        _elapsedTime += Time.deltaTime;
		// The idle sway repeats every 8 seconds: the y angle is -200 plus up to 6 degrees from the
		// curve.
		if(_elapsedTime < 8f)
		{
            whistleHandle.transform.localEulerAngles = new Vector3(0, 6 * ACIdleRotation.Evaluate(_elapsedTime / 8f) - 200, 0);
		}
		else
		{
			_elapsedTime = 0f;
		}
        if (_whistle != null && _whistle.IsRecharge)
        {
            imgRecharge.fillAmount = _whistle.RechargeProgress;
        }
        // The recharge panel is toggled only when the whistle marks itself dirty, and the flag is
        // cleared right after, so each change is applied once.
        if (_whistle != null && _whistle.IsDirty)
        {
            rechargePanelGo.SetActive(_whistle.IsRecharge);
            _whistle.IsDirty = false;
        }
    }
	
	public void Run()
    {
        // Nothing plays without a bound whistle that is enabled and usable; the animation starts
        // before the whistle itself runs.
        if (_whistle == null || !_whistle.IsEnable || !_whistle.CanUse)
        {
            return;
        }
		StartCoroutine(Horn());
        _whistle.Run();
	}
	
	protected IEnumerator Horn()
    {
        _elapsedWhislteTime = 0f;

        var whistleHandlePos = whistleHandle.localPosition;
		while(_elapsedWhislteTime < _maxWhistleTime) 
		{
			
			// The curve is sampled over 0 to 1 of the work time, and one value drives the handle,
			// cable and emission together.
			var evaluate = ACWhistleAction.Evaluate(_elapsedWhislteTime / _maxWhistleTime);
			var tmpPos = whistleHandlePos;
			// The handle drops by up to 55 units from where it stood when the horn started.
			tmpPos.y -= 55f*evaluate;
            whistleHandle.localPosition = tmpPos;
            
			whistleCable.localScale = new Vector3(1, _whistleScale * (1f + 1.6f * evaluate), 1);
           
            whistleParticleEmitter.minEmission = evaluate * whistleOptions.baseMinEmission;
            whistleParticleEmitter.maxEmission = evaluate * whistleOptions.baseMaxEmission;
            whistleParticleEmitter.maxEnergy = evaluate * whistleOptions.baseMaxEnergy;
            // Size is sampled on a timeline half a second longer, so it trails the other values.
            // With a 2 s work time, at 1 s it reads the curve at 0.4 instead of 0.5.
            whistleParticleEmitter.maxSize = ACWhistleAction.Evaluate(_elapsedWhislteTime / (_maxWhistleTime + 0.5f)) * whistleOptions.baseMaxSize;

            jetParticleEmitter.minEmission = evaluate * jetOptions.baseMinEmission;
            jetParticleEmitter.maxEmission = evaluate * jetOptions.baseMaxEmission;
            jetParticleEmitter.maxEnergy = evaluate * jetOptions.baseMaxEnergy;
            jetParticleEmitter.maxSize = ACWhistleAction.Evaluate(_elapsedWhislteTime / (_maxWhistleTime + 0.5f)) * jetOptions.baseMaxSize;
            
			yield return null;

		    _elapsedWhislteTime += Time.deltaTime;

		    // When time runs out, both emitters' maxEmission is set to zero, which stops the
		    // steam.
		    if (_elapsedWhislteTime >= _maxWhistleTime)
		    {
                whistleParticleEmitter.maxEmission = 0;
                jetParticleEmitter.maxEmission = 0;
		    }
		}
	}
}
