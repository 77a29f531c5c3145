/*
 * Serializable state for placed devices: generic int and float slots, an enabled flag and a grid
 * cell position, filled from a turret, a selector or another save.
 */
using System;

[Serializable]
public class DeviceSaveData : ItemSaveData
{
    public int deviceIntSaveVariable1;
    public int deviceIntSaveVariable2;
    public int deviceFloatSaveVariable1;
    public int deviceFloatSaveVariable2;
    public bool isEnabled;
  
    public CellPositionContext position;

    public DeviceSaveData() : base()
    {
        itemTypeUID = -1;
        id = -1;
        isEnabled = false;
    }

    public DeviceSaveData(Turret turret) : base(turret)
    {
        isEnabled = true;
        var weapon = turret.Weapon;

        // Counts whole base magazines in the reserve, using 1 as the divisor when the base size is
        // 0; for example 25 bullets with base size 10 give 2, so ammoLoaded becomes 20.
        int magazineNum = UnityEngine.Mathf.FloorToInt(weapon.TotalBullets / (weapon.BaseMagazineSize == 0 ? 1 : weapon.BaseMagazineSize));

        // Only a full magazine is recorded: MagazineSize 10 against base 10 stores 10, while 7
        // against 10 stores 0.
        int loadedAmmo = weapon.MagazineSize < weapon.BaseMagazineSize ? 0 : weapon.MagazineSize;
        int ammoLoaded = magazineNum * weapon.BaseMagazineSize;

        deviceIntSaveVariable1 = loadedAmmo;
        deviceIntSaveVariable2 = ammoLoaded;
    }

    public DeviceSaveData(DeviceSaveData reference) : base(reference)
    {
        deviceIntSaveVariable1 = reference.deviceIntSaveVariable1;
        deviceIntSaveVariable2 = reference.deviceIntSaveVariable2;
        deviceFloatSaveVariable1 = reference.deviceFloatSaveVariable1;
        deviceFloatSaveVariable2 = reference.deviceFloatSaveVariable2;
        isEnabled = reference.isEnabled;
        position = new CellPositionContext(reference.position);
    }

    public DeviceSaveData(DeviceSelector selector) : base(selector.deviceItem)
    {
        isEnabled = true;
        deviceFloatSaveVariable1 = 1;
        deviceIntSaveVariable1 = 1;
        position = new CellPositionContext(selector.position);
    }
}
