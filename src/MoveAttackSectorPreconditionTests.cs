/*
 * Sets up each test with a new user train and an enemy registered in CharacterManager. Teardown
 * destroys that train and clears Train.userTrain.
 */
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class MoveAttackSectorPreconditionTests : BaseTest
{
	private Character _enemy;
	private Train _train;

	[SetUp]
	public override void SetupTest() {
		base.SetupTest();
		TestHelper.CreateTrain(200.0f, 3, 7, 3, 1);
		_train = Train.userTrain;
		_enemy = TestHelper.CreateEnemyCharacter("Bill", 15, 10, 10, 10);
		Singleton<CharacterManager>.instance.Add(_enemy);
	}

	[TearDown]
	public override void FinalizeTest() {
		base.FinalizeTest();
		_train.Destroy();
		Train.userTrain = null;
	}
}
