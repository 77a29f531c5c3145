/*
 * Animates the boost lever, highlight and two steam emitters from the train engine's boost state.
 * Awake records each emitter's authored emission and then mutes it, so later curves scale from
 * those base values. Init binds the engine and resets the visuals, and nothing updates until it
 * runs. Run starts the Boost coroutine, which plays lever and steam curves over four seconds and
 * then clears the engine flag. Update turns the engine's boost (Faf) state into highlight fill and
 * lever angle each frame.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class NUBoostButton : NUBaseObject
{
    private const float AnimationTime = 4.0f;
    public Image boostHighlight;
    public Color boosterReadyColor;
    public Color boosterRunColor;

    public AnimationCurve boostLeverCurve;
    public AnimationCurve steam01Curve;
    public AnimationCurve steam02Curve;

    public Transform boostLever;

    public EllipsoidParticleEmitter _steam1cachedParticleEmitter;
    public EllipsoidParticleEmitter _steam2cachedParticleEmitter;

    private ParticalEmitterOptions boosterEmitterOptions1;
    private ParticalEmitterOptions boosterEmitterOptions2;

    private bool _isInit;
    private TrainEngine _engine;

	// Use this for initialization
	private void Awake ()
    {
        // The options must be built before maxEmission is zeroed, or the base values would be
        // stored as 0.
        boosterEmitterOptions1 = new ParticalEmitterOptions(_steam1cachedParticleEmitter);
        boosterEmitterOptions2 = new ParticalEmitterOptions(_steam2cachedParticleEmitter);
        _steam1cachedParticleEmitter.maxEmission = 0.0f;
        _steam2cachedParticleEmitter.maxEmission = 0.0f;
	}

    public void Init(TrainEngine engine)
    {
        _engine = engine;
        _isInit = true;
        boostHighlight.gameObject.SetActiveOnce(true);
        boostHighlight.color = boosterReadyColor;
        boostHighlight.fillAmount = 1;
        boostLever.localEulerAngles = new Vector3(0, 0, 0);
        _steam1cachedParticleEmitter.maxEmission = 0;
        _steam2cachedParticleEmitter.maxEmission = 0;
    }

    void OnEnable()
    {
        boostHighlight.color = boosterReadyColor;
    }

    void OnDisable()
    {
        StopCoroutine(Boost());
    }

    public void Run()
    {
        if(!_isInit)
        {
            return;
        }
        // The boost starts only when the engine flag is already set and the train is not handle
        // braking.
        if(!_engine.IsEnabledFastAndFurious || Train.userTrain.IsHandleBraking)
        {
            return;
        }
        boostHighlight.color = boosterRunColor;
        _engine.IsEnabledFastAndFurious = true;
        StartCoroutine(Boost());
    }

    protected IEnumerator Boost()
    {
        var elapsedBoostTime = 0f;

        while (elapsedBoostTime < AnimationTime)
        {
            // The lever moves only during the first second, which samples the first quarter of its
            // curve; at 0.5 s it evaluates 0.125. The angle is then -100 times that value.
            if (elapsedBoostTime < 1)
            {
                var arm = boostLeverCurve.Evaluate(elapsedBoostTime / AnimationTime);
                boostLever.eulerAngles = new Vector3(0, 0, -arm * 100);
            }
            // Steam emission is a curve value times the base emission recorded in Awake, so a
            // curve at 0.5 gives half the authored rate.
            var steam1 = steam01Curve.Evaluate(elapsedBoostTime / AnimationTime);
            _steam1cachedParticleEmitter.maxEmission = steam1 * boosterEmitterOptions1.baseMaxEmission;
            _steam1cachedParticleEmitter.minEmission = steam1 * boosterEmitterOptions1.baseMinEmission;

            var steam2 = steam02Curve.Evaluate(elapsedBoostTime / AnimationTime);
            _steam2cachedParticleEmitter.maxEmission = steam2 * boosterEmitterOptions2.baseMaxEmission;
            _steam2cachedParticleEmitter.minEmission = steam2 * boosterEmitterOptions2.baseMinEmission;

            yield return null;
            
            elapsedBoostTime += Time.deltaTime;
            if (elapsedBoostTime >= AnimationTime)
            {
                _steam1cachedParticleEmitter.maxEmission = 0;
                _steam2cachedParticleEmitter.maxEmission = 0;
            }
        }

        // _engine is null-checked here because the coroutine can outlive a Show(false) or be
        // running before Init.
        if (_engine != null)
        {
            _engine.IsEnabledFastAndFurious = false;
        }
    }

    protected void Update()
    {
        if(!_isInit)
        {
            return;
        }

       
        // When active and still enabled, nothing changes. When active but no longer enabled, the
        // highlight drains as 1 - RelativeBoostTime (0.25 gives 0.75). When ready, it is full with
        // the ready color. Otherwise it is hidden and the lever follows recharge: progress 0.4
        // gives -60 degrees.
        if(_engine.Faf.IsActive)
        {
            if (_engine.Faf.IsEnable)
            {
                //do nothing
                return;
            }
            boostHighlight.fillAmount = 1 - _engine.Faf.RelativeBoostTime;
        }
        else if(_engine.Faf.IsEnable)
        {
            boostHighlight.gameObject.SetActiveOnce(true);
            boostHighlight.color = boosterReadyColor;
            if (boostHighlight.fillAmount < 1)
            {
                boostHighlight.fillAmount = 1;
            }
        }
        else
        {
            boostHighlight.gameObject.SetActiveOnce(false);
            var boostRecharge = _engine.Faf.RechargeProgress;
            boostLever.localEulerAngles = new Vector3(0, 0, -100 * (1.0f - boostRecharge));
        }
    }

    /// <summary>
    /// Hiding disarms the button until Init runs again; Show(true) does not re-arm it.
    /// </summary>
    public override void Show(bool showState = true)
    {
        if(!showState)
        {
            _isInit = false;
        }
    }
}
