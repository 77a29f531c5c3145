/*
 * Runs the locomotive control panel. Each frame, Update reads the bound Train and turns four gauge
 * needles to show speed, engine power, furnace coal and tender coal. It also scales a steam
 * particle effect, polls keyboard shortcuts and shows or hides the panels that depend on whether a
 * driver is on board. Create instantiates the prefab under the world UI root, and Init must bind a
 * Train before Update does anything, because Update returns early while the train, locomotive or
 * engine is missing. Slider and key input go through SliderChange, RunBrake and RunFaf to the
 * train or to the brake and boost buttons. All four gauge properties write into one shared
 * rotation vector and add the same vibration offset.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class NUTrainControlPanel : NUBaseObject
{
    public Image imgArrowSpeed;
    public Image speedRestriction;
    public Image imgArrowSteam, imgArrowCoal, imgArrowCoalTender, imgBrake, imgBrake2, imgFafToggle;
    public Button btnBrake, btnShowAttacSector;
    public Image driverImage;

    public NUBoostButton boostButton;

    public NUWhistleButton whistleButton;
    public NUBrakeButton brakeButton;
    
    public Slider slider;
    public CanvasGroup canvasGroupEnginePanel, canvasGroupWhistle;
    
    public EllipsoidParticleEmitter gaugeSteamEmitter;
    /// <summary>
    /// Base size, energy and emission ranges captured from the emitter in Awake; UpdateParticles
    /// interpolates between them.
    /// </summary>
    private ParticalEmitterOptions _gaugeEmitterOptions;

    /// <summary>
    /// Counts calls to UpdateVibrationAngle so the random needle jitter is re-rolled only every
    /// eleventh frame.
    /// </summary>
    private int _arrowVibrationCounter;
    private bool _isDriverPresent;
    private bool _isFafActive, _isWhistleActive;
    private RectTransform _rtArrowSpeed, _rtArrowPower, _rtArrowCoal, _rtArrowTender;
    private float _rndVibrationAngle;
    /// <summary>
    /// Shared by all four rotation properties: each one overwrites z and returns the struct by
    /// value, so one needle's angle cannot leak into another.
    /// </summary>
    private Vector3 _rotation = Vector3.zero;
    private Train _train;
    
    public static NUTrainControlPanel Create()
    {
        GameObject go = Instantiate(SpecialModifiersGUI.Context.PrefNUPanelTrainEngine);
        go.transform.SetParent(UIManager.instance.NUWorldRoot, false);
        return go.GetComponent<NUTrainControlPanel>();
    }

    private void Awake()
    {
        _rtArrowSpeed = imgArrowSpeed.GetComponent<RectTransform>();
        _rtArrowPower = imgArrowSteam.GetComponent<RectTransform>();
        _rtArrowCoal = imgArrowCoal.GetComponent<RectTransform>();
        _rtArrowTender = imgArrowCoalTender.GetComponent<RectTransform>();
        _gaugeEmitterOptions = new ParticalEmitterOptions(gaugeSteamEmitter);
        // Starts with no emission; UpdateParticles sets the real rate once a user train exists.
        gaugeSteamEmitter.maxEmission = 0;

        btnShowAttacSector.gameObject.SetActive(false);
    }

    public void Init(Train train)
    {
        _train = train;
        // The whistle and boost buttons are only initialised when the locomotive has an engine.
        if (train.Locomotive.Engine != null)
        {
            whistleButton.Init(train.Locomotive.Engine);
            boostButton.Init(train.Locomotive.Engine);
        }
    }

    public void SetStartSliderValue(float startPower)
    {
        // Clamps the start power to 0..1, so 1.3 becomes 1; outside action mode the slider is left
        // untouched.
        float val = Mathf.Clamp01(startPower);
        
        if (!Game.IsAction)
            return;

        slider.value = val;
        // Passes the clamped value to the train directly as well as to the slider.
        SliderChange(val);
    }

    public void SliderChange(float power)
    {
        // While the handle brake is on, slider moves are ignored and no power is applied.
        if (_train.IsHandleBraking)
            return;

        // Any accepted power change releases a full brake before the new power is set.
        _train.IsFullBrake = false;
        _train.SetPower(power);
    }

    void KeyboardInput()
    {
        // Cheap exit on frames with no key held.
        if (!Input.anyKey)
            return;

        if (!_isDriverPresent)
            return;

        SpecialModifiersGUIContext c = SpecialModifiersGUI.Context;

        // Each press moves the slider by one tenth; the Slider clamps the result to its own range.
        if (Input.GetKeyDown(c.powerUp))
            slider.value += 0.1f;
        if (Input.GetKeyDown(c.powerDown))
            slider.value -= 0.1f;
        if (Input.GetKeyDown(c.brake))
            RunBrake();
        if (Input.GetKeyDown(c.faf))
            RunFaf();
    }
    
    private Vector3 SpeedArrowRotation
    {
        get
        {
            // Converts m/s to mph and caps it at 60. At 2.86 degrees per mph, 30 mph turns the
            // needle to about -85.8 degrees plus jitter, and 60 mph to -171.6.
            float speed = _train.Speed * MathHelper.CnvMeterPerSecToMilePerHour;    
            speed = Mathf.Clamp(speed, 0f, 60f);
            _rotation.z = -(speed * 2.86f) + _rndVibrationAngle;
            return _rotation;
        }
    }

    private Vector3 PowerArrowRotation
    {
        get
        {
            // Relative power 0 puts the needle at +45 degrees and 1 puts it at -225, a 270-degree
            // sweep; 0.5 gives -90.
            _rotation.z = -_train.Locomotive.Engine.RelativePower01 * 270f + 45f + _rndVibrationAngle;
            return _rotation;
        }
    }

    private Vector3 CoalArrowRotation
    {
        get
        {
            // A zero furnace capacity would divide by zero, so the needle is parked at -45 degrees
            // with no jitter.
            if(MathHelper.IsFloatNull(_train.Locomotive.Engine.CoalMassInFurnaceMax))
                _rotation.z = -45f;
            else
            {
                float coalMassRatio = _train.Locomotive.Engine.CoalMassInFurnace / _train.Locomotive.Engine.CoalMassInFurnaceMax;
                _rotation.z = -coalMassRatio * 270f + 45f + _rndVibrationAngle;
            }

            return _rotation;
        }
    }

    private Vector3 CoalInTenderArrowRotation
    {
        get
        {
            // With no tender or a zero capacity, the needle is parked at -225, which is the same
            // angle a ratio of 1 produces.
            if (_train.Tender == null || MathHelper.IsFloatNull(_train.Tender.CoalMaxMass))
            {
                _rotation.z = -225f;
                return _rotation;
            }
        
            // The ratio is the whole train's coal mass over the tender's capacity.
            float coalMassRatio = _train.CoalMass / _train.Tender.CoalMaxMass;
            _rotation.z = -coalMassRatio * 270f + 45f + _rndVibrationAngle;
            return _rotation;
        }
    }
    
    public void OnReverseButtonClick()
    {
        if (_train != null)
            _train.Movement.IsRearMoving = !_train.Movement.IsRearMoving;
    }

    public void OnSliderPowerChange()
    {
        // Slider moves made while no driver is on board do not reach the train.
        if (!_isDriverPresent)
            return;

        SliderChange(slider.value);
    }

    private void UpdateVibrationAngle()
    {
        // The post-increment returns on counts 0 to 10, so the reset and re-roll happen on the
        // eleventh call.
        if (_arrowVibrationCounter++ < 10)
            return;
        _arrowVibrationCounter = 0;

        float speed = (float)_train.Speed;
        float maxSpeed = _train.Movement.MaxSpeed;
        // When max speed is zero or the game is paused, the previous jitter angle is kept.
        if(MathHelper.IsFloatNull(maxSpeed) || Time.timeScale <= 0f) 
            return;

        // Jitter grows linearly with speed: at half of max speed the needles shake within ±1
        // degree, and at full speed within ±2.
        float maxAngle = 2f * speed / maxSpeed;
        _rndVibrationAngle = UnityEngine.Random.Range(-maxAngle, maxAngle);
    }

    public void RunFaf()
    {
        // Boost is refused without a driver or while the train is fully braked or braking for an
        // obstacle.
        if (!_isDriverPresent || _train.IsFullBrake || _train.IsBrakingByObstacle)
            return;

        boostButton.Run();
    }

    public void RunBrake()
    {
        if (!_isDriverPresent)
            return;

        brakeButton.Run();
    }

    public void Update()
    {
        if (_train == null || _train.Locomotive == null || _train.Locomotive.Engine == null)
            return;

	    UpdateVibrationAngle();
        UpdateParticles();

        float speedRestrictionFactor = 0f;
	    // Writes fillAmount only when it differs from the current value.
	    if (MathHelper.AreFloatsNotEqual(speedRestriction.fillAmount, speedRestrictionFactor))
		    speedRestriction.fillAmount = speedRestrictionFactor;

        _rtArrowSpeed.eulerAngles = SpeedArrowRotation;
        _rtArrowPower.eulerAngles = PowerArrowRotation;
        _rtArrowCoal.eulerAngles = CoalArrowRotation;
        _rtArrowTender.eulerAngles = CoalInTenderArrowRotation;

        // Runs before the driver flag is refreshed, so key handling uses the previous frame's
        // driver state.
        KeyboardInput();
        _isDriverPresent = _train.Driver != null;
        
        // With a driver on board, the whistle and engine panels show and the driver image hides;
        // without one, the reverse.
        canvasGroupWhistle.gameObject.SetActiveOnce(_isDriverPresent);
        canvasGroupEnginePanel.gameObject.SetActiveOnce(_isDriverPresent);
        driverImage.gameObject.SetActiveOnce(!_isDriverPresent);
    }

    private void UpdateParticles()
    {
        // The steam effect follows the global user train, not the train bound through Init.
        Train userTrain = Train.userTrain;
        
        if (userTrain != null)
        {
            float speedRatio = userTrain.Speed / userTrain.Movement.CachedMaxSpeed;
            float powerRatio = userTrain.Locomotive.Engine.Power / userTrain.Locomotive.Engine.MaxPowerBase;

            if (gaugeSteamEmitter != null)
            {
                // Mixes 20% speed ratio with 80% power ratio and maps the result into 0.2..1. For
                // example, both ratios at 0.5 give 0.5, so t = 0.6.
                float t = 0.2f + 0.8f * Mathf.Clamp01(speedRatio * 0.2f + powerRatio * 0.8f);
                gaugeSteamEmitter.maxSize = Mathf.Lerp(_gaugeEmitterOptions.baseMinSize, _gaugeEmitterOptions.baseMaxSize, t);
                gaugeSteamEmitter.maxEnergy = Mathf.Lerp(_gaugeEmitterOptions.baseMinEnergy, _gaugeEmitterOptions.baseMaxEnergy, t);
                gaugeSteamEmitter.maxEmission = Mathf.Lerp(_gaugeEmitterOptions.baseMinEmission, _gaugeEmitterOptions.baseMaxEmission, t);
                // Upward steam velocity runs from 10 at no power to 20 at full power; Lerp clamps
                // the ratio.
                gaugeSteamEmitter.localVelocity = new Vector3(0f, Mathf.Lerp(10f, 20f, powerRatio), 6f);
            }
        }
    }
    
    public void OnClickButtonMenu()
    {
        UIManager.instance.MainMenuDialog.Show(true);
    }

    public void OnClickButtonShowAttacSector()
    {
        Options.ShowAttacSector = !Options.ShowAttacSector;
    }

    public override void Show(bool showState = true)
    {
        // Shows or hides the boost button together with the panel.
        gameObject.SetActiveOnce(showState);
        boostButton.Show(showState);
    }
}
