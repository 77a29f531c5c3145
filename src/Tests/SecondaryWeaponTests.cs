/*
 * Tests a secondary TNT weapon whose projectile deals area damage. SetupTest creates the user
 * train, installs stub collision physics on BlockProjectileManager and builds the weapon from a
 * context it keeps for comparison. One test checks that a character holds the weapon with the
 * configured damage. The throw methods attack through Planner and advance the game with
 * TestHelper.Update. One checks the direction of the captured projectile against a hand-computed
 * throw; the other checks that a target outside the carriage loses Hp.
 */
using UnityEngine;
using Damage.ProjectileBlocks;
using Tests;
using GOAP;
using NUnit.Framework;

namespace Tests
{
    [TestFixture]
    public class SecondaryWeaponTests : BaseTest
    {
        private Weapon _secondaryWeapon;
        private Train _train;
        private BlockProjectileContext _secProjectileContext;
        private BlockProjectile _projectile;
        
        /// <summary>
        /// Stub collision physics; ThrowOutsideCarriageTest registers damageables on it at given
        /// positions.
        /// </summary>
        private StubUnitTestPhysics _physics;

        [SetUp]
        public override void SetupTest()
        {
            base.SetupTest();

            TestHelper.CreateTrain(1000,3,9,3,1);
            _train = Train.userTrain;

            _physics = new StubUnitTestPhysics();
            // Installed before the weapon is created, so projectiles spawned later resolve
            // collisions through the stub.
            BlockProjectileManager.instance.BaseCollisionPhysics = _physics;

            // TNT weapon with an area-effect projectile of speed 8 and range 30;
            // _secProjectileContext keeps the context so tests can compare against it.
            var secondaryWeaponContext = new WeaponContext
            {
                dispersionSector = 5,
                reloadTime = 5,
                shotTime = 3,
                magazineSize = 1,
                weaponType = EWeaponType.TNT,
                ProjectileContext = _secProjectileContext = new BlockProjectileContext(
                        new MoveBlockContext
                        {
                            maxDistance = 30,
                            speed = 8
                        }
                        , new HitBlockContext()
                        , new EffectContext
                        {
                            effectType = EEffectType.AreaEffect,
                            damageBlockContext = new DamageBlockContext
                            {
                                damage = 20,
                                objectDamageCoeff = 1,
                                characterDamageCoeff = 1,
                                penetration = 0.05f,
                                penetrationDeviation = 0,
                                criticalDamageChance = 0.05f,
                                criticalDamageMult = 2
                            }
                        }
                        , new DestructionBlockContext()
                    )
            };

            _secondaryWeapon = Weapon.Factory.Instance.CreateModel(secondaryWeaponContext);          
        }

