/*
 * Tests character creation through the character factory: the model must mirror the attributes of
 * a CharacterContext, its morale values must follow from will power and the survive skill
 * coefficients, and the preconditions chain loaded from a context's prefab must match an expected
 * list of kinds. A fresh context is built in SetUp before every test, so changes one test makes to
 * _context do not reach the next. The morale tests create the character first and then initialize
 * its survive skill, and the checks read the skill values set by that later step.
 */
using NUnit.Framework;
using UnityEngine;


[TestFixture]
public class CharacterCreationTest : BaseTest
{
    /// <summary>
    /// Resource path of a test behaviour prefab; loading it is expected to yield EnemyUseShelter,
    /// EnemyCheckSkillsFindTargetsAccordingly and None, in that order.
    /// </summary>
    const string PreconditionsChainPrefabUri = @"Database/System/Characters/Behaviours/UnitTestContexts/UnitTestBehaviour";

    private CharacterContext _context;

    [SetUp]
    public void SetUp()
    {
        base.SetupTest();

        // Will 11 is the value the morale checks scale by, e.g. base morale 11 × moraleCoefficient
        // 10 = 110.
        _context = new CharacterContext
                                        {
                                            strength    = 8,
                                            will        = 11,
                                            agility     = 10,
                                            intellect   = 9,
                                            isAIControlled = false,
                                            meleeWeaponUri = string.Empty,
                                            viewUri     = null,
                                            name        = "person",
                                            parentId    = 3
                                        };
    }

    [TearDown]
    public override void FinalizeTest()
    {
        base.FinalizeTest();
    }

    [Test]
    public void CreationTest()
    {
        // Gives the extinguish skill level 1 and 10 experience before creation; the comparison
        // below covers only attributes, so this checks that creation still reproduces them with a
        // skill context set.
        _context.skillContext.extinguishSkillContext = new SkillCreationContext() { level = 1, experience = 10.0f };

        var character = Character.Factory.Instance.CreateModel(_context);

        Assert.IsTrue(IsCharacterEqualsContext(character, _context));
    }

    [Test]
    public void CharacterWillAndMoraleCreationTestAlly()
    {
        _context.isAIControlled = false;  

        var character = Character.Factory.Instance.CreateModel(_context);

        // Expected ally values with will 11: grow speed 1 × 5 × 11 = 55 and decline rate 23 / 11 ≈
        // 2.09.
        var surviveSkillContext = new SurviveSkillContext() { moraleGrowCoefficient = 5f, moraleDeclineCoefficient = 23f, moraleCoefficient = 10f,
                                                        levelModifiers = new SurviveSkillLevelModifier[] { new SurviveSkillLevelModifier(){ moraleRestoreRateApmlifier = 1f, damageDecreaseCoefficient = 1f } } };
        character.SurviveSkill.InitWithContext(surviveSkillContext);

        Assert.IsTrue(IsCharacterEqualsContext(character, _context));

        CheckCharacterMorale(character, surviveSkillContext.moraleGrowCoefficient, surviveSkillContext.moraleDeclineCoefficient);
    }

    [Test]
    public void CharacterWillAndMoraleCreationTestEnemy()
    {
        _context.isAIControlled = true;  

        // With will 11 these give grow speed 1 × 7 × 11 = 77 and decline rate 11 / 11 = 1; this
        // test does not compare attributes.
        SurviveSkillContext surviveSkillContext = new SurviveSkillContext()
                                                       {
                                                           moraleGrowCoefficient    = 7.0f,
                                                           moraleDeclineCoefficient = 11.0f,
                                                           moraleCoefficient        = 10.0f,
                                                           levelModifiers           = new SurviveSkillLevelModifier[]
                                                                                          {
                                                                                              new SurviveSkillLevelModifier()
                                                                                                  {
                                                                                                      moraleRestoreRateApmlifier = 1.0f,
                                                                                                      damageDecreaseCoefficient  = 1.0f
                                                                                                  }
                                                                                          }
                                                       };

        Character character = Character.Factory.Instance.CreateModel(_context);
        character.SurviveSkill.InitWithContext(surviveSkillContext);

        CheckCharacterMorale(character, surviveSkillContext.moraleGrowCoefficient, surviveSkillContext.moraleDeclineCoefficient);
    }

