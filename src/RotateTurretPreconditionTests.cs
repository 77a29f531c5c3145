/*
 * Checks RotateTurretPrecondition for the worker assigned to the turret. It yields an action once
 * a static target off the turret's facing is set and the turret updated. It loses it when the
 * worker is unassigned, the target or turret is disabled, the turret rotates to its reloading
 * position, or ApplyDirection has run. The cannoneer, set as the weapon's SkillsProvider, never
 * gets one.
 */
using NUnit.Framework;
using UnityEngine;
using GOAP;

[TestFixture]
public class RotateTurretPreconditionTests : BaseTest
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
	public void RotateTurretPreconditionTest() {
		var turret = _carriage.Turret;
		var weapon = turret.Weapon;
		weapon.SkillsProvider = _cannoneer;
		_worker.Turret = turret;
		var rotatePrecondition = RotateTurretPrecondition.Instantiate(_worker);
		Assert.IsNull(rotatePrecondition.NextAction);
		// The target is one tenth of ResponseRange from the turret, along its facing rotated 90
		// degrees about the vertical axis, so it lies off the current direction.
		var targetVector = turret.Position + turret.ResponseRange * 0.1f * (Quaternion.Euler(0.0f, 90.0f, 0.0f) * turret.Direction);
		turret.SetStaticTarget(targetVector);
		turret.Update(0.01f);
		Assert.IsNotNull(rotatePrecondition.NextAction);
		var rotatePreconditionCannoneer = RotateTurretPrecondition.Instantiate(_cannoneer);
		Assert.IsNull(rotatePreconditionCannoneer.NextAction);
		_worker.Turret = null;
		Assert.IsNull(rotatePrecondition.NextAction);
		_worker.Turret = turret;
		Assert.IsNotNull(rotatePrecondition.NextAction);
		turret.ActualTarget.Enabled = false;
		Assert.IsNull(rotatePrecondition.NextAction);
		turret.ActualTarget.Enabled = true;
		Assert.IsNotNull(rotatePrecondition.NextAction);
		turret.Enabled = false;
		Assert.IsNull(rotatePrecondition.NextAction);
		turret.Enabled = true;
		Assert.IsNotNull(rotatePrecondition.NextAction);
		Assert.IsNull(rotatePreconditionCannoneer.NextAction);
		weapon.Shoot(1.0f, Vector3.forward * 10.0f, Vector3.forward, 0, null);
		turret.RotateToReloadingPosition = true;
		turret.Update(0.01f);
		Assert.IsNull(rotatePrecondition.NextAction);
		turret.RotateToReloadingPosition = false;
		turret.Weapon.Reload(10.0f);
		turret.Update(0.01f);
		Assert.IsNotNull(rotatePrecondition.NextAction);
		turret.ApplyDirection(1.0f);
		Assert.IsNull(rotatePrecondition.NextAction);
	}
}
