/*
 * Tests how experience moves a character's skills, level and attributes, and how perks use up
 * earned levels. Each test builds an ally through TestHelper and reads its thresholds from
 * SpecialModifiersSkills.Context. TearDown calls SpecialModifiersSkills.Fini after the base
 * teardown, so every test starts from freshly loaded modifiers.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
	public class CharacterExperienceTests : BaseTest
	{
		public CharacterExperienceTests()
		{
		}
		
		[SetUp]
		public override void SetupTest()
		{
		    base.SetupTest();
		}

		[TearDown]
		public override void FinalizeTest()
		{
		    base.FinalizeTest();
            // Runs after base.FinalizeTest, so the shared modifier context is torn down last.
            SpecialModifiersSkills.Fini();
		}

		[Test]
		public void GainExpTest()
		{
			int experience = 15;
            Character heavyMan = TestHelper.CreateAllyCharacter("Josef", 30, 15, 15, 10);
            
            Assert.IsTrue(heavyMan.MeleeSkill.SkillLevel == 0);
            Assert.IsTrue(heavyMan.MeleeSkill.AccumulatedExperience == 0);
            
			// The melee skill is still at level 0 here, and the asserts below expect this gain to
			// be dropped completely.
			heavyMan.GainExperience(experience, ESkillKind.Melee);

            Assert.IsTrue(heavyMan.MeleeSkill.SkillLevel == 0);
            Assert.IsTrue(heavyMan.MeleeSkill.AccumulatedExperience == 0);

            // Once the skill is at level 1, the same 15 points are expected to be kept in full, as
            // the assertion on AccumulatedExperience shows.
            heavyMan.MeleeSkill.SkillLevel = 1;
            
			heavyMan.GainExperience(experience, ESkillKind.Melee);

            Assert.IsTrue(heavyMan.MeleeSkill.SkillLevel == 1);
            Assert.IsTrue(heavyMan.MeleeSkill.AccumulatedExperience == experience);
		}

		[Test]
		public void CharacterLevelGrowBasicTest()
		{
            Character heavyMan = TestHelper.CreateAllyCharacter("Josef", 30, 15, 15, 10);
			
            int oldLevel = heavyMan.Level;
            int nextLevelExperiecen = SpecialModifiersSkills.Context.GetExperienceByCharacterLevel(oldLevel + 1);
            
			// Experience not tied to any skill, equal to the next level's threshold, is enough for
			// exactly one level up.
			heavyMan.GainFreeExperience(nextLevelExperiecen);
			Assert.IsTrue(heavyMan.Level == oldLevel + 1);
		}

		[Test]
		public void CharacterLevelGrowStrengthGroupTest()
		{
            Character heavyMan = TestHelper.CreateAllyCharacter("Josef", 30, 15, 15, 10);
			
            int oldLevel = heavyMan.Level;
            int oldStrength = heavyMan.Strength;
            int nextLevelExperiecen = SpecialModifiersSkills.Context.GetExperienceByCharacterLevel(oldLevel + 1);
            
            // Melee belongs to the Strength group, so a level gained through it is expected to add
            // exactly one point of Strength.
            Assert.IsTrue(heavyMan.MeleeSkill.SkillGroup == ESkillGroup.Strength);
			heavyMan.GainExperience(nextLevelExperiecen, ESkillKind.Melee);
			Assert.IsTrue(heavyMan.Level == oldLevel + 1);
            Assert.IsTrue(heavyMan.Strength == oldStrength + 1);
		}

        [Test]
        public void CharacterDistributePerksBasicTest()
        {
            Character heavyMan = TestHelper.CreateAllyCharacter("Josef", 30, 15, 15, 10);

            Assert.IsTrue(heavyMan.Level == 1);
            int oldLevel = heavyMan.Level;
            int oldGainLevel = heavyMan.GainLevel;
            int gainLevel = 4;
            // Gains enough levels to earn gainLevel perks; for instance, with a frequency of 3 the
            // character goes from level 1 to 13.
            int oldLevelChange = gainLevel * SpecialModifiersSkills.Context.perkDistributionFrequenzy;
            // The current Exp is subtracted so the total lands exactly on the threshold of the
            // target level.
            float nextLevelExperiecen = SpecialModifiersSkills.Context.GetExperienceByCharacterLevel(heavyMan.Level + oldLevelChange) - heavyMan.Exp;

            heavyMan.GainFreeExperience(nextLevelExperiecen);
            
            Assert.IsTrue(heavyMan.Level == oldLevelChange + oldLevel);
            // Levelling alone leaves GainLevel untouched; only adding perks moves it.
            Assert.IsTrue(heavyMan.GainLevel == oldGainLevel);
            // Adds one perk more than the levels earned; the first gainLevel perks keep GainLevel
            // at or below Level, and the extra one pushes it above.
            for(int i = 0; i < gainLevel + 1; i++)
            {
                AttributeIncreasePerk perk = new AttributeIncreasePerk();
                perk.agility = 1;
                
                heavyMan.AddPerk(perk);
                if(i < gainLevel)
                {
                    Assert.IsTrue(heavyMan.GainLevel <= heavyMan.Level);
                }
                else
                {
                    Assert.IsTrue(heavyMan.GainLevel > heavyMan.Level);
                }
            }
        }
    }