    [Test]
    public void PreconditionsChainLoadTest()
    {
        // Without a prefab the loader must return null, which the helper accepts only when the
        // expected chain is null.
        CheckPreconditionsChainLoad(_context, null);

        _context.preconditionsChainPrefab = new GameObjectKeeper() {goURI = PreconditionsChainPrefabUri };

        CheckPreconditionsChainLoad(_context, new[]
                                                  {
                                                      EPreconditionKind.EnemyUseShelter,
                                                      EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly,
                                                      EPreconditionKind.None
                                                  });
    }

    [Test]
    public void CharacterPreconditionsChainLoadTest()
    {
        var character     = Character.Factory.Instance.CreateModel(_context);

        // Without a prefab, both the character's chain and a fresh load from the context must be
        // null.
        CheckPreconditionsChainLoad(_context, character.PreconditionsChain); 

        _context.preconditionsChainPrefab = new GameObjectKeeper() {goURI = PreconditionsChainPrefabUri };
        // The character is built again after the prefab is set, so its chain comes from the
        // updated context.
        character     = Character.Factory.Instance.CreateModel(_context);

        CheckPreconditionsChainLoad(_context, character.PreconditionsChain);

        CheckPreconditionsChainLoad(_context, new[]
                                                  {
                                                      EPreconditionKind.EnemyUseShelter,
                                                      EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly,
                                                      EPreconditionKind.None
                                                  });
    }

    private static void CheckCharacterMorale(Character character, float moraleGrowCoefficient, float moraleDeclineCoefficient)
    {
        // Base morale must equal will power times the survive skill's morale coefficient, and
        // current morale must start at that base.
        Assert.IsTrue(Mathf.Approximately(character.BaseMorale, character.WillPower * character.SurviveSkill.MoraleCoefficient));
        Assert.IsTrue(Mathf.Approximately(character.BaseMorale, character.Morale));

        // Expected grow speed is the restore-rate amplifier of the modifier at the current skill
        // level, times the grow coefficient, times will power.
        float moraleGrowSpeed = character.SurviveSkill.Modifiers[character.SurviveSkill.SkillLevel].moraleRestoreRateApmlifier * moraleGrowCoefficient * character.WillPower;
        Assert.IsTrue(Mathf.Approximately(character.SurviveSkill.MoraleGrowSpeed, moraleGrowSpeed));

        // Decline rate falls as will power rises: it is the decline coefficient divided by will
        // power.
        Assert.IsTrue(Mathf.Approximately(character.MoraleDeclineRate, 1 / character.WillPower * moraleDeclineCoefficient));
    }

    private static void CheckPreconditionsChainLoad(CharacterContext context, EPreconditionKind[] expectedChain)
    {
        // Compares against a fresh load, not anything stored on a model; a non-null result needs
        // the same length and the same kind at each index.
        var actualChain = CharacterContext.LoadPreconditionsChain(context.preconditionsChainPrefab);

        if (actualChain != null)
        {
            Assert.AreEqual(actualChain.Length, expectedChain.Length);

            for (int i = 0, iCount = actualChain.Length; i < iCount; i++)
            {
                Assert.AreEqual(actualChain[i], expectedChain[i]);
            }
        }
        else
        {
            Assert.IsTrue(expectedChain == null);
        }
    }

    /// <summary>
    /// Returns false at the first attribute that differs between model and context; the checks
    /// cover strength, will, agility, intellect, AI control and name.
    /// </summary>
    bool IsCharacterEqualsContext(Character character, CharacterContext context)
    {
        if (character.Strength != context.strength)
        {
            return false;
        }

        if (character.WillPower != context.will)
        {
            return false;
        }

        if (character.Agility != context.agility)
        {
            return false;
        }

        if (character.Intellect != context.intellect)
        {
            return false;
        }

        if (character.IsAIControlled != context.isAIControlled)
        {
            return false;
        }

        if (character.Name != context.name)
        {
            return false;
        }

        if (character.Strength != context.strength)
        {
            return false;
        }

        return true;
    }
}
