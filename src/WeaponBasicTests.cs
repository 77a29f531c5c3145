/*
 * Unit tests for weapon timing, shots and dispersion, run against one revolver-type weapon that
 * the factory rebuilds before each test. The setup uses a magazine of one, reload time 2, shot
 * time 1, shot delay 0 and after-shot delay 0.5. Its projectile has range 10, speed 5 and damage
 * 100, and the owner is a test ally whose revolver skill applies. Tests step the weapon with
 * explicit dt values through Reload and Shoot, then check the projectile, HasBullets and the
 * accumulated ReloadTime. IsMadeFromContext compares projectile stats with the context.
 */
using System;
using Damage.ProjectileBlocks;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

//tests on pure parameters of weapon
[TestFixture(Category = "WeaponTests")]
public class WeaponBasicTests : BaseTest
{
    #region fields
    private Weapon _weapon;
    private WeaponContext _weaponContext;
    private BlockProjectileContext _projContext;
    private Character _abstractCharacter;

    #endregion

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        // The dispersion sector is 0, so shots keep the exact requested direction, which the tests
        // assert with equality.
        _weaponContext = new WeaponContext
        {
            projectileUri = string.Empty,
            
            dispersionSector = 0f,
            reloadTime = 2f,
            shotTime = 1,
            shotDelay = 0,
            afterShotDelay = 0.5f,
            
            magazineSize = 1,
            totalBullets = 100,
            
            weaponType = EWeaponType.Revolver
        };


        _projContext = new BlockProjectileContext(new MoveBlockContext {maxDistance = 10f, speed = 5}, new HitBlockContext(),
            new EffectContext
            {
                effectType = EEffectType.LocalEffect,
                damageBlockContext = new DamageBlockContext
                {
                    damage = 100f,
                    objectDamageCoeff = 1f,
                    characterDamageCoeff = 1f,
                    penetration = 1,
                    penetrationDeviation = 0f,
                    
                    criticalDamageChance = 0.1f,
                    criticalDamageMult = 2
                }
            }, new DestructionBlockContext()
        );

        _weaponContext.ProjectileContext = _projContext;

        _weapon = Weapon.Factory.Instance.CreateModel(_weaponContext);

