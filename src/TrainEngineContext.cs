/*
 * Serializable, inspector-edited tuning data for a steam train engine. It covers static and
 * dynamic resistance ratios, FAF boost timing and power gain, coal transfer and furnace limits,
 * steam power limits and losses, and acceleration, braking and boiler damage ratios. The class
 * holds only field defaults and inspector attributes, with no logic of its own.
 */
using System;
using UnityEngine;

/// <summary>
/// Context of train engine
/// </summary>
[Serializable]
public class TrainEngineContext : BaseContext
{
    public GameObject soundsPrefab;
    /// <summary>
    /// Hidden from the inspector, unlike soundsPrefab above it.
    /// </summary>
    [HideInInspector]
    public string soundsUri = string.Empty;
    //resistance
    [Tooltip("Basic static resistant ratio")]
    [Header("STATIC")]
    public float basicSRR = 40;
    [Tooltip("Variant static resistant ratio")]
    public float variantSRR = 2e-3f;
    [Tooltip("Basic dynamic resistant ratio")]
    [Header("DYNAMIC")]
    public float basicDRR = 75;
    [Tooltip("Basic dynamic resistant ratio exp")]
    public float basicDRRexp = 40;
    [Tooltip("Variant dynamic resistant ratio exp")]
    public float variantDRRexp = 0.06f;
    
    [Tooltip("The time, while faf working")]
    [Header("FAF (Fast And Furious) params:")]
    public float fafActiveTime = 3f;
    public float fafRechargeTime = 4f;
    /// <summary>
    /// Range keeps the inspector slider in 0..1; with the default 0.2 the tooltip formula gives 1.2
    /// times Power while FAF is active.
    /// </summary>
    [Range(0f, 1f)]
    [Tooltip("fafPower = Power * (1 + fafPowerIncreaseRatio)")]
    public float fafPowerIncreaseRatio = 0.2f;

    [Tooltip("Best time of transferring coal by a fireman (sec)")]
    [Header("Coal params:")]
    public float MinCoalTransferTime = 4f;
    [Tooltip("Longest time of transferring coal by a fireman (sec)")]
    public float MaxCoalTransferTime = 15f;
    [Tooltip("How much coal is in furnace")]
    public float CoalMassInFurnace = 80f;
    [Tooltip("Maximal possible quantity of coal in the furnace")]
    public float CoalMassInFurnaceMax = 120f;
    [Tooltip("How much of coal per 1 transfer one fireman carry")]
    public float CoalMassTransfer = 80f;
    [Tooltip("Converting of coal to pressure")]
    public float CoalToPower = 3.8e-2f;

    [Header("Power params:")]
    [Tooltip("Steam growing (%)")]
    public float PowerAccelPercent = 3e-2f;
    [Tooltip("Steam wastes per second in stay condition")]
    public float PowerLoss = 1.5f;
    [Tooltip("Horse Power")]
    public float PowerWhistleLoss = 55f;
    [Tooltip("Horse Power")]
    public float MaxPower = 400f;
    /// <summary>
    /// A fraction of MaxPower in 0..1; with the defaults the tooltip's damage threshold is 0.9 ×
    /// 400 = 360.
    /// </summary>
    [Range(0f, 1f)]
    [Tooltip("90% max power threshold for damage")]
    public float EmergencyPowerRate = 0.9f;
    /// <summary>
    /// Worked from the tooltip formula with ratio 1: a mass of 500000 kg gives 10 * sqrt(500) ≈ 224
    /// kg of coal.
    /// </summary>
    [Tooltip("Coal(kg) = 10 * sqrt[mass(kg) / 1000 * CoalBurnWorldMapRatio]")]
    [Header("Common:")]
    public float CoalBurnWorldMapRatio = 1f;
    [Tooltip("Ratio of speed increase")]
    public float accelerationBase = 0.5f;
    [Tooltip("Braking ratio")]
    public float braking = 3f;
    [Tooltip("% from BaseHp")]
    public float boilerDamageRatio = 5e-3f;
}
