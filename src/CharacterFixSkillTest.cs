/*
 * Tests the fix skill's level thresholds and cap, including that negative gains change nothing,
 * and checks that repairing a damaged carriage through the planner levels the skill. The unit
 * tests set a level and experience with ApplyModifiers, then feed GainExperience either through
 * the character or straight to the skill. The integration test derives the repair time from the
 * experience needed, the fix point's experience per HP and FixSpeed. It then replays the repair
 * one repair kit at a time.
 */
using NUnit.Framework;
using UnityEngine;
using GOAP;

[TestFixture]
	public class CharacterFixSkillTest : BaseTest
	{
        private const float Tollerance = 0.00001F;
        
        Character _character;
        
		public CharacterFixSkillTest()
		{
		}

		[SetUp]
		public override void SetupTest()
		{
            base.SetupTest();
            
            CharacterContext characterContext = new CharacterContext
			{
				isAIControlled = false,
				actionAngle = 5,
				defaultBehavior = ECharacterBehavior.Default,
			};

            _character = Character.Factory.Instance.CreateModel(characterContext);
        }
		
		[Test]
		public void IntellectSkilstest()
		{
			int intCount = 7;
			
			// With 7 intellect the character is expected to get 3 skill slots.
			int slotCount = SpecialModifiersSkills.Context.GetSkillSlotsByIntellect(intCount);
			Assert.IsTrue(slotCount == 3);
		}

		[Test]
		public void BaseSkillGrowTest()
		{
			FixSkill skill = _character.FixSkill;
			// The skill is loaded from its stored context before ApplyModifiers overrides its
			// level and experience.
			skill.InitWithContext(skill.GetSkillContextFromStorage());
			
			SkillCreationContext context = new SkillCreationContext();
			int level = SpecialModifiersSkills.Context.maxSkillLevel - 2;
			// Leaves the skill one point short of the next threshold, so a gain of 5 must cross
			// it.
			context.experience = SpecialModifiersSkills.Context.GetSkillExperienceBySkillLevel(level + 1) - 1;
			context.level = level;
			
			skill.ApplyModifiers(context);
			
			_character.GainExperience(5, ESkillKind.Fix);
			
			Assert.IsTrue(skill.SkillLevel == level + 1);

			// A huge gain still leaves the level at maxSkillLevel - 1, so that level is the cap.
			_character.GainExperience(500000, ESkillKind.Fix);
			
			Assert.IsTrue(skill.SkillLevel == level + 1);
		}
		
		[Test]
		public void BaseSkillLevelReachTest()
		{
			// This is the character's own FixSkill, so the character's gain below reaches it.
			FixSkill skill = _character.FixSkill;
			skill.InitWithContext(skill.GetSkillContextFromStorage()); 	
			SkillCreationContext context = new SkillCreationContext();
			
			int level = 0;
			
			context.experience = 0;
			context.level = level;
			
			skill.ApplyModifiers(context);
			
			// Gaining exactly the level 1 threshold from 0 is expected to reach level 1 and store
			// the full amount.
			int addExp = SpecialModifiersSkills.Context.GetSkillExperienceBySkillLevel(level + 1);
			
			_character.GainExperience(addExp, ESkillKind.Fix);
			
			Assert.IsTrue(skill.SkillLevel == level + 1);
			Assert.IsTrue(skill.AccumulatedExperience == addExp);
		}

		[Test]
		public void BaseSkillInstanceGrowTest()
		{
			// A standalone skill, not attached to any character, fed directly.
			FixSkill skill = new FixSkill();
			skill.InitWithContext(skill.GetSkillContextFromStorage()); 
			SkillCreationContext context = new SkillCreationContext();
			
			int level = 0;
			
			context.experience = 0;
			context.level = level;
			
			skill.ApplyModifiers(context);
			
			Assert.IsTrue(skill.SkillLevel == 0);
			 
			skill.GainExperience(50000000);
			
			// Even 50,000,000 experience stops at maxSkillLevel - 1.
			Assert.IsTrue(skill.SkillLevel == SpecialModifiersSkills.Context.maxSkillLevel - 1);
		}
		
		[Test]
		public void BaseSkillBadValueGrowTest()
		{
			FixSkill skill = new FixSkill();
			skill.InitWithContext(skill.GetSkillContextFromStorage()); 
			SkillCreationContext context = new SkillCreationContext();
			
			int level = 0;
			
			context.experience = 0;
			context.level = level;
			
			skill.ApplyModifiers(context);
			
			Assert.IsTrue(skill.SkillLevel == level);
			 
			// A negative gain must not lower the level.
			skill.GainExperience(-50000000);
			
			Assert.IsTrue(skill.SkillLevel == level);
		}
	
		[Test]
		public void GrowSkillWhileFixingTest()
		{
			Carriage testCarriage;
			FixPoint fixPoint;
			
			Assert.IsTrue(Mathf.Abs(_character.FixSkill.AccumulatedExperience) <= Tollerance);
			// Set to level 1, since GainExpTest shows a level 0 skill ignoring experience.
			_character.FixSkill.SkillLevel = 1;
			Assert.IsTrue(_character.FixSkill.SkillLevel == 1);
			Assert.IsTrue(_character.FixSkill.MaxFixHpCoefficient > 0);
		
			//получение искуственного коэффициента
			float hpCoeff = 0.9f;
			int trainHp = 100000;
		
			TestHelper.CreateTrain(trainHp, 5, 3, 3, 1);

			Train.userTrain.SpawnCharacter(_character, null);
			
			//карраж
			testCarriage = Train.userTrain.GetCarriage(0);
			// Takes away 90% of the carriage's HP, leaving 0.1 relative HP, which must lie below
			// MaxFixHpCoefficient for a fix to be possible.
			testCarriage.AcceptDamage(testCarriage.BaseHp * hpCoeff, false, new Vector3());
			
			Assert.IsTrue(_character.FixSkill.MaxFixHpCoefficient > testCarriage.RelativeHp);
			
			fixPoint = Singleton<FixManager>.instance.Entities(testCarriage.Id)[0];

			// One point more than the level 1 threshold, turned into HP to repair and then into
			// time at FixSpeed.
			float neededExp = SpecialModifiersSkills.Context.GetSkillExperienceBySkillLevel(1) + 1;
				
			float expPerHp = fixPoint.ExperiencePerHp;
		
			float hp = neededExp / expPerHp;
			float time = hp / _character.FixSkill.FixSpeed;
			
			// The repair kit holds less than that, so it is recharged for each kit's worth of
			// repair.
			float kitTime = _character.RepairKitBaseHp / _character.FixSkill.FixSpeed;
			// Each pass refills the kit, plans a fix again and advances one kit's worth of time
			// until the total reaches the needed time.
			for (float done = 0; done < time; done += kitTime)
			{
				_character.RechargeRepairKit();
				Singleton<Planner>.instance.Fix(_character, testCarriage, fixPoint);
				Singleton<Planner>.instance.Update(kitTime, true);
			}
		
			Assert.IsTrue(_character.FixSkill.SkillLevel > 1);
		}	
    }
