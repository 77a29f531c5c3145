/*
 * Tests weapon timing and ammunition with NUnit. SetupTest creates a train, a melee weapon and a
 * ranged weapon, and makes one character the SkillsProvider of both. Shoot and Reload are called
 * with time ticks and are expected to accumulate time across calls. A shot fires, or a reload
 * completes, once the accumulated ticks reach shotTime or reloadTime. Magazine counts,
 * TotalBullets, HasBullets and CanReload are then checked after each step.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using GOAP;

using Damage.ProjectileBlocks;

namespace Tests
{
    [TestFixture]
    public class WeaponAdvancedTests : BaseTest
    {
        private Weapon _meleeWeapon;
        private Weapon _rangeWeapon;
        private WeaponContext _meleeWeaponContext;
        private WeaponContext _rangeWeaponContext;
        private BlockProjectileContext _rangeProjContext;
        private Character _abstractCharacter;

        [SetUp]
        public override void SetupTest()
        {
            base.SetupTest();
            TestHelper.CreateTrain(100, 5, 3, 3, 1);
            // Melee weapon: one round, shotTime 0.5 and range 1.
            _meleeWeaponContext = new WeaponContext
            {
                dispersionSector = 0,
                reloadTime = 4,
                shotTime = 0.5f,
                magazineSize = 1,
                ProjectileContext = new BlockProjectileContext
                    (
                          new MoveBlockContext { maxDistance = 1, speed = 10 }
                        , new HitBlockContext()
                        , new EffectContext
                        {
                            effectType = EEffectType.LocalEffect,
                            damageBlockContext = new DamageBlockContext
                            {
                                damage = 30,
                                objectDamageCoeff = 1,
                                characterDamageCoeff = 1,
                                penetration = 1,
                                penetrationDeviation = 0,
                                criticalDamageChance = 0.1f,
                                criticalDamageMult = 2
                            }
                        }
                        , new DestructionBlockContext()
                    )
            };

            // Magazine of 7 with shotTime 1 and reload time 5; the projectile context is kept so
            // CanReloadTest can reuse it.
            _rangeWeaponContext = new WeaponContext
            {
                dispersionSector = 0,
                reloadTime = 5,
                shotTime = 1f,
                magazineSize = 7,
                ProjectileContext = _rangeProjContext = new BlockProjectileContext
                    (
                          new MoveBlockContext { maxDistance = 10, speed = 15 }
                        , new HitBlockContext()
                        , new EffectContext
                        {
                            effectType = EEffectType.LocalEffect,
                            damageBlockContext = new DamageBlockContext
                            {
                                damage = 33,
                                objectDamageCoeff = 1,
                                characterDamageCoeff = 1,
                                penetration = 1,
                                penetrationDeviation = 0,
                                criticalDamageChance = 0.1f,
                                criticalDamageMult = 2
                            }
                        }
                        , new DestructionBlockContext()
                    )
            };
            
            _meleeWeapon = Weapon.Factory.Instance.CreateModel(_meleeWeaponContext);
            _rangeWeapon = Weapon.Factory.Instance.CreateModel(_rangeWeaponContext);

            _abstractCharacter = TestHelper.CreateAllyCharacter("shooter", 30, 15, 15, 10, false);
            _rangeWeapon.SkillsProvider = _meleeWeapon.SkillsProvider = _abstractCharacter;

        }

        [Test]
        public void WeaponShotTimeTest()
        {
            Assert.IsTrue(_meleeWeapon.HasBullets);

            Vector3 position = Vector3.zero;
            Vector3 direction = Vector3.up;
            // ShotTime is zeroed so the shot timer starts empty.
            _meleeWeapon.ShotTime = 0;
            Damage.ProjectileBlocks.BlockProjectile shotProjectile;
            // A tick of 0.4 falls 0.1 short of shotTime 0.5, so no projectile is expected yet.
            var ost = _meleeWeapon.Shoot(_meleeWeaponContext.shotTime - 0.1f, position, direction, out shotProjectile);
            Assert.IsTrue(ost - _meleeWeaponContext.shotTime - 0.1f < 0.00001f);
            Assert.IsTrue(shotProjectile == null);

            // last update
            _meleeWeapon.Shoot(0.1f, position, direction, out shotProjectile);
            // The remaining 0.1 completes the shot, so the only round is spent and a projectile is
            // produced.
            Assert.AreEqual(_meleeWeapon.MagazineSize, _meleeWeapon.BaseMagazineSize - 1);

            Assert.IsTrue(shotProjectile != null);
        }

        [Test]
        public void WeaponBulletCountTest()
        {
            Assert.IsTrue(_rangeWeapon.HasBullets);
            // The magazine must hold more than the three shots fired next.
            Assert.IsTrue(_rangeWeapon.MagazineSize > 5);


            Vector3 position = Vector3.zero;
            Vector3 direction = Vector3.up;
            _rangeWeapon.ShotTime = 0;
            Damage.ProjectileBlocks.BlockProjectile shotProjectile;
            // Three shot times, 3 * 1 = 3 seconds, are fed in 15 ticks of 0.2 (3.0 / 0.2 = 15), so
            // three shots fire and the magazine drops from 7 to 4.
            var overTick = 3.0f * _rangeWeaponContext.shotTime;
            var ost = 0.0f;
            for (int i = 0; i < 3.0f / 0.2f; i++)
            {
                ost = _rangeWeapon.Shoot(overTick / 15, position, direction, out shotProjectile);
            }
            // Only an upper bound on the returned leftover time is asserted.
            Assert.IsTrue(ost - overTick < 0.00001f);
            Assert.AreEqual(_rangeWeapon.MagazineSize, _rangeWeapon.BaseMagazineSize - 3);

            int magSize = _rangeWeapon.MagazineSize;
            // The remaining rounds are fired over magSize shot times at 5 ticks per shot; with 4
            // rounds that is 20 ticks of 0.2.
            overTick = magSize * _rangeWeaponContext.shotTime;
            for (int i = 0; i < magSize * 5; i++)
            {
                ost = _rangeWeapon.Shoot(overTick / (magSize * 5), position, direction, out shotProjectile);
            }
            
            Assert.IsTrue(ost - overTick < 0.00001f);
            Assert.AreEqual(_rangeWeapon.MagazineSize, 0);


            //reloadTest
            ost = _rangeWeapon.Reload(_rangeWeaponContext.reloadTime - 0.1f);
            // Reload accumulates time like Shoot: 4.9 of 5 seconds leaves it unfinished, and the
            // final 0.1 refills the magazine to BaseMagazineSize.
            Assert.IsTrue(ost - 0.1f < 0.00001f);
            _rangeWeapon.Reload(0.1f);
            Assert.IsTrue(_rangeWeapon.HasBullets);
            Assert.IsTrue(_rangeWeapon.MagazineSize == _rangeWeapon.BaseMagazineSize);
        }

        [Test]
        public void CanReloadTest()
        {
            // Weapon with a 3-round magazine and 5 rounds in total; reloads draw from
            // TotalBullets, and CanReload becomes false once both are empty.
            var attacker = TestHelper.CreateAllyCharacter("shotman", 30, 15, 15, 10, false);

            var context = new WeaponContext
            {
                projectileUri = string.Empty,
                dispersionSector = 0,
                reloadTime = 2,
                shotTime = 1,
                shotDelay = 1,
                magazineSize = 3,
                totalBullets = 5
            };
            // Reuses the ranged projectile context because this weapon context sets none of its
            // own.
            context.ProjectileContext = _rangeProjContext;

            var weapon = Weapon.Factory.Instance.CreateModel(context);
            weapon.SkillsProvider = attacker;

            Assert.IsTrue(weapon.TotalBullets == 5);
            Assert.IsTrue(weapon.MagazineSize == 3);
            Assert.IsTrue(weapon.HasBullets); 
            Assert.IsTrue(weapon.CanReload);

            // tick = shotDelay + shotTime = 2, which the magazine counts show is enough for
            // exactly one shot per Shoot call.
            var tick = context.shotDelay + context.shotTime;
            var ost = weapon.Shoot(tick, Vector3.zero, Vector3.forward);
            Assert.IsTrue(ost > 0);
            Assert.IsTrue(weapon.MagazineSize == 2);
            weapon.Shoot(tick, Vector3.zero, Vector3.forward);
            weapon.Shoot(tick, Vector3.zero, Vector3.forward);
            Assert.IsTrue(weapon.MagazineSize == 0);
            Assert.IsTrue(!weapon.HasBullets);
            Assert.IsTrue(weapon.CanReload);

            // The reload moves 3 rounds from the reserve: 5 - 3 = 2 left, magazine full.
            weapon.Reload(context.reloadTime);
            Assert.IsTrue(weapon.TotalBullets == 2);
            Assert.IsTrue(weapon.MagazineSize == 3);
            Assert.IsTrue(weapon.HasBullets);
            Assert.IsTrue(weapon.CanReload);

            weapon.Shoot(tick, Vector3.zero, Vector3.forward);
            weapon.Shoot(tick, Vector3.zero, Vector3.forward);
            weapon.Shoot(tick, Vector3.zero, Vector3.forward);
            // Firing does not change TotalBullets; only reloads draw from it.
            Assert.IsTrue(weapon.TotalBullets == 2);
            Assert.IsTrue(weapon.MagazineSize == 0);
            Assert.IsTrue(!weapon.HasBullets);
            Assert.IsTrue(weapon.CanReload);

            // This reload can move only the 2 remaining rounds, which empties the reserve; after
            // both are fired nothing is left and CanReload is false.
            weapon.Reload(context.reloadTime);

            weapon.Shoot(tick, Vector3.zero, Vector3.forward);
            weapon.Shoot(tick, Vector3.zero, Vector3.forward);
            Assert.IsTrue(weapon.TotalBullets == 0);
            Assert.IsTrue(weapon.MagazineSize == 0);
            Assert.IsTrue(!weapon.HasBullets);
            Assert.IsTrue(!weapon.CanReload);
        }
    }
}
