/*
 * Save record for a turret, adding weapon ammunition data and a cell position to the base item
 * fields.
 */
using System;
using UnityEngine;

[Serializable]
public class TurretSaveData : ItemSaveData {
    public WeaponModifierContext weaponModifiers;
    public CellPositionContext position;

    public TurretSaveData() {
        weaponModifiers = new WeaponModifierContext();
        position = new CellPositionContext();
    }
    public TurretSaveData(Turret turret) : base(turret) {
        // magazineSize counts whole magazines: 25 total bullets with a base size of 10 gives 2, so
        // 20 bullets are saved. A base size of 0 divides by 1 but then saves 0 bullets.
        var magazineSize = Mathf.FloorToInt(turret.Weapon.TotalBullets / (turret.Weapon.BaseMagazineSize == 0 ? 1 : turret.Weapon.BaseMagazineSize));
        // An override is saved only when the magazine is at least its base size: 12 against 10
        // keeps 12, while 8 gives 0.
        var magazineSizeOverride = turret.Weapon.MagazineSize < turret.Weapon.BaseMagazineSize ? 0 : turret.Weapon.MagazineSize;
        var totalBullets = magazineSize * turret.Weapon.BaseMagazineSize;
        weaponModifiers = new WeaponModifierContext(magazineSizeOverride, totalBullets);
        position = new CellPositionContext();
    }

    public TurretSaveData(TurretSaveData reference) : base(reference) {
        weaponModifiers = new WeaponModifierContext(reference.weaponModifiers);
        position = new CellPositionContext(reference.position);
    }

    public TurretContext GetTurretContext() {
        // Null when the context for itemTypeUID is not a TurretContext.
        return ItemDataBase.GetItemContext(itemTypeUID) as TurretContext;
    }
}
