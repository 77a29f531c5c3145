/*
 * Exercises what follows a character's death: the character must leave its carriage's count, the
 * cells it and an enemy held must be released, and the kill event must fire only once however
 * often Kill is called. Each test starts from a new train built in setup with one ally spawned
 * into it.
 */
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
internal class CharacterDeathTest : BaseTest
{
	private Character _character;

	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();

		TestHelper.CreateTrain(2000, 2, 7, 3, 1);

		_character = TestHelper.CreateAllyCharacter("suicide-bomber", 30, 15, 15, 10, false);
		Train.userTrain.SpawnCharacter(_character, null, -1);
	}

	[Test]
	public void CharacterDeath()
	{
		Assert.IsTrue(Planner.instance.UnitHasAction(_character, typeof (Idle)));

		Carriage carriage = CarriageManager.instance.GetById(_character.ParentId);
		// The target cell is 2 units along x from the character, so the order yields a Move action
		// that the next assert checks.
		Cell cell = carriage.GetCellForPos(_character.Position + new Vector3(2f, 0, 0));
		TestHelper.MoveCharacterTo(_character, cell, 0f, 0);
		Assert.IsTrue(Planner.instance.UnitHasAction(_character, typeof (Move)));

		// One update lets the move begin, so the kill lands while the character is mid-move.
		TestHelper.Update(0.1f, true, 1f, false);
		_character.Kill();
		TestHelper.Update(0.2f, true, 1f, false);
		
		Assert.AreEqual(CharacterManager.instance.GetCountForParent(carriage.Id), 0);
	}

	[Test]
	public void CellRelease()
	{
		Carriage carriage = Train.userTrain.GetCarriage(0);

		Character enemyCharacter = TestHelper.CreateEnemyCharacter("enemy", 15, 30, 10, 10);
		Train.userTrain.SpawnCharacter(enemyCharacter, null, -1);

		Cell allyCell = carriage.GetCellForPos(_character.Position);
		Assert.IsTrue(allyCell.IsOccupied(_character));

		Cell enemyCell = CarriageManager.instance.GetById(enemyCharacter.ParentId).GetCellForPos(enemyCharacter.Position);
		Assert.IsTrue(enemyCell.IsOccupied(enemyCharacter));

		_character.Kill();
		enemyCharacter.Kill();

		// Both kills take effect during this update, and only afterwards can the occupied cells be
		// checked as free.
		TestHelper.Update(0.1f, true, 0.02f, false);

		Assert.IsTrue(!carriage.GetCellForPos(_character.Position).IsOccupiedByCharacter());
		Assert.IsTrue(!carriage.GetCellForPos(enemyCharacter.Position).IsOccupiedByCharacter());
	}

	[Test]
	public void CharacterPrepareToDeathTest()
	{
		// The first update settles the spawn, so the manager then holds only the character from
		// setup.
		TestHelper.Update(1f, false, 1f, false);
		Assert.IsTrue(CharacterManager.instance.Entities().Count == 1);

		int prepareDeathCharacterCalled = 0;
		CharacterManager.instance.OnCharacterKilled += (ch) => { prepareDeathCharacterCalled++; };
		_character.Kill();
		// The extra Kill calls come before any update, and the counter below must still read 1.
		_character.Kill();
		_character.Kill();
		TestHelper.Update(5f, false, 1f, false);

		Assert.IsTrue(prepareDeathCharacterCalled == 1);
	}
}
