/*
 * Checks ranged combat started through the planner and through turret actions. SetUp builds the
 * user train, gives the ally and the enemy each a weapon model made from one shared context and
 * links each model's SkillsProvider to its owner. The collision tests put a stub physics object on
 * the projectile manager and register each character that may be hit with it. They then order an
 * attack, advance the simulation and judge the result by hit points.
 */
using NUnit.Framework;
using GOAP;
using Damage.ProjectileBlocks;
using System;
using StateFactory = BaseState.Factory;

[TestFixture]
public class RangeAttackTests : BaseTest
{
    private Character _character;
    private Character _enemy;
    private Train _train;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(100, 3, 9, 3, 1);
        _train = Train.userTrain;

        // The shared context: one round per magazine, 0.5 shot time, 4 reload time, projectiles
        // moving at 10 up to a distance of 100, and a local effect dealing 10 damage.
        var weaponContext = new WeaponContext
        {
            dispersionSector = 0,
            reloadTime = 4,
            shotTime = 0.5f,
            magazineSize = 1,
            ProjectileContext = new BlockProjectileContext
            (
                new MoveBlockContext
                {
                    maxDistance = 100,
                    speed = 10,
                },
                new HitBlockContext(),
                new EffectContext
                {
                    effectType = EEffectType.LocalEffect,
                    effectTimeDuration = 1,
                    effectDisctanceCoefficient = 1,
                    effectRadius = 0f,
                    effectSpawnChance = 1f,
                    damageBlockContext = new DamageBlockContext
                    {
                        damage = 10,
                        objectDamageCoeff = 1,
                        characterDamageCoeff = 1,
                        penetration = 1,
                        penetrationDeviation = 0,
                        criticalDamageChance = 0.1f,
                        criticalDamageMult = 2,
                        damageDispersion = 1,
                    },
                },
                new DestructionBlockContext()
            )
        };

        // CreateModel is called once per owner, so each character is given its own returned model.
        var model = Weapon.Factory.Instance.CreateModel(weaponContext);
        var enemyWeapon = Weapon.Factory.Instance.CreateModel(weaponContext);

        _character = TestHelper.CreateAllyCharacter("Ally_01", 15, 80, 1, 10);
        _character.RangedWeapon = model;
        _character.MeleeWeapon = null;
        // The weapon reads skills from its owner, so the provider is linked back to the character
        // holding it.
        model.SkillsProvider = _character;

