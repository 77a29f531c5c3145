/*
 * Checks that a projectile built by the factory carries the numbers from its context. One test
 * builds damage and movement contexts, a weapon context that points to the projectile context, and
 * a weapon with a character as its skills provider. It then compares a newly created projectile
 * field by field with the context through a helper.
 */
using UnityEngine;
using NUnit.Framework;
using Damage.ProjectileBlocks;

[TestFixture]
public class BlockProjectileCreationTest : BaseTest
{
  #region members
  
  private BlockProjectile _projectile;
  private BlockProjectileContext _context;
  private DamageBlockContext _damageBlockContext;
  private MoveBlockContext _moveBlockContext;
  
  #endregion

  [Test]
  public void CreationTest()
  {
    // An empty projectileUri; the projectile comes from the context attached below, not from a
    // URI.
    WeaponContext weaponContext = new WeaponContext()
    {
      projectileUri = string.Empty,
      dispersionSector = 0.0f,
      reloadTime = 2.0f,
      shotTime = 1.0f,
      magazineSize = 1,
    };

    _damageBlockContext = new DamageBlockContext()
    {
      damage = 20.0f,
      objectDamageCoeff = 1.0f,
      characterDamageCoeff = 1.0f,
      penetration = 1.0f,
      penetrationDeviation = 0.0f,
      criticalDamageChance = 0.0f,
      criticalDamageMult = 2.0f,
      damageDispersion = 1.0f,
    };

    _moveBlockContext = new MoveBlockContext()
    {
      maxDistance = 10000.0f,
      speed = 50.0f,
    };

    _context = new BlockProjectileContext(
      _moveBlockContext,
      new HitBlockContext(),
      new EffectContext()
      {
        effectType = EEffectType.LocalEffect,
        damageBlockContext = _damageBlockContext,
      },
      new DestructionBlockContext());

    _projectile = BlockProjectile.Factory.Instance.CreateModel(_context);
    _projectile.MoveBlock.InitMovement(Vector3.zero, Vector3.forward);

    // The weapon context points to the same projectile context that the comparison later checks
    // against.
    weaponContext.ProjectileContext = _context;

    Weapon weapon = Weapon.Factory.Instance.CreateModel(weaponContext);
    weapon.SkillsProvider = TestHelper.CreateAllyCharacter("shooter", 30, 15, 15, 10);

    // A second projectile from the same context; the zero direction does not affect the damage and
    // speed fields being compared.
    BlockProjectile projectile = BlockProjectile.Factory.Instance.CreateModel(_context);
    projectile.MoveBlock.InitMovement(Vector3.zero, Vector3.zero);

    Assert.IsTrue(IsProjectileEqualsContext(projectile, _context));
  }

  /// <summary>
  /// Returns false at the first mismatch across eight fields: damage, object and character
  /// coefficients, max distance, speed, crit chance, crit multiplier and dispersion. Floats are
  /// compared exactly, and penetration is not compared.
  /// </summary>
  private bool IsProjectileEqualsContext(BlockProjectile projectile, BlockProjectileContext context)
  {
    if (projectile.DamageBlock.Damage != context.mainEffectContext.damageBlockContext.damage)
    {
      return false;
    }

    if (projectile.DamageBlock.DamageNonliveCoeff != context.mainEffectContext.damageBlockContext.objectDamageCoeff)
    {
      return false;
    }

    if (projectile.DamageBlock.DamageLiveCoeff != context.mainEffectContext.damageBlockContext.characterDamageCoeff)
    {
      return false;
    }

    if (projectile.MoveBlock.MaxDistance != context.moveBlockContext.maxDistance)
    {
      return false;
    }

    if (projectile.MoveBlock.Speed != context.moveBlockContext.speed)
    {
      return false;
    }

    if (projectile.DamageBlock.ProjectileCriticalDamageChance != context.mainEffectContext.damageBlockContext.criticalDamageChance)
    {
      return false;
    }

    if (projectile.DamageBlock.CriticalDamageMult != context.mainEffectContext.damageBlockContext.criticalDamageMult)
    {
      return false;
    }

    if (projectile.DamageBlock.DamageDispersion != context.mainEffectContext.damageBlockContext.damageDispersion)
    {
      return false;
    }

    return true;
  }
}
