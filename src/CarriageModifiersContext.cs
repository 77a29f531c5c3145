/*
 * Snapshot of a carriage's changeable state: relative HP, mileage, breakages, fix point cells,
 * turrets, device, tender, heal zone and upgrades. The parameterless constructor gives defaults,
 * the copy constructor deep-copies another snapshot, and the Carriage constructor captures live
 * state. The Carriage constructor also changes that state: it sets surplus fix points to zero HP
 * before recording their cells. Several members stay null when the carriage lacks the matching
 * part.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class CarriageModifiersContext : BaseModifiersContext
{
    /// <summary>
    /// Current HP as a fraction of base HP. The Range attribute only limits the inspector slider,
    /// not values set in code.
    /// </summary>
    [Range(0, 1)]
    public float hpModifier = 1f;
    public int uid;
    public float mileage;
    public TurretSaveData[] turretSaveData;
    public DeviceSaveData deviceSaveData;
    public List<CellPositionContext> fixPointData;
    public TenderModifiersContext tenderData;
    public HealZoneModifiersContext healZoneData;
    public List<int> breakageList;
    public CarriageUpgradesSaveData upgradesSaveData;

    /// <summary>
    /// Allocates every container except breakageList, which stays null.
    /// </summary>
    public CarriageModifiersContext()
    {
        fixPointData = new List<CellPositionContext>();
        turretSaveData = new TurretSaveData[0];
        deviceSaveData = new DeviceSaveData();
        tenderData = new TenderModifiersContext();
        upgradesSaveData = new CarriageUpgradesSaveData();
        healZoneData = new HealZoneModifiersContext();
    }

    public CarriageModifiersContext(CarriageModifiersContext reference)
    {
        hpModifier = reference.hpModifier;
        if (reference.breakageList != null)
        {
            breakageList = new List<int>(reference.breakageList);
        }

        fixPointData = new List<CellPositionContext>();

        // A missing fix point list in the reference is copied as an empty list.
        foreach (CellPositionContext cellPosition in reference.fixPointData ?? new List<CellPositionContext>())
        {
            fixPointData.Add(new CellPositionContext(cellPosition));               
        }

        // The copy keeps the array length and leaves empty entries null, so each index still
        // matches its turret slot.
        turretSaveData = new TurretSaveData[reference.turretSaveData.Length];
        for (int i = 0; i < reference.turretSaveData.Length;i++ )
        {
            if (reference.turretSaveData[i] != null)
            {
                turretSaveData[i] = new TurretSaveData(reference.turretSaveData[i]);
            }
        }

        uid = reference.uid;
        mileage = reference.mileage;
        tenderData = new TenderModifiersContext(reference.tenderData);
        healZoneData = new HealZoneModifiersContext(reference.healZoneData);

        if (upgradesSaveData == null)
        {
            upgradesSaveData = new CarriageUpgradesSaveData();
        }

       

        upgradesSaveData = new CarriageUpgradesSaveData(reference.upgradesSaveData);
    }

    /// <summary>
    /// The FixManager singleton is optional; without it, fixPointData stays null.
    /// </summary>
    public CarriageModifiersContext(Carriage carriage)
    {
        uid = carriage.UID;
        mileage = carriage.Mileage;
        hpModifier = carriage.Hp / carriage.BaseHp;

        if (carriage.Breakage != null)
        {
            breakageList = new List<int>(carriage.Breakage.BreakageList);
        }

        if (Singleton<FixManager>.instance != null)
        {
            int fixCount = Singleton<FixManager>.instance.GetCountForParent(carriage.Id);
            int requiredFixCount = carriage.FixPointCountForHP(carriage.Hp, false);

            // The manager's fix point count minus the count needed for the current HP. For
            // example, with 5 fix points and 3 needed, the first 2 enumerated get Hp set to 0. A
            // zero or negative surplus breaks out of the loop on the first point.
            int needFreeCount = fixCount - requiredFixCount;
            
            foreach (FixPoint fixPoint in Singleton<FixManager>.instance.Entities(carriage.Id))
            {
                if (needFreeCount > 0)
                {
                    fixPoint.Hp = 0;
                    needFreeCount--;
                }
                else
                {
                    break;
                }
            }

            // Records a cell position for each fix point the manager returns for this carriage
            // after the surplus pass.
            fixPointData = new List<CellPositionContext>();
            foreach (FixPoint fixPoint in Singleton<FixManager>.instance.Entities(carriage.Id))
            {
                fixPointData.Add(new CellPositionContext(carriage.GetCellForPos(fixPoint.Position)));
            }
        }

        // With no turret slots the array stays null. Empty slots, or slots holding a non-Turret
        // item, leave a null entry.
        if (carriage.TurretSlots != null)
        {
            turretSaveData = new TurretSaveData[carriage.TurretSlots.Length];
            for (int i = 0; i < carriage.TurretSlots.Length; i++)
            {
                TurretSlot slot = carriage.TurretSlots[i];

                if (slot != null && slot.Current != null)
                {
                    Turret currentTurret = slot.Current as Turret;
                    if (currentTurret != null)
                    {
                        // The weapon is reloaded with its base reload time before its state is
                        // captured.
                        currentTurret.Weapon.Reload(currentTurret.Weapon.BaseReloadTime);
                        turretSaveData[i] = new TurretSaveData(currentTurret);
                        turretSaveData[i].position = new CellPositionContext(slot.CellPosition);
                    }
                }
            }
        }

        // deviceSaveData is always null when this constructor reaches here. A default is therefore
        // created, enabled only if the carriage has a device slot.
        if (deviceSaveData == null)
        {
            deviceSaveData = new DeviceSaveData();
            deviceSaveData.isEnabled = carriage.DeviceSlot != null;
        }

        if (carriage.DeviceSlot != null && carriage.DeviceSlot.Current != null)
        {
            // A water tank keeps the default device data. A big turret replaces it with turret
            // data and its cell position. Any other type logs a warning and also keeps the
            // default.
            switch (carriage.DeviceSlot.Current.Type)
            {
                case EItemType.WaterTank:
                    break;
                case EItemType.BigTurret:
                    Turret turret = carriage.DeviceSlot.Current as Turret;
                    if (turret != null)
                    {
                        deviceSaveData = new DeviceSaveData(turret);
                        deviceSaveData.position = new CellPositionContext(carriage.DeviceSlot.CellPosition);
                    }
                    break;
                default:
                    Debug.LogWarning(carriage.Name + " contain unsupported item in device slot");
                    break;
            }
        }

        // Unlike the parameterless constructor, this stores null when the carriage has no tender
        // or heal zone.
        tenderData = carriage.Tender != null ? new TenderModifiersContext(carriage.Tender) : null;
        healZoneData = carriage.HealZone != null ? new HealZoneModifiersContext(carriage.HealZone) : null;

        upgradesSaveData = new CarriageUpgradesSaveData(carriage);
    }
}
