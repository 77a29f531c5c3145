/*
 * Checks that a character at extinguish level 0 gains at least one level by putting out a fire
 * through the GOAP planner. SetUp builds a non-AI character whose extinguish skill starts with no
 * experience. The test sets a fire context that neither damages nor grows. It then spawns the
 * character on a test train, lights a small fire beside it, plans the extinguish action and
 * advances the planner long enough to finish.
 */
using NUnit.Framework;
using UnityEngine;
using GOAP;

[TestFixture]
	public class CharacterExtinguishSkillTest : BaseTest
	{
        private const float Tollerance = 0.00001F;
        
        Character _character;
        
		public CharacterExtinguishSkillTest()
		{
		}

		[SetUp]
		public override void SetupTest()
		{
            base.SetupTest();
			CharacterContext characterContext = new CharacterContext
			{
				isAIControlled = false,
				skillContext = new CharacterSkillContext
				{
					extinguishSkillContext = new SkillCreationContext
					{
						experience = 0,
						level = 0,
					}
				}
			};

            _character = Character.Factory.Instance.CreateModel(characterContext);
        }
	
		[Test]
		public void GrowSkillWhileExtinguishingTest()
		{
            // A zero baseDamage and a zero growSpeed keep the fire at its start HP, so the work
            // needed depends only on startHp.
            Fire.Factory.defaultContext = new FireContext
            {
                baseDamage = 0,
                bigFireHpCoeff = 0,
                fireZoneCoeff = 0,
                fullHp = 100,
                growSpeed = 0,
                // big fires cannot spawn bighter fires so we block that here
                reproduceTime = float.MaxValue,
            };
			float startHp = Fire.Factory.defaultContext.startHp = 100;

            Assert.IsTrue(Mathf.Abs(_character.ExtinguishSkill.AccumulatedExperience) <= Tollerance);
            Assert.IsTrue(_character.ExtinguishSkill.SkillLevel == 0);
            
			TestHelper.CreateTrain(100, 5, 3, 3, 1);
            
			Train.userTrain.SpawnCharacter(_character, null);
			
			Carriage fireCarriage = Train.userTrain.GetCarriage(0);
			
			// The fire is placed one unit along x from the character, within reach on the first
			// carriage.
			Fire fire = fireCarriage.SpawnFire(_character.Position + new Vector3(1, 0, 0), FireType.Small);
			
			Singleton<Planner>.instance.ExtinguishFire(_character, fireCarriage, fire);
			// Runs the planner for startHp + 300 (400) time units, which leaves a margin beyond
			// the fire's 100 HP.
			Singleton<Planner>.instance.Update(startHp + 300, true);

			Assert.IsTrue(_character.ExtinguishSkill.SkillLevel >= 1);
		}	
    }
