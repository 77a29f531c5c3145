/*
 * Base for the parts of a carriage that take damage. The constructor copies hit points and
 * thresholds from the fix slot's context. AcceptDamage lowers both the element's Hp and the owning
 * carriage's Hp, and spawns a fix point once the element drops low. The carriage is looked up by
 * id through CarriageManager on every hit and on every position read. Subclasses override the
 * visitor hooks, which do nothing here.
 */
using UnityEngine;

public class CarriageElement : IDamageable, IPositionProvider
{
    protected CarriageElement(Carriage c, FixSlot fixSlot, bool isUnitTest = false)
    {
        Parent = c;
        _carriageId = c.Id;
        // If the slot or its context is missing, the element keeps zero Hp and zero thresholds.
        // Only unit tests may leave out the grid cell, and then column and row stay at zero.
        if (fixSlot == null || fixSlot.fixContext == null || fixSlot.fixContext.Context == null)
        {
            Debug.LogError("Carriage " + c.Name + " element not initialized ");
            return;
        }

        if (!isUnitTest && fixSlot.cell == null)
        {
            Debug.LogError("Carriage " + c.Name + " element not initialized ");
            return;
        }

        FixPointContext holder = fixSlot.fixContext.Context;
        Hp = holder.hp;
        BaseHp = holder.baseHp;
        Damage = holder.damage;
        ActivateHp = holder.activateHp;
        if (fixSlot.cell != null)
        {
            _column = fixSlot.cell.context.column;
            _row = fixSlot.cell.context.row;    
        }
    }

    protected int _carriageId;
    private float _hp;
    private readonly int _column;
    private readonly int _row;

    public object Parent { get; private set; }

    public bool IsFixPointActive { get; set; }

    public float Hp
    {
        get
        {
            return _hp;
        }

        protected set
        {
            // Negative results are clamped to zero, while AcceptFix adds with no upper bound
            // applied here.
            if (value<0)
            {
                value = 0;
            }
            _hp = value;
        }
    }

    public float BaseHp { get; protected set; }

    public float Damage { get; protected set; }

    public float ActivateHp { get; protected set; }

    public void AcceptFix(float hp)
    {
        Hp += hp;
    }

    public virtual void AcceptDamage(float damage, bool isCritical, Vector3 contactPoint = default(Vector3), ExpReceiver receiver = null)
    {
        Hp -= damage;
        Carriage carriage = CarriageManager.instance.GetById(_carriageId);
        carriage.Hp -= damage;
        // Example: BaseHp 100 and ActivateHp 0.3 spawn a fix point once Hp is 30 or less, and
        // again on each later hit while Hp stays there.
        if (Hp <= BaseHp*ActivateHp)
        {
            carriage.SpawnFixPoint(carriage.Grid[_column,_row].Position, this);
            IsFixPointActive = true;
        }
    }

    public void Evade()
    {
        
    }

    public virtual void CheckPenetration(IPenetrableVisitor projectile)
    {
    }

    public virtual void AcceptProjectile(IDamageableVisitor projectile)
    {
    }

    public virtual void AcceptEffect(IEffectVisitor effect)
    {}

    public virtual bool IsBoilerBroken()
    {
        return false;
    }

    public Vector3 Position
    {
        get
        {
            Carriage carriage = CarriageManager.instance.GetById(_carriageId);
            return carriage.Position;
        }
    }
}
