/*
 * Checks FireAroundCondition for an ally at Grid[1,1] of carriage 0. It is false with no fire,
 * then true on the same instance after a small fire is spawned at the position of the adjacent
 * cell Grid[1,0].
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class FireAroundConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }

    [Test]
    public void FireAroundCondition()
    {
        var carriage = Train.userTrain.GetCarriage(0);
        var character = TestHelper.CreateAllyCharacter();
        var carriageCell = carriage.Grid[1, 1];
        Train.userTrain.SpawnCharacter(character, carriageCell, 0);

        var fireAroundCondition = GOAP.FireAroundCondition.Instantiate(character);
        Assert.IsTrue(!fireAroundCondition.IsSatisfied);

        carriage.SpawnFire(carriage.Grid[1, 0].Position, FireType.Small);
        Assert.IsTrue(fireAroundCondition.IsSatisfied);
    }

}
