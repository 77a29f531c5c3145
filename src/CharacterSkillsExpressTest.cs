/*
 * Drives every skill of a fresh player character through the whole experience table in
 * `skillsTable`. It checks that each exact threshold raises the level by one and that the level
 * then stays capped at the last index. `SetupTest` builds a new character for each test, so every
 * skill starts at level 0 with no experience.
 */
using UnityEngine;
using NUnit.Framework;

[TestFixture]
public class CharacterSkillsExpressTest : BaseTest
{
    readonly float Tollerance = 1E-05f;

    Character _character;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();

        CharacterContext characterContext = new CharacterContext();
        characterContext.isAIControlled = false;

        _character = BaseFactory<Character, CharacterView, PersonController, CharacterContext, CharacterHolder, Character.Factory>.Instance.CreateModel(characterContext);
    }

    [Test]
    public void SkillUpTest()
    {
        InternalSkillUpTest(_character.RevolverSkill);
        InternalSkillUpTest(_character.RifleSkill);
        InternalSkillUpTest(_character.MeleeSkill);
        InternalSkillUpTest(_character.TntSkill);
        InternalSkillUpTest(_character.TurretSkill);
        InternalSkillUpTest(_character.FixSkill);
        InternalSkillUpTest(_character.ExtinguishSkill);
        InternalSkillUpTest(_character.HealSkill);
        InternalSkillUpTest(_character.SurviveSkill);
        InternalSkillUpTest(_character.DrivingSkill);
        InternalSkillUpTest(_character.BowSkill);
        InternalSkillUpTest(_character.LeadSkill);
        InternalSkillUpTest(_character.TradeSkill);
    }

    /// <summary>
    /// Generic so that one helper accepts every `BaseSkill` specialisation, with type arguments
    /// inferred from each skill property.
    /// </summary>
    void InternalSkillUpTest<TContext, TModifier, THolder, TAbility>(BaseSkill<TContext, TModifier, THolder, TAbility> skill)
        where TContext : BaseSkillContext<TModifier>
        where TModifier : BaseSkillLevelModifier
        where THolder : BaseSkillContextHolder<TContext, TModifier>
        where TAbility : BaseAbility<TModifier>, new ()
    {
		Assert.IsTrue(Mathf.Abs(skill.AccumulatedExperience) <= Tollerance);
		Assert.IsTrue(skill.SkillLevel == 0);

		int[] expTable = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.skillsTable;
		
		// Runs 100 steps past the table length to show the cap holds under repeated huge gains.
		for(int i = 0; i < expTable.Length + 100; i++)
        {
			if (i < expTable.Length - 1)
            {
				// Adds exactly what is missing to reach threshold `i + 1`. For example, with a
				// table of length 5, steps 0–3 reach levels 1–4.
				float expDelta = expTable[i + 1] - skill.AccumulatedExperience;
				skill.GainExperience(expDelta);
				Assert.IsTrue(skill.SkillLevel == i + 1);
			}
            else
            {
				// Past the last threshold, each gain is 100 × the top threshold, yet the level
				// must stay at `Length - 1` (4 in that example).
				skill.GainExperience(expTable[expTable.Length - 1] * 100.0f);
				Assert.IsTrue(skill.SkillLevel == expTable.Length - 1);
            }
        }
    }
}
