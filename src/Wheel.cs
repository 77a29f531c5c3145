/*
 * Carriage element that sends projectile and effect visitors to their Wheel overloads and keeps
 * all damage and fix-point behavior from the base.
 */
using UnityEngine;

public class Wheel : CarriageElement
{
    public Wheel(Carriage carriage, FixSlot fixSlot, bool isUnitTest = false) : base(carriage, fixSlot, isUnitTest)
    {
    }

    public override void AcceptProjectile(IDamageableVisitor projectile)
    {
        projectile.Visit(this);
    }

    public override void AcceptEffect(IEffectVisitor effect)
    {
        effect.EffectVisit(this);
    }

}
