/*
 * Tests FixPointCondition on a fix point spawned at the position of Grid[1,1] in carriage 0. It is
 * false in the initial state and true once PrimaryState is Disabled. It is also true when the
 * state is Enabled again but Hp is 0, so either change alone satisfies it.
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class FixPointConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }

    [Test]
    public void FixPointCondition()
    {
        var carriage = Train.userTrain.GetCarriage(0);
        var grid = carriage.Grid[1, 1];
        var carriagePosition = grid.Position;
        var fixPoint = carriage.SpawnFixPoint(carriagePosition, null);
        var fixPointValidCondition = GOAP.FixPointCondition.Instantiate(fixPoint);

        Assert.IsTrue(!fixPointValidCondition.IsSatisfied);
        fixPoint.PrimaryState = BaseState.Factory.Disabled;
        Assert.IsTrue(fixPointValidCondition.IsSatisfied);
        fixPoint.PrimaryState = BaseState.Factory.Enabled;
        fixPoint.Hp = 0;
        Assert.IsTrue(fixPointValidCondition.IsSatisfied);
    }

}