        _enemy = TestHelper.CreateEnemyCharacter("Enemy_01", 14, 80, 1, 10);
        _enemy.RangedWeapon = enemyWeapon;
        _enemy.MeleeWeapon = null;
        enemyWeapon.SkillsProvider = _enemy;
    }

    [Test]
    public void FriendlyFireTest()
    {
        // A fixed seed makes random rolls, such as the critical-hit chance, come out the same on
        // every run.
        UnityEngine.Random.seed = 15;
        var physics = new StubUnitTestPhysics();
        Singleton<BlockProjectileManager>.instance.BaseCollisionPhysics = physics;

        var billy = TestHelper.CreateAllyCharacter("Billy", 30, 15, 15, 10);
        billy.MeleeWeapon = null;
        billy.RangedWeapon = TestHelper.CreateRangeWeapon(billy);

        // The SetUp weapons are replaced with helper-built ones, and the enemy is left unarmed so
        // it cannot return fire.
        _character.MeleeWeapon = null;
        _character.RangedWeapon = TestHelper.CreateRangeWeapon(_character);
        _enemy.MeleeWeapon = null;
        _enemy.RangedWeapon = null;
        _train.SpawnCharacter(_character, 0, 1, 1);
        _train.SpawnCharacter(billy, 2, 1, 1);
        _train.SpawnCharacter(_enemy, 6, 1, 1);

        // Billy between Character and Enemy.
        _character.Direction = (_enemy.Position - _character.Position).normalized;

        // All three characters are registered with the stub physics, so a shot could reach any of
        // them; the asserts show which were damaged.
        physics.AddDamagealbeForPosition(_character, _character.Position, _character.WeaponOffsetPosition);
        physics.AddDamagealbeForPosition(billy, billy.Position, billy.WeaponOffsetPosition);
        physics.AddDamagealbeForPosition(_enemy, _enemy.Position, _enemy.WeaponOffsetPosition);

        Singleton<Planner>.instance.Attack(_character, _enemy);
        TestHelper.Update(10.0f, false);

        // With a friendly character in the line of fire, both allies must keep full hit points and
        // only the enemy may lose some.
        Assert.IsTrue(_character.Hp == _character.BaseHp);
        Assert.IsTrue(billy.Hp == billy.BaseHp);
        Assert.IsTrue(_enemy.Hp < _enemy.BaseHp);
    }

    [Test]
    public void FriendlyFireTest2()
    {
        var physics = new StubUnitTestPhysics();
        Singleton<BlockProjectileManager>.instance.BaseCollisionPhysics = physics;

        // Unlike the first test, the character in the middle is hostile and unarmed.
        var billy = TestHelper.CreateEnemyCharacter("Bad_Billy", 15, 10, 10, 10);
        billy.MeleeWeapon = null;
        billy.RangedWeapon = null;

        _character.MeleeWeapon = null;
        _character.RangedWeapon = TestHelper.CreateRangeWeapon(_character);
        _enemy.MeleeWeapon = null;
        _enemy.RangedWeapon = null;
        _train.SpawnCharacter(_character, 0, 1, 1);
        _train.SpawnCharacter(billy, 2, 1, 1);
        _train.SpawnCharacter(_enemy, 6, 1, 1);

        // Billy between Character and Enemy.
        _character.Direction = (_enemy.Position - _character.Position).normalized;

        physics.AddDamagealbeForPosition(_character, _character.Position, _character.WeaponOffsetPosition);
        physics.AddDamagealbeForPosition(billy, billy.Position, billy.WeaponOffsetPosition);
        physics.AddDamagealbeForPosition(_enemy, _enemy.Position, _enemy.WeaponOffsetPosition);

        Singleton<Planner>.instance.Attack(_character, _enemy);
        TestHelper.Update(10.0f, false, 0.2f);

        // A hostile body in the line of fire takes the hit: Bad_Billy loses hit points while the
        // targeted enemy stays at full health.
        Assert.IsTrue(_character.Hp == _character.BaseHp);
        Assert.IsTrue(billy.Hp < billy.BaseHp);
        Assert.IsTrue(_enemy.Hp == _enemy.BaseHp);
    }

    [Test]
    public void TacticalPointAttackTest()
    {
        var physics = new StubUnitTestPhysics();
        Singleton<BlockProjectileManager>.instance.BaseCollisionPhysics = physics;

        var spawnCarriage = Train.userTrain.GetCarriage(0);

        TacticalPointContext context;
        // The tactical point is created on the enemy side, opposite the ally that attacks it.
        var tacticalPoint = TestHelper.CreateDefaultTacticalPoint(out context, 100, 50, 0.5f, 0f, 1, 1, 0f, null, ESide.Enemy);
        Train.userTrain.SpawnCharacter(_character, 1, 1, spawnCarriage);

        _character.RangedWeapon = TestHelper.CreateRangeWeapon(_character);
        // (-z, 0, x) is the character's facing turned 90 degrees about the vertical; scaled by 10
        // and raised by 2 it becomes a world position, not an offset from the character, e.g.
        // facing (0, 0, 1) gives (-10, 2, 0).
        tacticalPoint.SetPosition(new UnityEngine.Vector3(-_character.Direction.z, 0, _character.Direction.x) * 10 + new UnityEngine.Vector3(0, 2, 0));
        physics.AddDamagealbeForPosition(tacticalPoint.Wall, tacticalPoint.Position, _character.WeaponOffsetPosition);

        // Because that position ignores where the character stands, this check confirms the point
        // really is within attack range.
        Assert.IsTrue(_character.DistanceTo(tacticalPoint) < _character.AttackRange);
        Singleton<Planner>.instance.Attack(_character, tacticalPoint);
        TestHelper.Update(15.0f, false);

        // After 15 seconds the planner must still hold a RangeAttack for the character, and the
        // point must have lost hit points.
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(_character, typeof(RangeAttack)));
        Assert.IsTrue(tacticalPoint.Hp < tacticalPoint.BaseHp);
    }

    public void EnemyRangeAttackWithNoTargetTest()
    {
        // A TNT weapon with a ballistic projectile of reach 20, the speed the helper gives for
        // that distance, a radius 3 area effect and a reload time of 10.
        var weaponContext = new WeaponContext
        {
            dispersionSector = 0,
            reloadTime = 10,
            shotTime = 0.5f,
            magazineSize = 1,
            weaponType = EWeaponType.TNT,
            ProjectileContext = new BlockProjectileContext
            (
                new MoveBlockContext
                {
                    moveBlock = EMoveBlock.BallisticMoveBlock,
                    maxDistance = 20,
                    speed = MathHelper.GetMaxSpeedForDistance(20),
                },
                new HitBlockContext(),
                new EffectContext
                {
                    effectType = EEffectType.AreaEffect,
                    effectTimeDuration = 1,
                    effectDisctanceCoefficient = 1,
                    effectRadius = 3,
                    effectSpawnChance = 1f,
                    damageBlockContext = new DamageBlockContext
                    {
                        damage = 10,
                        objectDamageCoeff = 1,
                        characterDamageCoeff = 1,
                        penetration = 1,
                        penetrationDeviation = 0,
                        criticalDamageChance = 0.1f,
                        criticalDamageMult = 2,
                        damageDispersion = 1,
                    },
                },
                new DestructionBlockContext()
            )
        };

        var weapon = Weapon.Factory.Instance.CreateModel(weaponContext);
        _enemy.RangedWeapon = weapon;
        weapon.SkillsProvider = _enemy;

        var carriage = _train.GetCarriage(2);
        // (-z, 0, x) turns the carriage direction 90 degrees about the vertical, so the enemy
        // stands 10 units beside the carriage at index 2.
        _enemy.Position = carriage.Position + new UnityEngine.Vector3(-carriage.Direction.z, 0, carriage.Direction.x) * 10;
        var enemyPosition = _enemy.Position;

        _train.SpawnCharacter(_character, 4, 1, carriage);

        Assert.IsTrue(_enemy.RangedWeapon.WeaponType == EWeaponType.TNT);
        Assert.IsTrue(_enemy.DistanceTo(carriage) <= 10);
        // CaptureTrain is called with no explicit target; the enemy is expected to stay put and
        // fire a RangeAttack at the carriage.
        Singleton<Planner>.instance.CaptureTrain(_enemy);
        TestHelper.Update(10.0f, true, 1);

        // Exact equality: the enemy must not have moved at all.
        Assert.IsTrue(enemyPosition == _enemy.Position);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(_enemy, typeof(RangeAttack)));

        // Angle between the enemy's facing and the direction to the carriage position; at most 1
        // degree means it is aiming at the carriage.
        var angle = UnityEngine.Vector3.Angle(_enemy.Direction, (carriage.Position - _enemy.Position).normalized);

        // A zero carriage direction would have put the enemy on the carriage itself, so a non-zero
        // direction confirms the side offset was applied.
        Assert.IsTrue(carriage.Direction.sqrMagnitude > 0);
        UnityEngine.Debug.Log(angle + " " + TestHelper.VectorString(_enemy.Direction));
        Assert.IsTrue(angle <= 1.0f);
    }

    [Test]
    public void TurretShootingTest()
    {
        Carriage carriage;
        Turret turret;
        Character character;
        Character enemy;

        // The actions below are created for the character returned in the enemy slot.
        TurretTests.CreateTrainWithTurretAndCharacters(out carriage, out turret, out character, out enemy);

        int baseMagazineSize = turret.Weapon.MagazineSize;
        Assert.IsTrue(baseMagazineSize > 0);

        var action = ShootTurret.Instantiate(enemy);
        Assert.IsNotNull(action);
        float dt = 0.1f;
        // A 0.1 step is too short to fire: Run returns about zero, read here as still running, and
        // the magazine is unchanged.
        float remain = action.Run(dt);

        Assert.IsTrue(UnityEngine.Mathf.Approximately(remain, 0f));

        Assert.AreEqual(baseMagazineSize, turret.Weapon.MagazineSize);

        dt = 1f;

        // A full second completes the shot: Run returns leftover time above zero and the magazine
        // count drops.
        remain = action.Run(dt);

        Assert.IsTrue(remain > 0);

        var newMagazineSize = turret.Weapon.MagazineSize;
        Assert.IsTrue(baseMagazineSize > newMagazineSize);
    }
}
