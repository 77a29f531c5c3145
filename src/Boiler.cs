/*
 * Carriage element that sends projectile and effect visitors to their Boiler overloads, with its
 * damage value forced to zero.
 */
using UnityEngine;

public class Boiler : CarriageElement
{
    public Boiler(Carriage carriage, FixSlot fixSlot, bool isUnitTest = false) : base(carriage, fixSlot, isUnitTest)
    {
        Damage = 0.0f;
    }

    public override void AcceptProjectile(IDamageableVisitor projectile)
    {
        projectile.Visit(this);
    }

    public override void AcceptEffect(IEffectVisitor effect)
    {
        effect.EffectVisit(this);
    }

    public override bool IsBoilerBroken()
    {
        // Reports broken while IsFixPointActive is set, which AcceptDamage does once Hp reaches
        // the fix threshold.
        return IsFixPointActive;
    }

}
