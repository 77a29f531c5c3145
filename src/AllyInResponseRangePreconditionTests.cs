/*
 * Fixture setup that builds a user train and two identical enemy characters, registering both with
 * the character manager; teardown destroys the train and clears the static Train.userTrain so the
 * next fixture starts without one.
 */
using NUnit.Framework;

[TestFixture]
public class AllyInResponseRangePreconditionTests : BaseTest
{
    private Character _enemy1;
    private Character _enemy2;
    private Train _train;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        TestHelper.CreateTrain(100, 5, 3, 3, 1);
        _train = Train.userTrain;
        _enemy1 = TestHelper.CreateEnemyCharacter("Enemy1", 15, 10, 10, 10);
        Singleton<CharacterManager>.instance.Add(_enemy1);

        _enemy2 = TestHelper.CreateEnemyCharacter("Enemy2", 15, 10, 10, 10);
        Singleton<CharacterManager>.instance.Add(_enemy2);
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
        _train.Destroy();
        Train.userTrain = null;
    }
}
