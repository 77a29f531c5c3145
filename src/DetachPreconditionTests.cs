/*
 * Checks when an enemy standing in carriage 1 gets a detach action, building a fresh precondition
 * for the same enemy after each change to train speed or joint occupancy. Speed 10 yields an
 * action and speed 0 yields none. With speed back at 10 and an ally on joint 0's tail slot, there
 * is again no action.
 */
using GOAP;
using NUnit.Framework;

[TestFixture]
public class DetachPreconditionTests : BaseTest
{
    private Character _character;
    private Character _enemy;
    private Train _train;
    private Carriage _carriage;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        TestHelper.CreateTrain(200, 3, 7, 3, 1);
        _train = Train.userTrain;
        _character = TestHelper.CreateAllyCharacter("1", 30, 15, 15, 10, false);
        _enemy = TestHelper.CreateEnemyCharacter("1", 15, 10, 10, 10);
        _carriage = Train.userTrain.GetCarriage(1);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
        _train.Destroy();
        Train.userTrain = null;
    }

    [Test]
    public void EnemyDetachPreconditionTest()
    {
        Cell cell = _carriage.Grid[1, 1];
        _train.SpawnCharacter(_enemy, cell, 1);

        // first check when train is moving
        Train.userTrain.SetInstantaneousSpeed(10);
        // Instantiate is called again after each speed change, so every assertion reads a new
        // precondition built for the current train state.
        var detachPrecond = EnemyDetachPrecondition.Instantiate(_enemy);
        Assert.IsNotNull(detachPrecond.NextAction);

        // second check when train is NOT moving
        Train.userTrain.SetInstantaneousSpeed(0);
        detachPrecond = EnemyDetachPrecondition.Instantiate(_enemy);
        Assert.IsNull(detachPrecond.NextAction);

        // third check when train is moving AND ally stay on train joint slot
        Train.userTrain.SetInstantaneousSpeed(10);
        CarriageJoint carriageJoint = Train.userTrain.GetJoint(0);
        Cell jointCell = carriageJoint.TailSlot.cell;
        // The ally is spawned with index 1 on the joint cell, and the assertion confirms the cell
        // reports the ally as its occupant before the precondition is rebuilt.
        _train.SpawnCharacter(_character, jointCell, 1);
        Assert.IsTrue(jointCell.IsOccupied(_character));
        detachPrecond = EnemyDetachPrecondition.Instantiate(_enemy);
        Assert.IsNull(detachPrecond.NextAction);
    }
}
