/*
 * Tests the enemy attack-and-move precondition by placing the enemy 30 units back along z from a
 * carriage cell and reading NextAction on one precondition object as the enemy's state changes.
 * InCarriageTest expects an action while the enemy is outside the train and none once it is
 * spawned aboard. DistanceTest expects none once the enemy is only 0.1 units from the spawn cell.
 */
using GOAP;
using UnityEngine;
using NUnit.Framework;

[TestFixture]
public class EnemyAttackAndMovePreconditionTests : BaseTest
{
    private Character _enemy;
    private Train _train;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        TestHelper.CreateTrain(100, 5, 3, 3, 1);
        _train = Train.userTrain;
        _enemy = TestHelper.CreateEnemyCharacter("Mr.Smith", 15, 10, 10, 10);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
        _train.Destroy();
        Train.userTrain = null;
    }

    [Test]
    public void InCarriageTest()
    {
        var carriage = _train.GetCarriage(0);
        var cell = carriage.Grid.GetRandomEmtpyCell(alsoCheckTheseFlags: ECellType.Empty);

        _enemy.Position = cell.Position - new Vector3(0, 0, 30);
        var precond = EnemyAttackAndMovePrecondition.Instantiate(_enemy);
        Assert.AreEqual(precond.Kind, EPreconditionKind.EnemyAttackAndMove);
        Assert.IsNotNull(precond.NextAction);

        // NextAction is re-read from the same instance, so its result follows the enemy's current
        // state rather than its state at Instantiate.
        _train.SpawnCharacter(_enemy, null, -1);
        Assert.IsNull(precond.NextAction);
    }

    [Test]
    public void DistanceTest()
    {
        var carriage = _train.GetCarriage(0);
        var cell = carriage.Grid.GetSpawnCell(true);

        _enemy.Position = cell.Position - new Vector3(0, 0, 30);
        var precond = EnemyAttackAndMovePrecondition.Instantiate(_enemy);
        Assert.AreEqual(precond.Kind, EPreconditionKind.EnemyAttackAndMove);
        Assert.IsNotNull(precond.NextAction);

        _enemy.Position = cell.Position - new Vector3(0, 0, 0.1f);
        // Moving the enemy to 0.1 units from the cell is enough to drop the action, and the
        // precondition is not rebuilt for this check.
        Assert.IsNull(precond.NextAction);
    }
}
