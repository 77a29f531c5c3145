/*
 * Checks that the hide precondition gives an action only once an enemy's morale has dropped and a
 * slot is set.
 */
using NUnit.Framework;

[TestFixture]
public class EnemyHidePreconditionTests : BaseTest
{
    private Character _enemy;
    private Train _train;

    [SetUp]
    public override void SetupTest()
    {
        IsInitGame = false;

        base.SetupTest();

        TestHelper.CreateTrain();
        _train = Train.userTrain;

        _enemy = TestHelper.CreateEnemyCharacter("Juan", 15, 10, 10, 10);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();

        if (_train != null) _train.Destroy();
        Train.userTrain = null;
    }

    [Test]
    public void Test()
    {
        Assert.IsTrue(_enemy.BaseMorale > 0);
        // A new enemy starts at half its BaseMorale.
        Assert.IsTrue(UnityEngine.Mathf.Approximately(_enemy.BaseMorale * 0.5f, _enemy.Morale));

        // The same precondition object answers differently after morale changes, so NextAction
        // reads the current state: at full morale it is null, and at 0.3 of BaseMorale with SlotId
        // 1 it yields an action.
        var precondition = GOAP.EnemyHidePrecondition.Instantiate(_enemy); 
        _enemy.Morale = _enemy.BaseMorale;
        Assert.IsNull(precondition.NextAction);

        _enemy.Morale = _enemy.BaseMorale * 0.6f * 0.5f;
        _enemy.SlotId = 1;

        Assert.IsNotNull(precondition.NextAction);
    }
}
