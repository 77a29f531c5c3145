/*
 * Checks how many skill slots a given intellect grants: 7 gives 3 and 9 gives 4. SetUp and
 * FinalizeTest override the base methods with empty bodies, so the base setup and teardown never
 * run.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
	public class CharacterIntellectTest : BaseTest
	{
		public CharacterIntellectTest()
		{
		}
		
		[SetUp]
		public override void SetupTest()
		{
		}

		[Test]
		public void IntellectSkilstest()
		{
			int intCount = 7;
			
			int slotCount = SpecialModifiersSkills.Context.GetSkillSlotsByIntellect(intCount);
			
			Assert.IsTrue(slotCount == 3);
		
			intCount = 9;
			
			slotCount = SpecialModifiersSkills.Context.GetSkillSlotsByIntellect(intCount);
			
			Assert.IsTrue(slotCount == 4);
		}

		[TearDown]
		public override void FinalizeTest()
		{
		} 

    }
