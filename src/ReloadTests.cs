/*
 * Checks that emptied weapons refill, both through a direct Character.Reload call and through the
 * planner's wait on a shot-delay precondition, and that a turret reload runs over time, sets the
 * operator's state and turns the operator. SetUp builds a user train and spawns one ally. Each
 * weapon check empties a magazine by firing until it reads zero, then gives one 10 second step to
 * refill it.
 */
using GOAP;
using NUnit.Framework;
using UnityEngine;
using StateFactory = BaseState.Factory;

[TestFixture]
public class ReloadTests : BaseTest
{
    private Character _character;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(800);
        _character = TestHelper.CreateAllyCharacter("Allegro", 30, 15, 15, 10);
        Train.userTrain.SpawnCharacter(_character);
    }

    [Test]
    public void ManualReloadTest()
    {
        Reload(_character, EWeapon.MeleeWeapon, 10);
        Reload(_character, EWeapon.PrimaryWeapon, 10);
    }

    private void Reload(Character character, EWeapon weaponID, float dt, bool goap = false)
    {
        var weapon = _character.GetWeaponByType(weaponID);
        Assert.IsNotNull(weapon);
        // The weapon must start full so the refill can be measured against BaseMagazineSize.
        Assert.AreEqual(weapon.MagazineSize, weapon.BaseMagazineSize);

        //Shoot with all bullets in weapon
        do
        {
            weapon.Shoot(10, Vector3.zero, Vector3.zero, 0, null);
            // Pushing ShotDelay back by 10 after each shot keeps the delay from the previous shot
            // from holding up the next Shoot call in the loop.
            weapon.ShotDelay -= 10;
        } while (weapon.MagazineSize > 0);

        Assert.AreEqual(weapon.MagazineSize, 0);

        // A 10 second step must be long enough to refill the magazine in one call; with goap the
        // planner's wait for the empty weapon (the shot-delay precondition's action) reloads it.
        if (goap)
            ShotDelayPrecondition.Instantiate(character, weaponID).NextAction.Run(dt);
        else
            character.Reload(dt, weaponID);

        // The refill must restore exactly the base size, not merely some rounds.
        Assert.AreEqual(weapon.MagazineSize, weapon.BaseMagazineSize);
    }

    [Test]
    public void GOAPReloadTest()
    {
        Reload(_character, EWeapon.MeleeWeapon, 10, true);
        Reload(_character, EWeapon.PrimaryWeapon, 10, true);
    }

    [Test]
    public void TurretReloadTest()
    {

        Carriage carriage;
        Turret turret;
        Character enemy;
        Character character;

        // The out order here stores the third slot as enemy and the fourth as character, the
        // reverse of the names used in the other turret tests.
        TurretTests.CreateTrainWithTurretAndCharacters(out carriage, out turret, out enemy, out character);

        var weapon = turret.Weapon;
        // The skills provider is the fourth-slot character, not the one that runs the reload
        // below.
        weapon.SkillsProvider = character;

        // One shot spends ammunition so there is something to reload.
        weapon.Shoot(1, Vector3.forward * 10, Vector3.forward, 0, null);

        var reload = ReloadTurret.Instantiate(enemy, weapon);

        Assert.IsNotNull(reload);

        // The asserts treat ReloadTime / BaseReloadTime as a fraction that must rise during the
        // 0.1 step yet stay below 1: the reload has started but not finished.
        float baseReloadTime = weapon.ReloadTime / turret.Weapon.BaseReloadTime;
        float dt = 0.1f;

        float remain = reload.Run(dt);

        float newReloadTime = weapon.ReloadTime / turret.Weapon.BaseReloadTime;

        Assert.IsTrue(baseReloadTime < newReloadTime && newReloadTime < 1f);

        Assert.IsTrue(remain <= 0);

        // While reloading, the operator's PrimaryState equals the weapon's reload state and the
        // other character's does not.
        Assert.AreEqual(enemy.PrimaryState, weapon.ReloadState);

        Assert.AreNotEqual(character.PrimaryState, weapon.ReloadState);

        CheckReloadDirection(turret, enemy);

        dt = 100f;

        // A 100 second step is expected to finish: ReloadTime falls back to about zero, leftover
        // time is returned and the operator is Idle again.
        remain = reload.Run(dt);

        Assert.IsTrue(Mathf.Approximately(weapon.ReloadTime, 0f));
        Assert.IsTrue(remain > 0);
        Assert.AreEqual(enemy.PrimaryState, StateFactory.Idle);
    }

    private static void CheckReloadDirection(Turret turret, Character character)
    {
        var weapon = turret.Weapon;
        Vector3 expectedDirection = Vector3.zero;

        // Cannon and howitzer operators must face sideways: (-z, y, x) turns the
        // character-to-turret axis 90 degrees about the vertical, e.g. (0, 0, 1) becomes (-1, 0,
        // 0). Gatling operators face the turret. Any other type leaves the expectation at zero, so
        // the assert then needs a zero direction.
        switch (weapon.WeaponType)
        {
            case EWeaponType.CannonTurret:
            case EWeaponType.HowitzerTurret:
                var axis = (turret.Position - character.Position).normalized;
                expectedDirection = new Vector3(-axis.z, axis.y, axis.x);
                break;
            case EWeaponType.GatlingTurret:
                expectedDirection = (turret.Position - character.Position).normalized;
                break;
        }

        Assert.IsTrue(Mathf.Approximately((character.Direction - expectedDirection).magnitude, 0f));
    }
}
