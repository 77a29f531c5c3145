/*
 * Tests the enemy enter-carriage precondition around a carriage spawn point. TestFirstPart finds
 * the spawn point of carriage 0 nearest to (0, 0, 30). It expects no action with the enemy 30
 * units short along z and an action 1 unit past the point. It returns the precondition so each
 * test can keep reading NextAction as the state changes.
 */
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class EnemyEnterCarriagePreconditionTests : BaseTest
{
    private Character _enemy;
    private Train _train;

    [SetUp]
    public override void SetupTest()
    {
        IsInitGame = false;
        base.SetupTest();

        TestHelper.CreateTrain(100, 5, 3, 3, 1);
        _train = Train.userTrain;
        _enemy = TestHelper.CreateEnemyCharacter("Mr.Smith", 15, 10, 10, 10);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();

        // Destroy is skipped when no train was assigned; userTrain is cleared either way.
        if (_train != null)
        {
            _train.Destroy();
        }

        Train.userTrain = null;
    }

    [Test]
    public void Test()
    {
        Cell cell;
        var precond = TestFirstPart(_enemy, _train, out cell);

        _train.SpawnCharacter(_enemy, null, -1);
        Assert.IsNull(precond.NextAction);
    }

    [Test]
    public void WithMoraleTest()
    {
        Cell cell;
        var precond = TestFirstPart(_enemy, _train, out cell);

        _enemy.EnableTrainEntering = false;
        Assert.IsNull(precond.NextAction);

        // 1.8 * 0.5 gives 0.9, so morale becomes 90% of base, e.g. 90 for a base of 100. Together
        // with a revolver primary skill and slot id 1, this brings the action back even though
        // train entering is off.
        _enemy.Morale = _enemy.BaseMorale * 1.8f * 0.5f;
        _enemy.SetPrimarySkillKindUnitTest(ESkillKind.Revolver);
        _enemy.SlotId = 1;
        Assert.IsNotNull(precond.NextAction);
    }

    private static EnemyEnterCarriagePrecondition TestFirstPart(Character enemy, Train train, out Cell spawnPointCell)
    {
        var carriage = train.GetCarriage(0);
        // Starting at float.MaxValue means any spawn point is closer. The value is passed by ref,
        // so the search can update it.
        var dist = float.MaxValue;
        spawnPointCell = carriage.Grid.FindNearestSpawnPointForEnemy(new Vector3(0, 0, 30), ref dist);
        Assert.IsNotNull(spawnPointCell);

        enemy.Position = spawnPointCell.Position - new Vector3(0, 0, 30);
        var precond = EnemyEnterCarriagePrecondition.Instantiate(enemy);
        Assert.AreEqual(precond.Kind, EPreconditionKind.EnemyEnterCarriage);
        Assert.IsNull(precond.NextAction);

        enemy.Position = spawnPointCell.Position + new Vector3(0, 0, 1);
        Assert.IsNotNull(precond.NextAction);

        return precond;
    }
}
