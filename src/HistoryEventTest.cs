/*
 * Placeholder fixture in the `HighVelocityTest` category whose only test is empty.
 */
using NUnit.Framework;

[TestFixture(Category="HighVelocityTest")]
public class HistoryEventTest: BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
     }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
    }

    [Test]
    public void BaseTest()
    {
    }
}
