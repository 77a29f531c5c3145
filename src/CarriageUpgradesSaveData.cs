/*
 * Plain serializable record of twelve upgrade levels. The Carriage constructor captures a
 * carriage's levels, the copy constructor duplicates an existing record, and the parameterless
 * constructor leaves every level at 0. Each level is an int read from an upgrade's CurrentLevel,
 * so an upgrade the carriage lacks is saved as the default 0.
 */
using System;

/// <summary>
/// Contains upgrade levels for carriages
/// </summary>
[Serializable]
public class CarriageUpgradesSaveData
{
	/// <summary>
	/// Create empty instance for safe initialization
	/// </summary>
	public CarriageUpgradesSaveData()
	{}

	/// <summary>
	/// Create instance from reference
	/// </summary>
	/// <param name="reference">Instance presented as reference</param>
	public CarriageUpgradesSaveData(CarriageUpgradesSaveData reference)
	{
		// Copies all twelve levels field by field. The reference must not be null, or the first
		// read throws NullReferenceException. Any field added to the class needs a line here as
		// well, or copies will reset it to 0.
		carriageArmorUpgradeLevel    = reference.carriageArmorUpgradeLevel;
		carriageDurabilityUpgradeLevel = reference.carriageDurabilityUpgradeLevel;
		carriageFireProtectionUpgradeLevel = reference.carriageFireProtectionUpgradeLevel;
		carriageCargoUpgradeLevel    = reference.carriageCargoUpgradeLevel;
		carriageSmuggleUpgradeLevel  = reference.carriageSmuggleUpgradeLevel;
		passengerCarriageClassUpgradeLevel = reference.passengerCarriageClassUpgradeLevel;
		carriageHospitalUpgradeLevel = reference.carriageHospitalUpgradeLevel;
		carriageHospitalMedKitUpgradeLevel = reference.carriageHospitalMedKitUpgradeLevel;

		enginePowerUpgradeLevel              = reference.enginePowerUpgradeLevel;
		tenderUpgradeLevel                   = reference.tenderUpgradeLevel;
		engineConsumptionUpgradeLevel        = reference.engineConsumptionUpgradeLevel;
		engineBoosterUpgradeLevel            = reference.engineBoosterUpgradeLevel;
	}

	/// <summary>
	/// Create instance from Carriage for saving purposes
	/// </summary>
	/// <param name="carriage">Carriage to obtain upgrades from</param>
	public CarriageUpgradesSaveData(Carriage carriage)
	{
		// Every upgrade reference may be null, so each read is guarded. A skipped field keeps its
		// default of 0, the same value a fresh instance holds.
		if (carriage.armorUpgrade != null) // common upgrade
			carriageArmorUpgradeLevel = carriage.armorUpgrade.CurrentLevel;

		if (carriage.durabilityUpgrade != null)
			carriageDurabilityUpgradeLevel = carriage.durabilityUpgrade.CurrentLevel;

		if (carriage.fireProtection != null)
			carriageFireProtectionUpgradeLevel = carriage.fireProtection.CurrentLevel;

		if (carriage.cargoUpgrade != null) // special wagon upgrade
			carriageCargoUpgradeLevel = carriage.cargoUpgrade.CurrentLevel;

		if (carriage.smuggleUpgrade != null)
			carriageSmuggleUpgradeLevel = carriage.smuggleUpgrade.CurrentLevel;

		if (carriage.passengerCarriageClassUpgrade != null)
			passengerCarriageClassUpgradeLevel = carriage.passengerCarriageClassUpgrade.CurrentLevel;

		if (carriage.hospitalUpgrade != null)
			carriageHospitalUpgradeLevel = carriage.hospitalUpgrade.CurrentLevel;

		if (carriage.hospitalMedKitUpgrade != null)
			carriageHospitalMedKitUpgradeLevel = carriage.hospitalMedKitUpgrade.CurrentLevel;

		// Locomotive levels are gathered the same way. The order of these checks does not matter,
		// because each one writes only its own field.
		if (carriage.enginePowerUpgrade != null) // locomotive  upgrades
			enginePowerUpgradeLevel = carriage.enginePowerUpgrade.CurrentLevel;

		if (carriage.tenderUpgrade != null)
			tenderUpgradeLevel = carriage.tenderUpgrade.CurrentLevel;

		if (carriage.engineConsumptionUpgrade != null)
			engineConsumptionUpgradeLevel = carriage.engineConsumptionUpgrade.CurrentLevel;

		if (carriage.engineBoosterUpgrade != null)
			engineBoosterUpgradeLevel = carriage.engineBoosterUpgrade.CurrentLevel;
	}

	/// <summary>
	/// Common-upgrade levels, which stay at 0 until a constructor assigns them.
	/// </summary>
	public int carriageArmorUpgradeLevel;
	public int carriageDurabilityUpgradeLevel;
	public int carriageFireProtectionUpgradeLevel;

	/// <summary>
	/// Specialized-upgrade levels, each filled only when the matching upgrade reference is
	/// non-null.
	/// </summary>
	public int carriageCargoUpgradeLevel;
	public int carriageSmuggleUpgradeLevel;
	public int passengerCarriageClassUpgradeLevel;
	public int carriageHospitalUpgradeLevel;
	public int carriageHospitalMedKitUpgradeLevel;

	/// <summary>
	/// Locomotive-upgrade levels, filled only when the carriage has the matching engine or tender
	/// upgrade.
	/// </summary>
	public int enginePowerUpgradeLevel;
	public int tenderUpgradeLevel;
	public int engineConsumptionUpgradeLevel;
	public int engineBoosterUpgradeLevel;
}
