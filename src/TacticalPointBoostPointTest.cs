/*
 * NUnit tests for boost-point tactical points. They cover creation through the factory from an
 * inline context and from the stored context at BoostPointPath, including when the extension
 * holder has to be resolved from its URI. They check the boost lifecycle: attaching a keeper
 * activates the point, and enemies near it gain or lose the booster on each point update. They
 * also check planner-driven behaviour, where enemies switch between the EnemyWorkInBoostPoint and
 * EnemyCheckSkillsFindTargetsAccordingly preconditions as other enemies appear, die or the point
 * is destroyed. The behaviour tests build their world through
 * TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph, with the boost point
 * context substituted on node 1.
 */
using System.Collections.Generic;
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture(TestName = "TacticalPointBoostPointTest")]
public class TacticalPointBoostPointTest : BaseTest
{
    /// <summary>
    /// Stored boost point context, shared by the prefab creation tests and by
    /// SetUpBoostPointCharacterBehaviourTest, which substitutes it into the test graph.
    /// </summary>
    private const string BoostPointPath = "Database/System/TacticalPoints/Model/UnitTestContexts/BoostPointContextUnitTest";

    public TacticalPointBoostPointTest() { }

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
    }

    [Test]
    public void CreationByFactoryTest()
    {
        // The expected position and angle are written into the single slot below, so the basic
        // creation checks can compare the created slot against them.
        Vector3 expectedPostion = new Vector3(-1, 0, 1);
        float expectedAngle = 10;

        // An empty boost extension context; CheckBoostPointCreation expects the factory to turn it
        // into a BoostPointExtensionLogic and report kind BoostPoint.
        var expectedExt = new BoostPointExtensionContext();
        var expectedTacticalPointContext = new TacticalPointContext
        {
            side = ESide.Enemy,
            hp = 100,
            enabled = true,
            destructible = false,
            fixable = false,
            slots = new[]
            {
                new SlotContext
                {
                    // Prefab and attachment node are left null, so only the model is built and no
                    // scene objects are needed.
                    characterPrefab = null,
                    attachmentNodeTransform = null,
                    attackSector = 210,
                    position = expectedPostion,
                    angle = expectedAngle,
                },
            },
            ExtensionContext = expectedExt,
        };

        // The generic slot and field checks run first, then the boost-specific ones on the same
        // point and context.
        var tacticalPoint = TacticalPoint.Factory.Instance.CreateModel(expectedTacticalPointContext);
        TacticalPointBasicTest.CheckCorrectCreation(tacticalPoint, expectedTacticalPointContext);
        CheckBoostPointCreation(tacticalPoint, expectedTacticalPointContext);
    }

    /// <summary>
    /// Public and static so other fixtures can reuse it. It asserts that the model's logic
    /// extension is a BoostPointExtensionLogic, that it is operable, and that the point is
    /// destructible and of kind BoostPoint. It then loads the view from the context's extension and
    /// requires a BoostPointExtensionView that is not yet initialised, so loading a view alone does
    /// not init it.
    /// </summary>
    public static void CheckBoostPointCreation(TacticalPoint tacticalPoint, TacticalPointContext context)
    {
        Assert.IsNotNull(tacticalPoint.LogicExtension);
        Assert.True(tacticalPoint.LogicExtension is BoostPointExtensionLogic);
        Assert.True(tacticalPoint.LogicExtension.IsOperable);
        Assert.True(tacticalPoint.Destructible);
        Assert.AreEqual(tacticalPoint.Kind, ETacticalPointKind.BoostPoint);

        TacticalPointBaseViewExtension view = context.ExtensionContext.LoadView();
        Assert.IsNotNull(view);
        Assert.True(view is BoostPointExtensionView);
        Assert.IsNotTrue(view.IsInited);
    }

    [Test]
    public void CreationFromPrefabTest()
    {
        // Loads the stored context by its URI; creation from it must pass the same checks as the
        // inline context.
        TacticalPointContext prefabContext = TacticalPoint.Factory.Instance.GetContextFromUri(BoostPointPath);
        var tacticalPoint = TacticalPoint.Factory.Instance.CreateModel(prefabContext);
        TacticalPointBasicTest.CheckCorrectCreation(tacticalPoint, prefabContext);
        CheckBoostPointCreation(tacticalPoint, prefabContext);
    }

    [Test]
    public void CreationFromPrefabUseUriTest()
    {
        TacticalPointContext prefabContext = TacticalPoint.Factory.Instance.GetContextFromUri(BoostPointPath);
        // The stored context must carry a non-empty extensionHolderUri, because the next steps
        // remove the loaded holder and still expect creation to produce a boost point from the URI
        // alone.
        Assert.IsTrue(!string.IsNullOrEmpty(prefabContext.extensionHolderUri));
        // The holder is put back right after CreateModel, so the checks below read the context in
        // its loaded form.
        var backup = prefabContext.extensionHolder;
        prefabContext.extensionHolder = null;
        var tacticalPoint = TacticalPoint.Factory.Instance.CreateModel(prefabContext);
        prefabContext.extensionHolder = backup;
        TacticalPointBasicTest.CheckCorrectCreation(tacticalPoint, prefabContext);
        CheckBoostPointCreation(tacticalPoint, prefabContext);
    }

    [Test]
    public void BoostPointActiveAndNotActiveTest()
    {
        // Three identical enemies: index 0 occupies the slot, while indexes 1 and 2 are moved
        // around to test who receives the booster.
        var enemies = new[]
        {
            TestHelper.CreateEnemyCharacter("Keeper", 15, 10, 10, 10),
            TestHelper.CreateEnemyCharacter("Boosted", 15, 10, 10, 10),
            TestHelper.CreateEnemyCharacter("NotBoosted", 15, 10, 10, 10),
        };

        // Every enemy is registered with the character manager; the last step of the test also
        // ticks that manager after the keeper dies.
        for (int i = 0, iMax = enemies.Length; i < iMax; ++i) Singleton<CharacterManager>.instance.Add(enemies[i]);

        TacticalPointContext prefabContext = TacticalPoint.Factory.Instance.GetContextFromUri(BoostPointPath);
        TacticalPoint boostingTP = TacticalPoint.Factory.Instance.CreateModel(prefabContext);
        // With the point at the origin and nothing attached, the logic must report inactive.
        boostingTP.SetPosition(Vector3.zero);
        CheckIfBoostTPWorking(boostingTP, false);
        TacticalPointSlot slot = boostingTP.GetSlot(0);
        var boostingCharacter = enemies[0];
        // The keeper is moved onto the slot position before attaching; the attach helper asserts
        // the attach succeeds.
        boostingCharacter.SetPosition(slot.Position);
        // Attach then detach must toggle IsActive in step with slot occupancy.
        AttachOrDetachAndUpdate(boostingTP, boostingCharacter, true);
        CheckIfBoostTPWorking(boostingTP, true);
        AttachOrDetachAndUpdate(boostingTP, boostingCharacter, false);
        CheckIfBoostTPWorking(boostingTP, false);
        var boostPointLogic = (BoostPointExtensionLogic)boostingTP.LogicExtension;

        // Set other characters
        float range = boostPointLogic.Range;
        // The enemy positions are derived from the logic's Range. For example, with a range of 10
        // this gives (0,0,5), inside the range, and (0,0,20), outside it.
        Vector3 posInRangeButWrongDepth = boostingTP.Position + (0.5f * range) * Vector3.forward;
        Vector3 posOutOfRange = boostingTP.Position + (2.0f * range) * Vector3.forward;
        var inRangeEnemy = enemies[1];
        var outOfRangeEnemy = enemies[2];
        inRangeEnemy.SetPosition(posInRangeButWrongDepth);
        outOfRangeEnemy.SetPosition(posOutOfRange);
        // With no keeper attached, an update must leave all three without the booster.
        boostingTP.Update(0.1f);
        HaveBoosters(boostPointLogic, false, boostingCharacter, inRangeEnemy, outOfRangeEnemy);
        // Attaching also ticks the point, so both the keeper and the enemy within range are
        // boosted, while the enemy at twice the range is not.
        AttachOrDetachAndUpdate(boostingTP, boostingCharacter, true);

        HaveBoosters(boostPointLogic, true, boostingCharacter, inRangeEnemy);
        HaveBoosters(boostPointLogic, false, outOfRangeEnemy);
        // The booster set is recomputed on each update: moving this enemy out and ticking removes
        // its booster, while the keeper keeps its own.
        inRangeEnemy.SetPosition(posOutOfRange);
        boostingTP.Update(0.1f);
        HaveBoosters(boostPointLogic, true, boostingCharacter);
        HaveBoosters(boostPointLogic, false, inRangeEnemy, outOfRangeEnemy);
        // With both enemies within range, all three hold the booster after one update.
        inRangeEnemy.SetPosition(posInRangeButWrongDepth);
        outOfRangeEnemy.SetPosition(posInRangeButWrongDepth);
        boostingTP.Update(0.1f);
        HaveBoosters(boostPointLogic, true, boostingCharacter, inRangeEnemy, outOfRangeEnemy);
        // Detaching the keeper strips the booster from everyone, including enemies still within
        // range.
        AttachOrDetachAndUpdate(boostingTP, boostingCharacter, false);

        HaveBoosters(boostPointLogic, false, boostingCharacter, inRangeEnemy, outOfRangeEnemy);
        AttachOrDetachAndUpdate(boostingTP, boostingCharacter, true);

        HaveBoosters(boostPointLogic, true, boostingCharacter, inRangeEnemy, outOfRangeEnemy);
        // Damage of BaseHp + 1 kills the keeper. After one point update and one manager update, no
        // one may hold the booster.
        boostingCharacter.AcceptDamage(boostingCharacter.BaseHp + 1);
        boostingTP.Update(0.1f);
        Singleton<CharacterManager>.instance.Update(0.01f);
        HaveBoosters(boostPointLogic, false, boostingCharacter, inRangeEnemy, outOfRangeEnemy);
    }

    /// <summary>
    /// Always works on slot 0. It asserts that Attach or Detach returns true and that the
    /// character's primary state becomes Boosting or None. It then ticks the point by updateTime
    /// (default 0.1 s), so booster lists are refreshed before the caller's checks.
    /// </summary>
    private static void AttachOrDetachAndUpdate(TacticalPoint tp, IAttachable attachable, bool attach, float updateTime = 0.1f)
    {
        TacticalPointSlot slot = tp.GetSlot(0);
        if (attach)
        {
            Assert.True(slot.Attach(attachable));
            Assert.True(attachable.PrimaryState.StateID == EState.Boosting);
        }
        else
        {
            Assert.True(slot.Detach(attachable));
            Assert.True(attachable.PrimaryState.StateID == EState.None);
        }

        tp.Update(updateTime);
    }

    /// <summary>
    /// Asserts, for each given character, that IsBoosterPresent for this booster equals isPresent.
    /// With no characters passed, it asserts nothing.
    /// </summary>
    private static void HaveBoosters(IBooster booster, bool isPresent, params Character[] enemies)
    {
        for (int i = 0, iMax = enemies.Length; i < iMax; ++i)
            Assert.AreEqual(enemies[i].IsBoosterPresent(booster), isPresent);
    }

    /// <summary>
    /// The logic's IsActive must match whether any slot has an attached character. The loop ORs
    /// over every slot, so one occupied slot counts as working.
    /// </summary>
    private static void CheckIfBoostTPWorking(TacticalPoint tp, bool isWorking)
    {
        Assert.AreEqual(((BoostPointExtensionLogic)tp.LogicExtension).IsActive, isWorking);
        bool attached = false;
        for (int i = 0, iMax = tp.SlotsCount; i < iMax; ++i) attached |= tp.GetSlot(i).Attached != null;
        Assert.AreEqual(attached, isWorking);
    }

    [Test]
    public void BoostPointCharacterBehaviourTest()
    {
        Character enemy01 = TestHelper.CreateEnemyCharacter("Ruppert", 15, 10, 10, 10);
        // Starts the GOAP editor logger for the first enemy only.
        GOAP.GOAPEditorLogger.InitAndStartLogger(enemy01);
        SetUpBoostPointCharacterBehaviourTest(new[] { enemy01 });
        TestHelper.Update(0.01f);
        // The boost point substituted into the test graph is found here and tracked through the
        // rest of the test.
        TacticalPoint boostPointTarget = Singleton<TacticalPointManager>.instance.FindFirstAvailableFor(enemy01, ETacticalPointKind.BoostPoint);
        // Alone, the enemy stays off the point, and the planner picks the target-finding
        // precondition instead.
        Assert.IsTrue(boostPointTarget.IsAttached(enemy01) == null);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy01, EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly));

        // Adding two more enemies must switch enemy01's plan to working the boost point after one
        // short tick.
        Character enemy02 = TestHelper.CreateEnemyCharacter("Mardoc", 15, 10, 10, 10);
        Singleton<CharacterManager>.instance.Add(enemy02);
        Character enemy03 = TestHelper.CreateEnemyCharacter("Madras", 15, 10, 10, 10);
        Singleton<CharacterManager>.instance.Add(enemy03);
        TestHelper.Update(0.01f);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy01, EPreconditionKind.EnemyWorkInBoostPoint));
        // Five seconds of updates are enough in this graph for enemy01 to walk to the point and
        // attach.
        TestHelper.Update(5.0f);
        Assert.IsTrue(boostPointTarget.IsAttached(enemy01) != null);
        TestHelper.Update(0.01f);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy01, EPreconditionKind.EnemyWorkInBoostPoint));

        // The other two enemies are removed from the manager and destroyed. After 1 s the plan
        // must revert to finding targets, and after 2 s more the enemy must have left the point.
        Singleton<CharacterManager>.instance.Remove(enemy02);
        enemy02.Destroy();
        Singleton<CharacterManager>.instance.Remove(enemy03);
        enemy03.Destroy();
        TestHelper.Update(1.0f);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy01, EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly));
        TestHelper.Update(2.0f);
        Assert.IsTrue(boostPointTarget.IsAttached(enemy01) == null);

        // New enemies bring the boost plan back, and enemy01 re-attaches within 5 s.
        enemy02 = TestHelper.CreateEnemyCharacter("Mardoc", 15, 10, 10, 10);
        enemy03 = TestHelper.CreateEnemyCharacter("Madras", 15, 10, 10, 10);
        Singleton<CharacterManager>.instance.Add(enemy02);
        Singleton<CharacterManager>.instance.Add(enemy03);
        TestHelper.Update(0.01f);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy01, EPreconditionKind.EnemyWorkInBoostPoint));
        TestHelper.Update(5.0f);
        Assert.IsTrue(boostPointTarget.IsAttached(enemy01) != null);
        // Destroying the point with BaseHp + 1 damage must, within one tick, return the plan to
        // finding targets and free enemy01.
        boostPointTarget.AcceptDamage(boostPointTarget.BaseHp + 1);
        TestHelper.Update(0.01f);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy01, EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly));
        Assert.IsTrue(boostPointTarget.IsAttached(enemy01) == null);
    }

    /// <summary>
    /// Reads the root action the planner holds for the character and asserts that it contains each
    /// precondition kind given; the out index is discarded.
    /// </summary>
    private static void CheckIfPreconditionsArePresentForCharacter(Character character, EPreconditionKind[] preconditions)
    {
        IAction currentAction = Singleton<Planner>.instance.ActionsByCharacter(character).rootAction;
        int ignore = 0;
        for (int i = 0, iMax = preconditions.Length; i < iMax; ++i)
        {
            Assert.IsTrue(currentAction.IsPrecondtionOfKindPresent(preconditions[i], out ignore));
        }
    }

    /// <summary>
    /// For each character, this sets the two-precondition chain, revolver skill 5 and no train
    /// entering. It registers the character with the manager, captures it in the planner, and
    /// verifies that the root action carries both kinds. It then builds the default graph with the
    /// boost point context on node 1 and a fresh local pathfinder.
    /// </summary>
    private static void SetUpBoostPointCharacterBehaviourTest(Character[] characters)
    {
        for (int i = 0, iMax = characters.Length; i < iMax; ++i)
        {
            Character character = characters[i];
            character.PreconditionsChain = new[] { EPreconditionKind.EnemyWorkInBoostPoint, EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly };
            character.RevolverSkill.SkillLevel = 5;
            character.EnableTrainEntering = false;
            Singleton<CharacterManager>.instance.Add(character);
            Singleton<Planner>.instance.CaptureTrain(character);
            CheckIfPreconditionsArePresentForCharacter(character, character.PreconditionsChain);
        }

        var pathfinder = new NodesPathfinder();
        TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph(characters, pathfinder, BoostPointPath);
    }
    
    [Test]
    public void BoostPoint2CharactersBehaviourTest()
    {
        Character enemy01 = TestHelper.CreateEnemyCharacter("Ruppert", 15, 10, 10, 10);
        Character enemy02 = TestHelper.CreateEnemyCharacter("Puppert", 15, 10, 10, 10);
        GOAP.GOAPEditorLogger.InitAndStartLogger(enemy01);
        // Both enemies get the boost setup, but the asserts below expect only one of them to hold
        // the point at a time.
        SetUpBoostPointCharacterBehaviourTest(new[] { enemy01, enemy02 });
        TestHelper.Update(0.01f);
        TacticalPoint boostPointTarget = Singleton<TacticalPointManager>.instance.FindFirstAvailableFor(enemy01, ETacticalPointKind.BoostPoint);
        Assert.IsTrue(boostPointTarget.IsAttached(enemy01) == null);
        Assert.IsTrue(boostPointTarget.IsAttached(enemy02) == null);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy01, EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly));
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy02, EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly));
        // A third enemy is added without the boost setup; it is there so that enemy01 has someone
        // to boost.
        Character enemy03 = TestHelper.CreateEnemyCharacter("Madras", 15, 10, 10, 10);
        Singleton<CharacterManager>.instance.Add(enemy03);
        TestHelper.Update(0.05f);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy01, EPreconditionKind.EnemyWorkInBoostPoint));
        TestHelper.Update(0.05f);
        // After another tick, enemy02 must still be on the target-finding precondition rather than
        // competing for the point.
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy02, EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly));
        TestHelper.Update(5.0f);
        Assert.IsTrue(boostPointTarget.IsAttached(enemy01) != null);
        TestHelper.Update(0.01f);
        // Passes if enemy02 is still finding targets or occupies any slot (SlotId of 0 or more).
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy02, EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly) || enemy02.SlotId >= 0);

        // A fourth enemy is added and enemy01 is killed, so enemy02 must take over working the
        // boost point and attach within 5 s.
        Character enemy04 = TestHelper.CreateEnemyCharacter("Matras", 15, 10, 10, 10);
        Singleton<CharacterManager>.instance.Add(enemy04);
        enemy01.AcceptDamage(enemy01.BaseHp + 1);
        TestHelper.Update(0.01f);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy02, EPreconditionKind.EnemyWorkInBoostPoint));
        TestHelper.Update(5.0f);
        Assert.IsTrue(boostPointTarget.IsAttached(enemy02) != null);
        Assert.IsTrue(Singleton<Planner>.instance.UnitHasActionFromPrecondtion(enemy02, EPreconditionKind.EnemyWorkInBoostPoint));
    }
}
