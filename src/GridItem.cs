/*
 * Adds grid placement and hit points to items that can be damaged or burned. Hit damage is scaled
 * by Fragility and fire damage by Flammability, and both go through the Hp setter. The setter
 * floors the value at 0 and notifies OnHpChanged. Reaching 0 runs DestroyInAction, removes the
 * item from Game.itemManager and freezes Hp from then on. InitGridItem must run before
 * ApplyGridModifiers, because saved health is a fraction of BaseHp.
 */
using UnityEngine;

/// <summary>
/// Base class for damagable items in grid (Other items, Chests, Turrets)
/// </summary>
public abstract class GridItem<TGridableContext, TGridable> : Item<TGridableContext, TGridable>, IDamageable, IFlammable, IGridableItem
    where TGridableContext : ItemContext
    where TGridable : Item<TGridableContext, TGridable>
{
    private float _hp;
    private bool _isDead;
    protected float _explosionDamage;

    protected GridItem() {}

    public abstract object Parent { get; }
    public float Hp
    {
        get { return _hp;
        }
        protected set
        {
            // Once dead, every later write is ignored, so the destruction steps run a single time.
            if (_isDead)
            {
                return;
            }
            if (MathHelper.AreFloatsNotEqual(_hp, value))
            {
                // Negative results become 0; for example 5 HP taking 8 damage gives -3, which is
                // clamped to 0 and then triggers destruction.
                _hp = Mathf.Clamp(value, 0, value);
                
                if (OnHpChanged != null)
                {
                    OnHpChanged(_hp, false);
                }

                if (MathHelper.IsFloatNull(_hp))
                {
                    DestroyInAction();
                    Game.itemManager.Remove(this);
                    _isDead = true;
                }
            }
        }
    }

    public float BaseHp { get; protected set; }
    public int GridId { get; set; }
    public bool HasView { get; protected set; }

    public void InitTransform(Vector3 position, Vector3 direction)
    {
        Position = position;
        Direction = direction;
    }

    public CellPositionContext CellPosition { get; set; }

    public void AdjustPosition(Vector3 offset)
    {
        SetPosition(Position + offset);
    }

    public void AdjustRotation(Vector3 parentPos, Quaternion rotation)
    {
        var vec = Position - parentPos;
        SetPosition(rotation * vec + parentPos);
        SetDirection(rotation * Direction);
    }

    public float Flammability { get; private set; }
    public float Fragility { get; private set; }
    public bool IsExplodable { get; private set; }
    public string ExplosionEffectURI { get; private set; }

    protected void InitGridItem(GridItemContext context)
    {
        _hp = BaseHp = context.baseHp;
        Flammability = context.flammability;
        Fragility = context.fragility;
        IsExplodable = context.explosive;
        _explosionDamage = context.explosiveDamage;
        ExplosionEffectURI = context.explosionEffect.path;
    }

    /// <summary>
    /// Restores health as the saved fraction times BaseHp, so 0.5 of 200 gives 100. It writes the
    /// field directly, so no event or death check runs.
    /// </summary>
    protected void ApplyGridModifiers(GridItemSaveData saveData)
    {
        _hp = saveData.hp * BaseHp;
        GridId = saveData.gridId;

        CellPosition = new CellPositionContext(saveData.cellPosition);
    }

    protected virtual void DestroyInAction()
    {
    }

    /// <summary>
    /// Damage is multiplied by Fragility and doubled on a critical hit: 10 damage at fragility 1.5
    /// with a critical removes 30 HP.
    /// </summary>
    public virtual void AcceptDamage(float damage, bool isCritical, Vector3 contactPoint = default(Vector3), ExpReceiver expReceiver = null)
    {
        damage *= Fragility;
        if (isCritical)
        {
            damage *= 2;
        }
        ApplyDamage(damage);
    }

    private void ApplyDamage(float damage)
    {
        // While Game.AllowAcceptDamage is false, all damage is discarded.
        if (Game.AllowAcceptDamage)
        {
            Hp = Hp - damage;
        }
    }

    public virtual void AcceptFireDamage(float damage)
    {
        damage *= Flammability;
        ApplyDamage(damage);
    }

    public abstract void CheckPenetration(IPenetrableVisitor projectile);
    public abstract void AcceptProjectile(IDamageableVisitor projectile);
    public abstract void AcceptEffect(IEffectVisitor effect);

    public virtual void Evade()
    {
    }

    /// <summary>
    /// Only a call made while HasView is true reaches the base; clearing HasView makes later calls
    /// no-ops.
    /// </summary>
    public override void DestroyViewController()
    {
        if (HasView)
        {
            base.DestroyViewController();
            HasView = false;
        }
    }
}
