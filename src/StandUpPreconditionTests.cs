/*
 * Tests StandUpPrecondition. The tests expect a NextAction only once a sitting character is on a
 * carriage and a live enemy has been spawned there. Standing characters, missing, dead or
 * off-train enemies all give null. Each test builds a fresh train in SetupTest, and TearDown
 * destroys it.
 */
using NUnit.Framework;
using UnityEngine;
using GOAP;


[TestFixture]
public class StandUpPreconditionTests : BaseTest
{
    private Character _character;
    private Character _enemy;
    private Train _train;
    private Carriage _carriage;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7, 3);
        _train = Train.userTrain;
        _character = TestHelper.CreateAllyCharacter("1", 30, 15, 15, 10, false);
        _enemy = TestHelper.CreateEnemyCharacter("1", 15, 10, 10, 10);
        _carriage = Train.userTrain.GetCarriage(1);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
        // Clearing the static userTrain keeps later code from reaching the destroyed train.
        _train.Destroy();
        Train.userTrain = null;
    }

    [Test]
    public void EnemyStatesTest()
    {
        // No enemy, an enemy killed after the precondition is created, and an enemy not on the
        // train each give a null action.
        StandUpPrecondition state = StandUpPrecondition.Instantiate(_character, null);
        Assert.IsNull(state.NextAction);

        Character deadChar = TestHelper.CreateEnemyCharacter("dead", 15, 10, 10, 10);
        state = StandUpPrecondition.Instantiate(_character, deadChar);
        deadChar.Kill();
        Assert.IsNull(state.NextAction);

        state = StandUpPrecondition.Instantiate(_character, _enemy);
        Assert.IsNull(state.NextAction);
    }

    [Test]
    public void EnemyInsideTest()
    {
        _character.Pose = ETacticalPointSlotPose.Stand;
        StandUpPrecondition state = StandUpPrecondition.Instantiate(_character, _enemy);

        // The pose changes after Instantiate. NextAction is read later, so it sees Sit.
        _character.Pose = ETacticalPointSlotPose.Sit;
        Cell cell = _carriage.Grid[0, 0];
        _train.SpawnCharacter(_character, cell, _carriage.Id);
        var attachedCell = _carriage.Grid[1, 1];
        // The character is spawned in cell [0,0] but placed on the centre of [1,1], the cell the
        // enemy takes below.
        _character.Position = attachedCell.Position;


        // A ParentId of -1 means the enemy is on no carriage yet.
        Assert.AreEqual(_enemy.ParentId, -1);
        Assert.IsNull(state.NextAction);

        var enemyCell = _carriage.Grid[1, 1];
        _train.SpawnCharacter(_enemy, enemyCell, 1);

        Assert.IsNotNull(state.NextAction);

    }

    [Test]
    public void ChraracterStatesTest()
    {
        var cell = _carriage.Grid[1, 1];
        _train.SpawnCharacter(_enemy, cell, 1);

        _character.Pose = ETacticalPointSlotPose.Stand;

        StandUpPrecondition state = StandUpPrecondition.Instantiate(_character, _enemy);


        // A standing character gets null even with the enemy aboard.
        Assert.IsNull(state.NextAction);

        _character.Pose = ETacticalPointSlotPose.Sit;
        cell = _carriage.Grid[0, 0];
        _train.SpawnCharacter(_character, cell, _carriage.Id);
        var attachedCell = _carriage.Grid[1, 1];
        _character.Position = attachedCell.Position;

        Assert.IsNotNull(state.NextAction);
    }



}
