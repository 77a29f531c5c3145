/*
 * Checks when the enemy patrol precondition gives an action and how it sets FlipPatrolDirection
 * from the carriage the enemy spawns in. Each spawn test puts the enemy at cell [1,1] of one
 * carriage of the train built in SetupTest, instantiates the precondition and reads NextAction.
 * The head carriage sets the flag to true. The middle and tail carriages leave it false whatever
 * it was before. A train with one carriage, or an enemy with train entering disabled, gives no
 * action.
 */
using JetBrains.Annotations;
using NUnit.Framework;

[TestFixture]
public class EnemyPatrolPreconditionTests : BaseTest
{
    private Character _enemy;
    private Train _train;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
        _train = Train.userTrain;

        _enemy = TestHelper.CreateEnemyCharacter("1", 15, 10, 10, 10);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
        // Destroyed after the base teardown, and the static reference cleared for the next
        // SetupTest.
        _train.Destroy();
        Train.userTrain = null;
    }

    [Test, UsedImplicitly]
    public void SpawnTestCenter()
    {
        Carriage carriage = Train.userTrain.GetCarriage(1);
        Cell cell = carriage.Grid[1, 1];
        _train.SpawnCharacter(_enemy, cell, 1);

        Assert.IsNotTrue(_enemy.FlipPatrolDirection);

        GOAP.EnemyPatrolPrecondition precondition = GOAP.EnemyPatrolPrecondition.Instantiate(_enemy);
        Assert.IsNotNull(precondition.NextAction);
        Assert.IsNotTrue(_enemy.FlipPatrolDirection);

        // Even when preset to true, the flag ends false once a fresh precondition is made for a
        // middle carriage.
        _enemy.FlipPatrolDirection = true;

        precondition = GOAP.EnemyPatrolPrecondition.Instantiate(_enemy);
        Assert.IsNotNull(precondition.NextAction);
        Assert.IsNotTrue(_enemy.FlipPatrolDirection);
    }

    [Test, UsedImplicitly]
    public void SpawnTestHead()
    {
        Carriage carriage = Train.userTrain.GetCarriage(0);
        Cell cell = carriage.Grid[1, 1];
        _train.SpawnCharacter(_enemy, cell, 0);

        Assert.IsNotTrue(_enemy.FlipPatrolDirection);

        GOAP.EnemyPatrolPrecondition precondition = GOAP.EnemyPatrolPrecondition.Instantiate(_enemy);
        Assert.IsNotNull(precondition.NextAction);
        // Spawning in carriage 0 is the one case where the precondition turns the flag on.
        Assert.IsTrue(_enemy.FlipPatrolDirection);
    }

    [Test, UsedImplicitly]
    public void SpawnTestTail()
    {
        Carriage carriage = Train.userTrain.GetCarriage(Train.userTrain.CarriagesCount - 1);
        Cell cell = carriage.Grid[1, 1];
        _train.SpawnCharacter(_enemy, cell, Train.userTrain.CarriagesCount - 1);
        // Set before instantiating; in the tail carriage the precondition resets it to false.
        _enemy.FlipPatrolDirection = true;

        GOAP.EnemyPatrolPrecondition precondition = GOAP.EnemyPatrolPrecondition.Instantiate(_enemy);
        Assert.IsNotNull(precondition.NextAction);
        Assert.IsNotTrue(_enemy.FlipPatrolDirection);

        _enemy.FlipPatrolDirection = false;

        precondition = GOAP.EnemyPatrolPrecondition.Instantiate(_enemy);
        Assert.IsNotNull(precondition.NextAction);
        Assert.IsNotTrue(_enemy.FlipPatrolDirection);
    }

    [UsedImplicitly]
    [Test]
    public void OnlyOneCarriageTest()
    {
        // Two carriages are detached from the tail before the enemy spawns in carriage 0.
        Train.userTrain.DetachCarriage(Train.userTrain.CarriagesCount - 1);
        Train.userTrain.DetachCarriage(Train.userTrain.CarriagesCount - 1);

        Carriage carriage = Train.userTrain.GetCarriage(0);
        Cell cell = carriage.Grid[1, 1];
        _train.SpawnCharacter(_enemy, cell, 0);
        GOAP.EnemyPatrolPrecondition precondition = GOAP.EnemyPatrolPrecondition.Instantiate(_enemy);
        Assert.IsNull(precondition.NextAction);
    }

    [UsedImplicitly]
    [Test]
    public void TrainEnteringStateTest()
    {
        // The enemy is never spawned here; with EnableTrainEntering false the precondition gives
        // no action.
        _enemy.EnableTrainEntering = false;
        GOAP.EnemyPatrolPrecondition precondition = GOAP.EnemyPatrolPrecondition.Instantiate(_enemy);
        Assert.IsNull(precondition.NextAction);
    }
}