        _abstractCharacter = TestHelper.CreateAllyCharacter("shooter", 30, 15, 15, 10, false);
        // The provider is set after creation; the expected range in IsMadeFromContext uses this
        // character's revolver range bonus and cap.
        _weapon.SkillsProvider = _abstractCharacter;
    }

    #region tests

    [Test]
    public void CreationTest()
    {
        //tests fabric
        Assert.AreEqual(_weapon.DispersionSector, _weaponContext.dispersionSector);
        // A freshly created weapon starts with no accumulated reload time.
        Assert.IsTrue(_weapon.ReloadTime <= 1e-06f);

        Assert.AreEqual(_weapon.ProjectileContext, _projContext);
    }

    [Test]
    public void ShootingTest()
    {
        //check deltaTime limit
        //IMAGINE dt like Time.fixDeltaTime

        var deltaTime = _weapon.BaseShotTime;
        //shot test
        var position = new Vector3(1f, 1f, 0f);
        // With dt equal to the shot time of 1, the following Reload and Shoot produce one shot.
        var direction = Vector3.forward;

        //reload with shoot time to make accurate shoot
        _weapon.Reload(deltaTime);

        BlockProjectile projectile;
        //shot
        _weapon.Shoot(deltaTime, position, direction, out projectile);

        Assert.IsNotNull(projectile);
        Assert.AreEqual(projectile.MoveBlock.Position, position);
        Assert.AreEqual(projectile.MoveBlock.Direction, Vector3.forward);

        Assert.IsTrue(IsMadeFromContext(projectile, _projContext, _abstractCharacter.RevolverSkill.RangeDistanceAmplifier, _abstractCharacter.RevolverSkill.MaxAllowedShootingRange));

        // Firing leaves the reload accumulator at zero.
        Assert.AreEqual(_weapon.ReloadTime, 0.0f);

        //reload fully with less time
        _weapon.Reload(deltaTime);

        Assert.IsTrue(!_weapon.HasBullets);
        // A step of 1 against a reload time of 2 leaves the single-round magazine empty, with 1
        // accumulated.
        Assert.AreEqual(_weapon.ReloadTime, deltaTime);

        //say, we want to shoot, but there are no bullets
        var oldReload = _weapon.ReloadTime;
        // A zero step must change neither the bullet state nor the accumulator.
        deltaTime = 0;
        _weapon.Reload(deltaTime);

        Assert.IsTrue(!_weapon.HasBullets);
        Assert.AreEqual(_weapon.ReloadTime, oldReload);

        deltaTime = 1.5f;
        position = new Vector3(-1, 2, 0);
        direction = Vector3.up;

        oldReload = _weapon.ReloadTime;
        // Accumulated 1 plus 1.5 reaches the reload time of 2, so the magazine refills.
        var reloadTime = _weapon.Reload(deltaTime);
        Assert.IsTrue(_weapon.HasBullets);

        _weapon.Shoot(deltaTime, position, direction, out projectile);

        Assert.AreEqual(projectile.MoveBlock.Position, position);
        Assert.AreEqual(projectile.MoveBlock.Direction, Vector3.up);

        Assert.IsNotNull(projectile);
        Assert.IsTrue(IsMadeFromContext(projectile, _projContext, _abstractCharacter.RevolverSkill.RangeDistanceAmplifier, _abstractCharacter.RevolverSkill.MaxAllowedShootingRange));

        // Reload returns the overshoot: 1 + 1.5 − 2 = 0.5.
        Assert.AreEqual(reloadTime, oldReload + deltaTime - _weapon.BaseReloadTime);
        Assert.AreEqual(_weapon.ReloadTime, 0.0f);

        //check inaccurate reload time

        deltaTime = _weapon.BaseReloadTime;
        position = new Vector3(23, -0.05f, 1);
        direction = Vector3.right;

        // A step of exactly the reload time refills the magazine in one call.
        _weapon.Reload(deltaTime);

        Assert.IsTrue(_weapon.HasBullets);

        _weapon.Shoot(deltaTime, position, direction, out projectile);

        Assert.IsNotNull(projectile);
        Assert.AreEqual(projectile.MoveBlock.Position, position);
        Assert.AreEqual(projectile.MoveBlock.Direction, Vector3.right);
        Assert.IsTrue(IsMadeFromContext(projectile, _projContext, _abstractCharacter.RevolverSkill.RangeDistanceAmplifier, _abstractCharacter.RevolverSkill.MaxAllowedShootingRange));

        Assert.AreEqual(_weapon.ReloadTime, 0.0f);
    }

    /// <summary>
    /// Checks that a fresh weapon can fire at once, and that a reload completes when the
    /// accumulator reaches exactly the reload time.
    /// </summary>
    [Test]
    public void ReloadTimeTest()
    {
        var position = new Vector3(1f, 1f, 0f);
        var direction = Vector3.forward;

        BlockProjectile projectile;
        
        //check reload with shot

        float dt = _weapon.BaseShotDelay + _weapon.BaseShotTime;
        // dt = shot delay 0 + shot time 1; the single round is fired and the magazine becomes
        // empty.
        _weapon.Shoot(dt, position, direction, out projectile);

        Assert.IsNotNull(projectile);
        Assert.IsTrue(!_weapon.HasBullets);

        // Preset to 1.5, so the 0.5 step lands exactly on 2 and the accumulator resets to zero.
        _weapon.ReloadTime = _weapon.BaseReloadTime - 0.5f;

        _weapon.Reload(0.5f);
        Assert.IsTrue(_weapon.HasBullets);
        Assert.AreEqual(_weapon.ReloadTime, 0.0f);

        dt = 1.0f;
        _weapon.Shoot(dt, position, direction, out projectile);
        Assert.IsNotNull(projectile);
        Assert.IsTrue(!_weapon.HasBullets);

    }

    /// <summary>
    /// Seeds Unity's random generator so that each run draws the same directions. Every iteration
    /// reloads, fires and checks that the deviation is at most half the sector, because the sector
    /// is the full cone width.
    /// </summary>
    private void DispersionTest(float dt, float shotDt, Weapon weapon, Vector3 pos, Vector3 dir, int experiments, int seed)
    {
        UnityEngine.Random.seed = seed;
        for (int i = 0; i < experiments; i++)
        {
            weapon.Reload(dt);
            BlockProjectile projectile;
            weapon.Shoot(shotDt, pos, dir, out projectile);
            Assert.IsNotNull(projectile);
            Assert.AreEqual(projectile.MoveBlock.Position, pos);

            var checkDir = projectile.MoveBlock.Direction;

            var angle = Vector3.Angle(checkDir, dir);

            Assert.IsTrue(angle >= 0.0f && angle <= _weapon.DispersionSector*0.5f);
        }
    }

    [Test]
    public void ShootingDispersionTest()
    {
        //check full reload
        var dt = _weapon.BaseReloadTime;
        // A 20° sector allows at most 10° from the aim direction.
        _weapon.DispersionSector = 20f;
        Assert.AreEqual(_weapon.DispersionSector, 20f);

        _weapon.ReloadTime = 0.1f;
        Assert.AreEqual(_weapon.ReloadTime, 0.1f);

        Vector3 pos = new Vector3(1, 1, 0);
        Vector3 dir = Vector3.right;
        DispersionTest(dt, 1, _weapon, pos, dir, 10, 748543897);

        //check inaccurate reload 
        _weapon.DispersionSector = 90f;
        // A 90° sector allows at most 45°.
        Assert.AreEqual(_weapon.DispersionSector, 90f);

        _weapon.ReloadTime = 2.2f;
        Assert.AreEqual(_weapon.ReloadTime, 2.2f);

        dt = 2.2f;
        DispersionTest(dt, 1, _weapon, pos, dir, 20, 940115);
    }


    [Test]
    public void AfterShotDelayTest()
    {
        BlockProjectile projectile;

        //inaccurate reloadings
        var dt = _weapon.BaseShotTime;

        // Shoot returns the after-shot delay, 0.5 here, after a shot with every attack-mask bit
        // set.
        var shootTime = _weapon.Shoot(dt, Vector3.one, Vector3.forward, out projectile, int.MaxValue);
        Assert.IsTrue(shootTime == _weapon.BaseAfterShotDelay);
        Assert.IsTrue(projectile != null);
       
    }
    #endregion
    

    #region Utils
    /// <summary>
    /// Replaces the global GameRandom source during the comparison and restores it before
    /// returning. Expected range is min(10 + range bonus, allowed range); all stats are compared
    /// with exact float equality.
    /// </summary>
    private bool IsMadeFromContext(BlockProjectile projectile, BlockProjectileContext context, float distanceAmplifier, float maxAllowedDistance)
    {
        var oldRand = GameRandom.random;
        var rand = new DummyRandom(new float[1]);
        GameRandom.random = rand;

        var block = projectile.DamageBlock as BaseDamageBlock;

        var resDistance = Mathf.Min(context.moveBlockContext.maxDistance + distanceAmplifier, maxAllowedDistance);

        var res = block.Damage == context.mainEffectContext.damageBlockContext.damage &&
                   block.DamageNonliveCoeff == context.mainEffectContext.damageBlockContext.objectDamageCoeff && 
                   block.DamageLiveCoeff == context.mainEffectContext.damageBlockContext.characterDamageCoeff &&
                   projectile.MoveBlock.MaxDistance == resDistance &&
                   projectile.MoveBlock.Speed == context.moveBlockContext.speed &&
                   projectile.DamageBlock.Penetration == context.mainEffectContext.damageBlockContext.penetration &&
                   block.ProjectileCriticalDamageChance == context.mainEffectContext.damageBlockContext.criticalDamageChance &&
                   block.CriticalDamageMult == context.mainEffectContext.damageBlockContext.criticalDamageMult;

        GameRandom.random = oldRand;
        return res;
    }
    #endregion
}
