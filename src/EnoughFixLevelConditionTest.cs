/*
 * Checks EnoughFixLevelCondition on carriage 0. It is true right after setup and false once the
 * carriage takes damage equal to the character's MaxFixHpCoefficient times the carriage's BaseHp.
 */
using GOAP;
using NUnit.Framework;
[TestFixture]
public class EnoughFixLevelConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }

    [Test]
    public void EnoughFixLevelCondition()
    {
        var carriage = Train.userTrain.GetCarriage(0);
        var character = TestHelper.CreateAllyCharacter();
        Train.userTrain.SpawnCharacter(character);
        var enoughFixLevel = GOAP.EnoughFixLevelCondition.Instantiate(character, carriage);
        Assert.IsTrue(enoughFixLevel.IsSatisfied);
        carriage.AcceptDamage(character.FixSkill.MaxFixHpCoefficient * carriage.BaseHp, false, carriage.Grid[0, 0].Position);
        Assert.IsTrue(!enoughFixLevel.IsSatisfied);
    }
  

}
