/*
 * Checks when ReloadTurretPrecondition gives the worker an action. It does so only after the
 * turret has fired, only while the worker is assigned to an enabled turret, and no longer once
 * Reload returns a positive amount. The cannoneer, set as the weapon's SkillsProvider, never gets
 * one.
 */
using NUnit.Framework;
using UnityEngine;
using GOAP;

[TestFixture]
public class ReloadTurretPreconditionTests : BaseTest
{
	private Character _worker;
	private Character _cannoneer;
	private Carriage _carriage;

	[SetUp]
	public override void SetupTest() {
		base.SetupTest();
		Turret turret;
		TurretTests.CreateTrainWithTurretAndCharacters(out _carriage, out turret, out _worker, out _cannoneer);
	}

	[Test]
	public void ReloadTurretPreconditionTest() {
		var turret = _carriage.Turret;
		var weapon = turret.Weapon;
		weapon.SkillsProvider = _cannoneer;
		_worker.Turret = turret;
		var reloadPrecondition = ReloadTurretPrecondition.Instantiate(_worker);
		Assert.IsNull(reloadPrecondition.NextAction);
		var reloadPreconditionCannoneer = ReloadTurretPrecondition.Instantiate(_cannoneer);
		Assert.IsNull(reloadPreconditionCannoneer.NextAction);
		// One shot creates the reload need. The instances are not re-created, so each later read
		// follows the changed state.
		weapon.Shoot(1.0f, Vector3.forward * 10.0f, Vector3.forward, 0, null);
		_worker.Turret = null;
		Assert.IsNull(reloadPrecondition.NextAction);
		_worker.Turret = turret;
		Assert.IsNotNull(reloadPrecondition.NextAction);
		Assert.IsNull(reloadPreconditionCannoneer.NextAction);
		turret.Enabled = false;
		Assert.IsNull(reloadPrecondition.NextAction);
		turret.Enabled = true;
		Assert.IsNotNull(reloadPrecondition.NextAction);
		Assert.IsTrue(weapon.Reload(100.0f) > 0);
		Assert.IsNull(reloadPrecondition.NextAction);
	}
}