        [Test]
        public void SecondaryWeaponCreationTest()
        {
            // Checks that the character holds the weapon and that its projectile context carries
            // the configured damage of 20.
            var me = TestHelper.CreateAllyCharacter("suicideBomber", 30, 15, 15, 10, false);
            me.RangedWeapon = _secondaryWeapon;
            _secondaryWeapon.SkillsProvider = me;
            Assert.IsTrue(me.RangedWeapon != null);
            Assert.AreEqual(_secProjectileContext.mainEffectContext.damageBlockContext.damage,
                me.RangedWeapon.ProjectileContext.mainEffectContext.damageBlockContext.damage);
        }
        /// <summary>
        /// Places the attacker at grid cell [2,1] and a dummy target at [8,1] of the first
        /// carriage. It captures the spawned projectile through the new-projectile delegate and
        /// checks its direction after one update against a throw computed by hand.
        /// </summary>
        public void ThrowInSameCarriage()
        {
            var attacker = TestHelper.CreateAllyCharacter("suicideBomber", 30, 15, 15, 10, false);
            attacker.RangedWeapon = _secondaryWeapon;
            _secondaryWeapon.SkillsProvider = attacker;            
            Carriage c1 = _train.GetCarriage(0);
            Cell cell1 = c1.Grid[2, 1];
            _train.SpawnCharacter(attacker, cell1, c1);
            Cell cell2 = c1.Grid[8, 1];
            var dist = Vector3.Distance(cell1.Position, cell2.Position);

            // The delegate has to be set before Attack and Update so that the spawned projectile
            // is captured.
            BlockProjectileManager.instance.SetOnNewProjectileDelegate((nProjectile) =>
            {
                _projectile = nProjectile;
            });

            DummyAttackable enemy = new DummyAttackable(cell2.Position, cell2.Direction);
            Planner.instance.Attack(attacker, enemy);

            // The target must lie within the maximum throw distance for speed 8.
            Assert.IsTrue(dist < MathHelper.GetMaxThrowDistance(attacker.RangedWeapon.ProjectileContext.moveBlockContext.speed, 0f));
            //first update
            TestHelper.Update();
            Assert.IsTrue(_projectile != null);

            float angle;
            float projectileSpeed = _secProjectileContext.moveBlockContext.speed;
            bool isPossble = false;
            // isPossble is overwritten by the next call and is never checked.
            Vector3 dirToTarget = MathHelper.GetThrowDirection(attacker.Position, cell2.Position, projectileSpeed,out isPossble);
            angle = -MathHelper.GetAngle(attacker.Position, cell2.Position, projectileSpeed, out isPossble);            

            // Expected direction after one step: the velocity is split into horizontal and
            // vertical parts over a 0.01 step, and a fixed amount is subtracted from the vertical
            // part. The Atan of their ratio gives the pitch that rotates dirToTarget.
            float projectilePath = projectileSpeed * Mathf.Cos(angle * Mathf.Deg2Rad) * 0.01f;
            float projectileHeight = projectileSpeed * Mathf.Sin(angle * Mathf.Deg2Rad) * 0.01f - 0.0009999999f;


            var result = Mathf.Atan(projectileHeight / projectilePath);
       
            Vector3 res = MathHelper.GetThrowDirection(dirToTarget, -result);
            Debug.Log(res + "  " + _projectile.MoveBlock.Direction);
            // Unity's Vector3 == tolerates tiny float differences, so the recomputed direction
            // need not match bit for bit.
            Assert.IsTrue(res == _projectile.MoveBlock.Direction);
        }

        /// <summary>
        /// An attacker at a window point throws at an enemy placed along +z just inside the maximum
        /// throw distance; after 30 updates the enemy must have lost Hp.
        /// </summary>
        public void ThrowOutsideCarriageTest()
        {
            var attacker = TestHelper.CreateAllyCharacter("bomder", 30, 15, 15, 10, false);
            // Both weapon slots are cleared before the TNT weapon is assigned.
            attacker.RangedWeapon = null;
            attacker.MeleeWeapon = null;
            attacker.RangedWeapon = _secondaryWeapon;
            _secondaryWeapon.SkillsProvider = attacker;
           
            var defender = TestHelper.CreateEnemyCharacter("enemy", 15, 10, 10, 10);

            Carriage c1 = _train.GetCarriage(0);
            // GetCell overwrites c1 with the carriage that holds the window point cell.
            Cell cell1 = _train.GetCell(ECellType.WindowPoint, out c1);
            _train.SpawnCharacter(attacker, cell1, c1);

            // The offset is the maximum throw distance minus 1, which keeps the target inside
            // throwing range.
            defender.Position = cell1.Position + new Vector3(0f, 0f,
                MathHelper.GetMaxThrowDistance(
                attacker.RangedWeapon.ProjectileContext.moveBlockContext.speed,
                0f)-1f);
            
            Assert.IsTrue(attacker.DistanceTo(defender) < attacker.ResponseRange);
            // Both characters are registered with the stub physics so the projectile can find them
            // at their positions.
            _physics.AddDamagealbeForPosition(defender, defender.Position, Vector3.zero);
            _physics.AddDamagealbeForPosition(attacker, attacker.Position, Vector3.zero);

            Planner.instance.Attack(attacker, defender);

            TestHelper.Update(30, false);
            Assert.IsTrue(defender.Hp < defender.BaseHp);



        }
    }
    
}
