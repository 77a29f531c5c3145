/*
 * Drives a lone ally toward GOAP.FixedTarget points by calling Move and Update in small fixed
 * steps. It checks that stamina drains while running, regrows at a fixed rate, and stays untouched
 * on a walk shorter than the run threshold.
 */
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class MovePropertiesTests : BaseTest
{

	public MovePropertiesTests() : base() {}
	
	[Test]
	public void CharacterStaminaReduceTest()
	{
		var runner = TestHelper
			.CreateAllyCharacter("runner", 30, 15, 15, 10, false);

		var target = GOAP.FixedTarget
			.Instantiate(runner, runner.Position + new Vector3(1000, runner.Position.y, 0));

		var partMove = 0f;

		// Mathf.Ceil(1000 / 0.4) = 2500 bounds the loop, which runs iterations 1 to 2499.
		var stepsCount = Mathf.Ceil(1000f / .4f);
		
		for (var i = 1; i < stepsCount; i++)
		{
			partMove += runner.Move(target, 0.02f);
			runner.Update(0.02f);
			// Move returns the time it did not need (see CharacterMoveMethodTest), so a sum at or
			// below zero means the runner is still under way. It should be running while stamina
			// lasts, walking once stamina is spent, and in state None after arrival.
			if (partMove <= 0)
			{
				if (runner.Stamina > 0)
				{
					Assert.AreEqual(
						BaseState.Factory.Run, 
						runner.PrimaryState);
				}
				else
				{
					Assert.AreEqual(
						BaseState.Factory.Walk, 
						runner.PrimaryState);
					Assert.IsTrue(runner.Stamina <= 0);
				}
			}
			else
			{
				Assert.AreEqual(
						BaseState.Factory.None, 
						runner.PrimaryState);
				Assert.IsTrue(runner.Stamina > 0);
			}
		}
	}
	
	[Test]
	public void CharacterStaminaGrowthTest()
	{
		var runner = TestHelper
			.CreateAllyCharacter("runner", 30, 15, 15, 10, false);

		var target = GOAP.FixedTarget
			.Instantiate(runner, runner.Position + new Vector3(1000, runner.Position.y, 0));

		var partMove = 0f;

		for (var i = 1; i < 5000; i++)
		{
			partMove += runner.Move(target, 0.02f);
			runner.Update(0.02f);
			if (partMove > 0)
			{
				Assert.AreEqual(
						BaseState.Factory.None, 
						runner.PrimaryState);
				Assert.IsTrue(runner.Stamina <= 0);
				// Stamina is at or below zero here. After a 4 second update it must equal the
				// growth coefficient times 4, for example 8 for a coefficient of 2, so regrowth
				// must start from exactly zero.
				runner.Update(4f);
				var expected = SpecialModifiersCharacter.Context.characterStaminaGrowthCoefficient * 4f;

				Assert.AreEqual(expected, runner.Stamina);

				break;
			}
		}
	}
	
	[Test]
	public void CharacterStaminaNotReduceOnWalkTest()
	{
		var runner = TestHelper
			.CreateAllyCharacter("runner", 30, 15, 15, 10, false);

		var walkDistance = SpecialModifiersCharacter.Context.characterMinDistanceForRun - .1f;
		var walkTime = walkDistance / runner.MaxWalkSpeed;
		var target = GOAP.FixedTarget
			.Instantiate(runner, runner.Position + new Vector3(walkDistance, runner.Position.y, 0));

		var startDistance = target.Distance;
		
		Assert.IsTrue(runner.CanRun);
		
		var intervalTime = .1f;
		// Ten iterations beyond the computed walk time make sure the whole walk, including
		// arrival, never touches stamina.
		var noReduceIterations = (int)Mathf.Ceil(walkTime / intervalTime) + 10;
		for (var i = 0; i < noReduceIterations; i++)
		{
			runner.Move(target, intervalTime);
			Assert.AreEqual(runner.Stamina, runner.BaseStamina);
		}
		Assert.AreNotEqual(target.Distance, startDistance);
	}
}
