/*
 * Builds a user train before each test and destroys it afterwards, resetting the static
 * Train.userTrain to null.
 */
using NUnit.Framework;

[TestFixture]
public class CoverAreaPreconditionTests : BaseTest
{
    private Train _train;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        TestHelper.CreateTrain(100, 5, 3, 3, 1);
        _train = Train.userTrain;
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
        _train.Destroy();
        Train.userTrain = null;
    }

    [Test]
    public void Test()
    {
    }
}
