/*
 * Checks that developing a freshly built non-AI character to a target level raises its level and
 * fills its main heal skill with experience. A context fills in the attributes, the factory builds
 * the model, and one call to Develop does the rest. The assertions pin the resulting heal
 * experience to one entry of the skills table.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
	public class CharacterDevelopTest
	{
		public CharacterDevelopTest()
		{
		}
		
		[SetUp]
		public void Setup()
		{
		}
		
		[Test]
		public void DevelopCharacter()
		{
			CharacterContext context = new CharacterContext
 			{
				viewUri = new string[] {"Database/System/Characters/JoeModel"},
				name = "iVan",
				strength = 10,
				will = 10,
				agility = 10,
				intellect = 10,
				responseRange = 10,
				isProtagonist = false,
				actionAngle = 5,
				isAIControlled = false,
				defaultBehavior = ECharacterBehavior.Default,
				mainSkill = ESkillKind.Heal,
			};
			Character character = Character.Factory.Instance.CreateModel(context);
	
			character.IsOwnedByPlayer = true;
			// The heal skill starts at level 1 so that the later check of rising above 1 shows
			// that Develop moved it.
			character.HealSkill.SkillLevel = 1;
			Assert.IsTrue(character.Level == 1);
			int level = 16;
			// Develop is expected to set Level to exactly 16 and to push the main skill (Heal in
			// the context) upward.
			character.Develop(level);
			Assert.IsTrue(character.Level == level);
			Assert.IsTrue(character.HealSkill.SkillLevel > 1);
			// The expected experience is the table entry at maxSkillLevel - 1, the highest level
			// that the fix-skill tests show a skill can reach.
			int healExperience = SpecialModifiersSkills.Context.skillsTable[SpecialModifiersSkills.Context.maxSkillLevel - 1];
			Assert.IsTrue(character.HealSkill.AccumulatedExperience == healExperience);
		} 
        

		[TearDown]
		public void StopTest()
		{
		} 

    }
