/*
 * Exposes one wall of a structure as a damage target with its own evasion and damage scaling.
 * Hits, evasion, fires, position and health are passed on to the parent structure. Projectiles and
 * effects reach the wall through visitor calls that pass the Wall itself.
 */
using UnityEngine;

public class Wall : IDamageable, IPositionProvider {
    public Wall(float evasion, float structureDamageCoeff, IDamageableStructure parent) {
        Evasion = evasion;
        StructureDamageCoeff = structureDamageCoeff;
        Structure = parent;
    }

    public object Parent { get { return Structure; } }

    public IDamageableStructure Structure {get; private set;}

    public float Armor { get { return Structure.Armor; } }

    /// <summary>
    /// Armor as a fraction of the configured maximum. Absorbtion is that fraction times the maximum
    /// absorption; e.g. armor 50, max armor 100 and max absorption 0.8 give 0.4.
    /// </summary>
    public float ArmorCoeff { get { return Armor / SpecialModifiers.Context.maxWallArmor; } }

    public float Absorbtion { get { return Armor * SpecialModifiers.Context.maxWallAbsorbtion / SpecialModifiers.Context.maxWallArmor; } }

    public float Evasion { get; private set; }

    public float StructureDamageCoeff { get; private set; }
    
    public void CheckPenetration(IPenetrableVisitor projectile) {
        projectile.Visit(this);
    }

    public void AcceptProjectile(IDamageableVisitor projectile) {
        projectile.Visit(this);
    }

    public void AcceptDamage(float damage, bool isCritical, Vector3 contactPoint = new Vector3(), ExpReceiver receiver = null) {
        // The structure takes the damage scaled by StructureDamageCoeff; e.g. 40 damage with a
        // coefficient of 0.5 reaches it as 20.
        Structure.AcceptDamage(damage * StructureDamageCoeff, isCritical, contactPoint, receiver);
    }

    public void Evade() {
        Structure.Evade();
    }

    public void AcceptEffect(IEffectVisitor effect) {
        effect.EffectVisit(this);
    }

    public Fire SpawnFire(Vector3 position, FireType fireType) {
        return Structure.SpawnFire(position, fireType);
    }

    public Vector3 Position { get { return Structure.Position; } }
    public float Hp { get { return Structure.Hp; } }
    public float BaseHp { get { return Structure.BaseHp; } }
}
