/*
 * Holds a weapon's magazine size and total bullet count, with a copy constructor that copies both
 * values.
 */
using System;

[Serializable]
public class WeaponModifierContext {
    public int magazineSize;
    public int totalBullets;

    public WeaponModifierContext() { }

    public WeaponModifierContext(int magazine, int bullets) {
        magazineSize = magazine;
        totalBullets = bullets;
    }

    public WeaponModifierContext(WeaponModifierContext reference) {
        magazineSize = reference.magazineSize;
        totalBullets = reference.totalBullets;
    }
}
