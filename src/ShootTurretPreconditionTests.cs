/*
 * Checks ShootTurretPrecondition for the cannoneer, which yields an action only after
 * ApplyDirection has turned the turret onto a static target. It loses the action when the
 * cannoneer's turret is cleared, the target or turret is disabled, ShotDelay is nonzero, or the
 * turret rotates to its reloading position after a shot. While shooting is possible, the worker's
 * RotateTurretPrecondition yields nothing.
 */
using NUnit.Framework;
using UnityEngine;
using GOAP;

[TestFixture]
public class ShootTurretPreconditionTests : BaseTest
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
	public void ShootTurretPreconditionTest() {
		var turret = _carriage.Turret;
		var weapon = turret.Weapon;
		weapon.SkillsProvider = _cannoneer;
		_worker.Turret = turret;
		var shootPrecondition = ShootTurretPrecondition.Instantiate(_cannoneer);
		Assert.IsNull(shootPrecondition.NextAction);
		var targetVector = turret.Position + turret.ResponseRange * 0.1f * (Quaternion.Euler(0.0f, 90.0f, 0.0f) * turret.Direction);
		turret.SetStaticTarget(targetVector);
		turret.Update(0.01f);
		// Before ApplyDirection, a set target alone gives no shooting action.
		Assert.IsNull(shootPrecondition.NextAction);
		turret.ApplyDirection(1.0f);
		turret.Update(0.01f);
		Assert.IsNotNull(shootPrecondition.NextAction);
		var rotatePrecondition = RotateTurretPrecondition.Instantiate(_worker);
		Assert.IsNull(rotatePrecondition.NextAction);
		_cannoneer.Turret = null;
		Assert.IsNull(shootPrecondition.NextAction);
		_cannoneer.Turret = turret;
		Assert.IsNotNull(shootPrecondition.NextAction);
		turret.ActualTarget.Enabled = false;
		Assert.IsNull(shootPrecondition.NextAction);
		turret.ActualTarget.Enabled = true;
		Assert.IsNotNull(shootPrecondition.NextAction);
		turret.Enabled = false;
		Assert.IsNull(shootPrecondition.NextAction);
		turret.Enabled = true;
		Assert.IsNotNull(shootPrecondition.NextAction);
		Assert.IsNull(rotatePrecondition.NextAction);
		weapon.ShotDelay = 1.0f;
		Assert.IsNull(shootPrecondition.NextAction);
		weapon.ShotDelay = 0.0f;
		Assert.IsNotNull(shootPrecondition.NextAction);
		weapon.Shoot(1.0f, Vector3.forward * 10.0f, Vector3.forward, 0, null);
		turret.RotateToReloadingPosition = true;
		turret.Update(0.01f);
		Assert.IsNull(shootPrecondition.NextAction);
		turret.RotateToReloadingPosition = false;
		// After reloading, the target is set again and ShotDelay is cleared before the update, so
		// the final read sees shooting restored.
		turret.ActualTarget.Enabled = true;
		weapon.Reload(10.0f);
		turret.SetStaticTarget(targetVector);
		weapon.ShotDelay = 0.0f;
		turret.Update(0.01f);
		Assert.IsNotNull(shootPrecondition.NextAction);
	}
}
