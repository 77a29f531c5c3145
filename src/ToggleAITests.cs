/*
 * Checks that a character's Behavior setting turns its automatic repairs off and on. The test
 * damages the character's carriage, places three fixes listed for it by FixManager on nearby grid
 * cells, and expects Idle while the character holds position, then a Fix action once Behavior is
 * Default.
 */
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class ToggleAITests : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(100, 5, 3, 3, 1);
    }

    [Test]
    public void ToggleAI()
    {
        Character character = TestHelper.CreateAllyCharacter("Joe", 30, 15, 15, 10);
        character.Behavior = ECharacterBehavior.HoldHosition;
        Train.userTrain.SpawnCharacter(character);
        var carriage = Singleton<CarriageManager>.instance.GetById(character.ParentId);
        // The test reads three fixes, so this damage must leave FixManager at least three entries
        // for the carriage, or the indexing below throws.
        carriage.AcceptDamage(carriage.BaseHp * 0.9f, false, Carriage.defaultGridOffset, null);

        var fixes = Singleton<FixManager>.instance.Entities(carriage.Id);

        var fix = fixes[0];
        fixes[0].Position = carriage.Grid[0, 1].Position;

        fixes[1].Position = carriage.Grid[0, 2].Position;

        fixes[2].Position = carriage.Grid[2, 1].Position;

        // The first fix lies within ResponseRange, so staying Idle comes from the behavior
        // setting, not from distance.
        Assert.IsTrue(Vector3.Distance(character.Position, fix.Position) <= character.ResponseRange);

        TestHelper.Update(1, true);

        Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(character, typeof(Idle)));

        character.Behavior = ECharacterBehavior.Default;
        TestHelper.Update(2, true);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasAction(character, typeof(Fix)));
    }
}
