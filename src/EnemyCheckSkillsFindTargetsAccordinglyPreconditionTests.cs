/*
 * Walks one enemy through a sequence of state changes and expects a target-finding action only in
 * some of them. Each step keeps the earlier changes except those it undoes, so EnableTrainEntering
 * stays false from the second step on. Train entering enabled, rider status from ParentId -101,
 * and a doctor assignment each yield no action. Slot id 1, then melee or revolver as the highest
 * skill, each yield one.
 */
using GOAP;
using NUnit.Framework;

[TestFixture]
public class EnemyCheckSkillsFindTargetsAccordinglyPreconditionTests : BaseTest
{
    private Character _enemy;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        _enemy = TestHelper.CreateEnemyCharacter("Mr.Smith", 15, 10, 10, 10);
        var pathfinder = new NodesPathfinder();
        TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph(new[] { _enemy }, pathfinder);
    }

    [Test]
    public void Test()
    {
        _enemy.EnableTrainEntering = true;
        CheckNextActionResult(_enemy);

        _enemy.EnableTrainEntering = false;
        var previusParentId = _enemy.ParentId;
        _enemy.ParentId = -101;
        Assert.IsTrue(_enemy.IsRider);
        CheckNextActionResult(_enemy);

        _enemy.ParentId = previusParentId;
        Assert.IsNotTrue(_enemy.IsRider);
        _enemy.DoctorId = 1;
        CheckNextActionResult(_enemy);

        _enemy.DoctorId = -1;
        _enemy.SlotId = 1;
        CheckNextActionResult(_enemy, false);

        _enemy.SlotId = -1;
        _enemy.MeleeSkill.SkillLevel = 1;
        Assert.AreEqual(_enemy.GetHighestSkillKind(), ESkillKind.Melee);
        CheckNextActionResult(_enemy, false);

        _enemy.MeleeSkill.SkillLevel = 0;
        _enemy.RevolverSkill.SkillLevel = 2;
        Assert.AreEqual(_enemy.GetHighestSkillKind(), ESkillKind.Revolver);
        CheckNextActionResult(_enemy, false);
    }

    /// <summary>
    /// Builds a fresh precondition and checks its kind. It asserts NextAction is null when isNull
    /// is true and non-null otherwise, then releases the precondition.
    /// </summary>
    private static void CheckNextActionResult(Character character, bool isNull = true)
    {
        var precond = EnemyCheckSkillsFindTargetsAccordinglyPrecondition.Instantiate(character);
        Assert.AreEqual(precond.Kind, EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly);
        Assert.IsTrue(isNull ? precond.NextAction == null : precond.NextAction != null);
        precond.Release();
    }
}
