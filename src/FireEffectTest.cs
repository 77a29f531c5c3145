/*
 * NUnit test that fires a zero-speed projectile at a train carriage wall. It checks that the
 * nested local fire effect sets the carriage on fire and damages it without destroying it. Setup
 * builds a train and a projectile context whose outer local effect carries a 50-damage fire child
 * effect. The test swaps in stub physics that reports the carriage wall and floor at its position,
 * visits the wall directly, then advances time by three seconds.
 */
using UnityEngine;
using NUnit.Framework;
using System.Collections.Generic;
using Damage.ProjectileBlocks;

[TestFixture]
public class FireEffectTest : BaseTest
{
    private BlockProjectile _projectile;
    private BlockProjectileContext _context;

    private DamageBlockContext _damageBlockContext = null;
    private MoveBlockContext _moveBlockContext = null;
    private EffectContext _effectContext = null;

    public FireEffectTest() : base()
    {
    }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        TestHelper.CreateTrain(100.0f, 5, 3, 3, 1);

        _damageBlockContext = new DamageBlockContext()
        {
            damage = 40.0f,
            objectDamageCoeff = 1.0f,
            characterDamageCoeff = 1.0f,
            penetration = 1.0f,
            penetrationDeviation = 0.0f,
            criticalDamageChance = 0.0f,
            criticalDamageMult = 2.0f,
            damageDispersion = 1.0f
        };

        // With speed zero, the hit comes from the explicit Visit call in the test rather than from
        // travel.
        _moveBlockContext = new MoveBlockContext()
        {
            maxDistance = 1000.0f,
            speed = 0.0f,
            moveBlock = EMoveBlock.DirectMoveBlock
        };

        _effectContext = new EffectContext()
        {
            damageBlockContext = new DamageBlockContext()
            {
                damage = 50.0f,
                objectDamageCoeff = 1.0f,
                characterDamageCoeff = 1.0f,
                penetration = 1.0f,
                penetrationDeviation = 0.0f,
                criticalDamageChance = 0.0f,
                criticalDamageMult = 2.0f,
                damageDispersion = 0.0f
            },
            effectDisctanceCoefficient = 0.2f,
            effectRadius = 5.0f,
            effectSpawnChance = 1,
            effectTimeDuration = 1.0f,
            effectType = EEffectType.LocalFireEffect
        };

        _context = new BlockProjectileContext(
            _moveBlockContext,
            new HitBlockContext(),
            new EffectContext()
            {
                effectType = EEffectType.LocalEffect,
                damageBlockContext = _damageBlockContext,
                ChildEffectsContexts = new List<EffectContext>()
                {
                    _effectContext
                }
            },
            new DestructionBlockContext());
    }

    [Test]
    public void CarriageOnFireEffectTest()
    {
        var testPhysics = new StubUnitTestPhysics();
        // The manager's collision physics is replaced with the stub, so the wall and floor
        // registered below are what the physics reports at the carriage position.
        BlockProjectileManager.instance.BaseCollisionPhysics = testPhysics;

        TestHelper.CreateTrain(100.0f, 5, 3, 3, 1);

        var targetCarriage = Train.userTrain.GetCarriage(0);
        _projectile = BlockProjectile.Factory.Instance.CreateModel(_context);
        _projectile.MoveBlock.InitMovement(targetCarriage.Position, Vector3.forward);

        BlockProjectileManager.instance.InsertNewProjectile(_projectile);
        testPhysics.AddDamagealbeForPosition(targetCarriage.Wall, targetCarriage.Position, Vector3.zero);
        testPhysics.AddDamagealbeForPosition(targetCarriage.Floor, targetCarriage.Position, Vector3.zero);

        // The wall is visited directly, which triggers the hit without a physics raycast.
        _projectile.MoveBlock.HitBlock.Visit(targetCarriage.Wall);

        TestHelper.Update(3.0f);

        // The asserts require that the carriage survives, that at least one fire entity exists,
        // and that Hp falls below BaseHp.
        Assert.IsTrue(targetCarriage.Hp > 0.0f);
        Assert.IsTrue(FireManager.instance.Entities().Count > 0);
        Assert.IsTrue(targetCarriage.Hp < targetCarriage.BaseHp);
    }
}
