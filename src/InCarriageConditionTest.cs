/*
 * Checks that InCarriageCondition is false for a character not yet spawned and becomes true on the
 * same instance after SpawnCharacter puts it on the train.
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class InCarriageConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }

    [Test]
    public void InCarriageCondition()
    {
        var firstChar = TestHelper.CreateAllyCharacter();
        var circleCarriageCondition = GOAP.InCarriageCondition.Instantiate(firstChar);
        Assert.IsTrue(!circleCarriageCondition.IsSatisfied);
        Train.userTrain.SpawnCharacter(firstChar);
        Assert.IsTrue(circleCarriageCondition.IsSatisfied);
    }


}
