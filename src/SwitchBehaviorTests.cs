/*
 * Checks SwitchBehaviorCondition for a character spawned at Grid[0,0] of carriage 2. It is
 * unsatisfied after Behavior is set to Default and satisfied on the same instance once Behavior
 * becomes TurretSupport.
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class SwitchBehaviorTests : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }

    [Test]
    public void SwitchBehaviorCondition()
    {
        var firstCharacter = TestHelper.CreateAllyCharacter("char1");
        var train = Train.userTrain;
        var carriageIndex = 2;
        var carriage = train.GetCarriage(carriageIndex);
        var cell = carriage.Grid[0, 0];
        train.SpawnCharacter(firstCharacter, cell, carriageIndex);
        // The test expects Behavior and LastBehavior to match after this assignment, which gives
        // the false starting point.
        firstCharacter.Behavior = ECharacterBehavior.Default;
        var switchBehaviorCondition = GOAP.SwitchBehaviorCondition.Instantiate(firstCharacter);
        Assert.IsTrue(!switchBehaviorCondition.IsSatisfied);
        firstCharacter.Behavior = ECharacterBehavior.TurretSupport;
        Assert.IsTrue(switchBehaviorCondition.IsSatisfied);
    }

}
