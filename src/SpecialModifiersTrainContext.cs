/*
 * Serializable tuning values for trains: breakage, engine curves, speeds, damage ratios, coal use,
 * prices, achievements, HP colors and movement forces. Two members are computed from these values:
 * a breakage probability looked up by depreciation rate, and a lazily cached top speed in meters
 * per second.
 */
using System;
using UnityEngine;

[Serializable]
public class SpecialModifiersTrainContext : BaseSpecialModifiersContext
{
    /// <summary>
    /// Probability samples spread over depreciation, read by GetBreakageProbabilityByDepreciation.
    /// </summary>
    [Header("Breakage probability by mileage")]public float[]          breakageRateByMileageArray;
    
    public float            carriagesGap    = 1;
    [Header("Train engine curves")]
    public AnimationCurve   coalToPowerCurve;

    [Tooltip("train shake position")]
    public AnimationCurve   positionXCurve;
    [Tooltip("train shake rotation")]
    public AnimationCurve   rotationXCurve;

    public float            minSpeedLeaveTownMph        = 5;
    public float            maxSpeedMph                 = 60; // mph (miles per hour) // km/h = mph * 1.609344; m/sec = mph * 0.44704005

    public float            criticalTurnAnlge          = 10;
    public float            criticalTurnSpeed          = 5;

    public float            PowerDownAccelerationRatio = 2; /* increasing if brake */
    [Tooltip("How much damage carriage get per sec for high speed")]
    public float            turnDamageRatio            = 0.005f;               /* maxHp * 0.5% */
    [Tooltip("Friction")]
    public float            brakeByRailRoadMph         = 0.5f;                            // mph
    public float            boilerFireRatio            = 0.01f;              /* maxHp * 1% */
    [Tooltip("Train lifted under ground")]
    public float            trainDefaultY              = 3.6f;
    [Tooltip("How far away see road elemets game HUD")]
    public float            speedLimitCheckDist        = 75;
    public float            junctionCheckDist          = 50;
    [Tooltip("Minimal percent coal in engine for characters load coal from tender")]
    public float            minPercentCoalToLoad       = 0.6f;   // if percent lower - we get coal from tender
    [Tooltip("Coal consuption rate on WorldMap")]
    public float            minWMCoalConsumptionRate   = 0.7f;                 // kg/sec
    public float            coalConsumptionKgPerMeterRate = 6.25f;              // kg/m // 20 kg/km
    [Tooltip("Train token (small model) speed on WorldMap")]
    public float            trainTokenSpeed            = 0.7f;
    [Tooltip("Mimimal ratio burning coal ")]
    public float            minCoalBurnRatio           = 0.1f;
    [Tooltip("Max lose speed by broken wheels -30%")]
    public float            maxBrokenWheelDamage       = 0.3f;
    [Tooltip("Persents by BaseHP per second")]
    public float            fafBoilerDamage            = 0.01f;
    [Tooltip("Persents by BaseHP per second")]
    public float            damageByEmergancyPower     = 0.005f;
    [Tooltip("Ratio for coal consumptin in furnace when FAF is active")]
    public float            fafCoalConsumption         = 2.5f;
    [Tooltip("How much whistle works (sec)")]
    public float            whistleWorkTime            = 2.0f;
    /// <summary>
    /// Range limits the inspector value to 0..3.
    /// </summary>
    [Range(0,3)]
    [Tooltip("Damage limit by emergancy power")]
    public float            maxBoilerDamageRatio       = 1.7f;

    public float            maxMileageBaseKm           = 10000;                           // km
    /// <summary>
    /// rate picks a slot in proportion and is clamped into the array. With 10 entries, rate 0.35
    /// gives index 3, rate 1 gives index 9, and negative rates give index 0. An empty array gives
    /// 0.
    /// </summary>
    public float GetBreakageProbabilityByDepreciation(float rate)
    {
        if (breakageRateByMileageArray.Length == 0) return 0.0f;
        int ind = (int)(breakageRateByMileageArray.Length * rate);
        ind = Mathf.Clamp(ind, 0, breakageRateByMileageArray.Length-1);
        return breakageRateByMileageArray[ind];
    }




    /// <summary>
    /// This and the next two Range fields are limited to 0..1 in the inspector.
    /// </summary>
    [Range(0,1)]
    [Header("Price")]
    public float            minBasePriceModifier       = 0.1f;
    [Range(0,1)]
    public float            basePriceDependByHp        = 0.5f;
    [Range(0,1)]
    public float            basePriceDependByMileage   = 0.4f;


    [Header("Achievements")]
    public float            checkMileageValue          = 5;
    public float            distanceToTheMoonKm        = 380000;            // km

    [Header("Colors")]
    public Color            fullHpColor                = Color.white;
    public Color            hp75Color                  = new Color(200, 200, 200, 255);
    public Color            hp50Color                  = new Color(140, 140, 140, 255);
    public Color            hp25Color                  = new Color(110, 110, 110, 255);
    public Color            deathHPColor               = new Color(75 , 75 , 75 , 255);

    public float            minimapMovementScale       = 0.1f;

    public float obstacleCollisionDist = 0.7f;

    [Tooltip("Whistle recharge time")]
    public float whistleRechargeTime = 30;

    [Range(0,1)]
    public float    maxSpeedTrainRatioOnWorldMap = 0.7f;    // max % speed on WorldMap

    [Tooltip("Locomotive HP loss = obstacleMomentum / MomentumToHpRatio")]
    public float MomentumToHpRatio = 1000;

    [Tooltip("how much HP should be lose to pop up the label")]
    public float hpDifferenceToPopUp = 1f;

    [Tooltip("how much time HP label will be showen")]
    public float poppedUpDamageDuration = 1f;

    /// <summary>
    /// Cache for MaxSpeedMetPerSec, where zero means not yet computed.
    /// </summary>
    private float _maxSpeedMetPerSec;
    /// <summary>
    /// Converted on the first read and then cached, so 60 mph gives about 26.8 m/s. A zero result
    /// is recomputed on every read, and once a nonzero value is cached, later changes to
    /// maxSpeedMph are not seen.
    /// </summary>
    public float MaxSpeedMetPerSec
    {
        get
        {
            if (MathHelper.IsZero(_maxSpeedMetPerSec))
            {
                _maxSpeedMetPerSec = maxSpeedMph * MathHelper.CnvMilePerHourToMeterPerSec;
            }
            return _maxSpeedMetPerSec;
        }
    }

    public float zForceMultiplier = 7f;

    public float rotationXForce = 100f;

    public float speedForce = 1f;

    public int inertionSteps = 50;
    public float inertionMultiplier = 15;

    public float trainLengthMultiplier = 5f;
}
