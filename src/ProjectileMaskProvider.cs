/*
 * Builds physics layer masks for damage. Characters map to a single Enemy or Ally bit, other
 * damageables to the Damageable layer, and DamageAllMask combines all three.
 */
using UnityEngine;

public static class ProjectileMaskProvider
{
    public static int MaskForDamagable(IDamageable damagable)
    {
        // Any damageable that is not a Character falls through to the Damageable layer.
        var player = damagable as Character;

        if (player != null)
        {
            return player.IsEnemy ? 1 << LayerMask.NameToLayer("Enemy")
                                  : 1 << LayerMask.NameToLayer("Ally");
        }

        return 1 << LayerMask.NameToLayer("Damageable");
    }

    public static int MaskForDamagable(Character character)
    {
        return character.IsEnemy ? 1 << LayerMask.NameToLayer("Enemy")
                                 : 1 << LayerMask.NameToLayer("Ally");
    }

    public static int DamageAllMask
    {
        get
        {
            // Shift binds tighter than |, so this ORs three single-layer bits.
            return 1 << LayerMask.NameToLayer("Damageable") | 1 << LayerMask.NameToLayer("Ally") | 1 << LayerMask.NameToLayer("Enemy");
        }
    }
}
