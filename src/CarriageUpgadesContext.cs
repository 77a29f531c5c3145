/*
 * Serializable bundle of upgrade contexts, with one field per upgrade kind grouped into common,
 * specialized and locomotive sections, plus a mask of ECarriageUpgrade values.
 */
using System;
using UnityEngine;

[Serializable]
public class CarriageUpgadesContext
{
	/// <summary>
	/// Uses the same enum that each upgrade class returns from UpgradeType, so the mask and the
	/// upgrade objects share one set of identifiers.
	/// </summary>
	[EnumFlag] public ECarriageUpgrade upgradeMask;

	/// <summary>
	/// Header only adds a title in the Unity Inspector above the fields that follow; it does not
	/// change how they are serialized.
	/// </summary>
	[Header("Common upgrades")]
	public CarriageArmorUpgradeContext    armorUpgradeContext;
	public CarriageDurabilityUpgradeContext durabilityUpgradeContext;
	public CarriageFireProtectionUpgradeContext fireProtectionUpgradeContext;

	[Header("Specialized upgrades")]
	public CarriageCargoUpgradeContext    cargoUpgradeContext;
	public CarriageSmuggleUpgradeContext  smuggleUpgradeContext;
	public PassengerCarriageClassUpgradeContext passengerCarriageClassUpgradeContext;
	public CarriageHospitalUpgradeContext hospitalUpgradeContext;
	public CarriageHospitalMedKitUpgradeContext hospitalMedKitUpgradeContext;

	[Header("Locomotive upgrades")]
	public EnginePowerUpgradeContext enginePowerUpgradeContext;
	public EngineConsumptionUpgradeContext engineConsumptionUpgradeContext;
	public TenderUpgradeContext           tenderUpgradeContext;
	public EngineBoosterUpgradeContext engineBoosterUpgradeContext;

	public CarriageUpgadesContext()
	{
		// Creates fresh context instances for the fields assigned below, so those fields are
		// non-null right after construction.
		armorUpgradeContext   = new CarriageArmorUpgradeContext();
		durabilityUpgradeContext = new CarriageDurabilityUpgradeContext();
		fireProtectionUpgradeContext = new CarriageFireProtectionUpgradeContext();
		cargoUpgradeContext   = new CarriageCargoUpgradeContext();
		smuggleUpgradeContext = new CarriageSmuggleUpgradeContext();
		passengerCarriageClassUpgradeContext = new PassengerCarriageClassUpgradeContext();
		hospitalUpgradeContext = new CarriageHospitalUpgradeContext();

		enginePowerUpgradeContext          = new EnginePowerUpgradeContext();
		engineConsumptionUpgradeContext    = new EngineConsumptionUpgradeContext();
		tenderUpgradeContext               = new TenderUpgradeContext();
	}
}
