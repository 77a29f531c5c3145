/*
 * Adapts a damageable structure into a floor surface. Hits, fire, evasion and effects are passed
 * on to the structure. Armor is the structure's armor scaled by a per-floor coefficient and
 * measured against global wall limits from SpecialModifiers.
 */
using UnityEngine;

public class Floor : IDamageable, IFlammable, IPositionProvider
{
    private readonly float _floorCoefficient;
    
    public Floor(float floorCoefficient, float wallEvasion, float carriageAcceptDamageCoeff, IDamageableStructure carriage)
    {
        _floorCoefficient = floorCoefficient;
        
        Evasion = wallEvasion;
        
        CarriageAcceptDamageCoeff = carriageAcceptDamageCoeff;
        
        Structure = carriage;
    }

    /// <summary>
    /// Parent is the wrapped structure, not the floor itself.
    /// </summary>
    public object Parent
    {
        get
        {
            return Structure;
        }
    }

    private IDamageableStructure Structure { get; set; }

    public float Armor 
    {
        get
        {
            return Structure.Armor*_floorCoefficient;
        }
    }

    public float ArmorCoeff
    {
        get 
        { 
            return Armor / SpecialModifiers.Context.maxWallArmor; 
        }
    }

    /// <summary>
    /// Absorbtion grows linearly with Armor and reaches maxWallAbsorbtion at maxWallArmor. Example:
    /// structure armor 50 and coefficient 0.5 give Armor 25. With maxWallArmor 100 that gives
    /// ArmorCoeff 0.25, and with maxWallAbsorbtion 0.8 it gives Absorbtion 0.2.
    /// </summary>
    public float Absorbtion 
    { 
        get
        {
            return Armor * SpecialModifiers.Context.maxWallAbsorbtion / SpecialModifiers.Context.maxWallArmor;
        }
    }

    public float Evasion { get; private set; }

    public float CarriageAcceptDamageCoeff { get; private set; }

    public void CheckPenetration(IPenetrableVisitor projectile)
    {
        projectile.Visit(this);
    }

    public void AcceptProjectile(IDamageableVisitor projectile)
    {
        projectile.Visit(this);
    }

    /// <summary>
    /// Projectile damage is multiplied by CarriageAcceptDamageCoeff before it reaches the
    /// structure.
    /// </summary>
    public void AcceptDamage(float damage, bool isCritical, Vector3 contactPoint = default(Vector3), ExpReceiver receiver = null)
    {
        Structure.AcceptDamage(damage*CarriageAcceptDamageCoeff, isCritical, contactPoint, receiver );
    }
    
    /// <summary>
    /// Fire damage is passed on unscaled, as non-critical, at the structure's position and with no
    /// experience receiver.
    /// </summary>
    public void AcceptFireDamage(float damage)
    {
        Structure.AcceptDamage(damage, false, Structure.Position);
    }

    public void Evade()
    {
        Structure.Evade();
    }

    public void AcceptEffect(IEffectVisitor effect)
    {
        effect.EffectVisit(this);
    }

    public Fire SpawnFire(Vector3 position, FireType fireType)
    {
        return Structure.SpawnFire(position, fireType);
    }

    public Vector3 Position 
    { 
        get 
        {
            return Structure.Position;
        }
    }

    public float Hp
    {
        get { return Structure.Hp; }
    }

    public float BaseHp 
    {
        get { return Structure.BaseHp; }
    }
}
