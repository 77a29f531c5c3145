/*
 * Places an enemy just beyond, then just inside, an ally's ranged-weapon range along the z axis.
 * EnemyOutOfAttackRangeCondition must be true only in the first case, read from the same instance
 * both times.
 */
using System;
using GOAP;
using NUnit.Framework;
using UnityEngine;
[TestFixture]
public class EnemyOutOfAttackRangeConditionTest : BaseTest
{
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        TestHelper.CreateTrain(200, 3, 7);
    }

    [Test]
    public void EnemyOutOfAttackRangeCondition()
    {

        var allyCharacter = TestHelper.CreateAllyCharacter();
        var cell = Train.userTrain.GetCarriage(0).Grid[3, 0];
        Train.userTrain.SpawnCharacter(allyCharacter, cell, 0);

        var enemyCharacter = TestHelper.CreateEnemyCharacter();
        
        var enemyAttackRange = GOAP.EnemyOutOfAttackRangeCondition.Instantiate(allyCharacter, enemyCharacter, allyCharacter.RangedWeapon);
  
        // GetSqrWeaponRange returns the squared range, so its square root is the range itself.
        // With a squared range of 100 the enemy sits 11 units away (10 × 1.1), outside range.
        enemyCharacter.Position = allyCharacter.Position + new Vector3(0, 0, (float)Math.Sqrt(PlannerHelper.GetSqrWeaponRange(allyCharacter.RangedWeapon)) * 1.1f);
        Assert.IsTrue(enemyAttackRange.IsSatisfied);

        // Subtracting 0.9 × range puts the enemy on the opposite side, at 9 units in the same
        // example, so it is inside range. The enemy is never spawned; only its Position is set.
        enemyCharacter.Position = allyCharacter.Position - new Vector3(0, 0, (float)Math.Sqrt(PlannerHelper.GetSqrWeaponRange(allyCharacter.RangedWeapon)) * 0.9f);
        Assert.IsTrue(!enemyAttackRange.IsSatisfied);
    }
}
