/*
 * Spawns an ally at Grid[0,1] of carriage 1 and checks that IsDeadCondition turns from false to
 * true on the same instance after AcceptDamage deals 10000.
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class IsDeadConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }

    [Test]
    public void IsDeadCondition()
    {
        int carriageIdx = 1;
        var carriage = Train.userTrain.GetCarriage(carriageIdx);
        var character = TestHelper.CreateAllyCharacter();
        Train.userTrain.SpawnCharacter(character, carriage.Grid[0,1], carriageIdx);

        var isDead = GOAP.IsDeadCondition.Instantiate(character);

        Assert.IsTrue(!isDead.IsSatisfied);
        character.AcceptDamage(10000, true);
        Assert.IsTrue(isDead.IsSatisfied);
    }


}
