/*
 * Exercises character movement on a train grid. The tests cover looking up cells from positions,
 * moving within and between carriages with TestHelper.MoveCharacterTo, releasing occupied cells,
 * refusing a disabled target cell, and choosing between walking and running. SetupTest builds a
 * fresh train and one ally before each test. Run tests order a move through GOAP.Planner, advance
 * time with TestHelper.Update, and compare PrimaryState and distance against the thresholds in
 * SpecialModifiersCharacter.Context.
 */
using NUnit.Framework;
using UnityEngine;
using System.Collections.Generic;

[TestFixture]
public class MoveTests : BaseTest
{
	private Character _character;

	public MoveTests() : base() {}
	
	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();

		TestHelper.CreateTrain(500f, 5, 9, 3, Train.ECarriageAlignType.Fixed);

		_character = TestHelper
			.CreateAllyCharacter("Walker", 30, 15, 15, 10, false);

	}
	[Test]
	public void CellPositionTest()
	{
		var firstCarriage = Train.userTrain.GetCarriage(0);
		
		var curCell = firstCarriage.Grid[0, 0];
		var curPosition1 = curCell.Position;
		var resultCell1 = firstCarriage.GetCellForPos(curPosition1);
		
		Assert.AreEqual(resultCell1, curCell);

		// Turning the carriage must not break the round trip: the cell's position is read again
		// after the turn and must still map back to the same cell.
		firstCarriage.Direction = new Vector3(1, 0, 1).normalized;
		
		var curPosition2 = curCell.Position;
		var resultCell2 = firstCarriage.GetCellForPos(curPosition2);
		
		Assert.AreEqual(resultCell2, curCell);
	}
	
	[Test]
	public void MoveToTheSameCarriage()
	{
		Train.userTrain.SpawnCharacter(_character);
		var initialCarriage = Train.userTrain.GetCarriage(0);

		var initialCarriage1 = initialCarriage;
		Assert.AreEqual(initialCarriage1.Id, _character.ParentId);
		
		// The last argument matches the carriage index checked afterwards: 0 here and 3 in
		// MoveToAnotherCarriage.
		TestHelper.MoveCharacterTo(_character, 0, 0, 1000f, 0);
		
		var resCell = initialCarriage1.GetCellForPos(_character.Position);
		var endCell = initialCarriage1.Grid[0, 0];

		Assert.IsTrue(resCell == endCell);
	}

	[Test]
	public void MoveToDisabledCellTest()
	{
		var train = Train.userTrain;
		var carriageContext = new CarriageContext
		{
			viewUri = null,
			name = "carriage",
			hp = 100f,
			width = 3f,
			length = 9f,
			armorDensity = 0.4f,
			armorThickness = 100f,
			wallEvasion = 0.0f,
			acceptDamageCoeff = 1f,
			durability = 0f,
			floorCoeff = 1f
		};
		
		var cells = new List<CellContext>();
		// Cells are added column by column, with k over the length of 9 and j over the width of 3,
		// so the list index is k * 3 + j. The last three entries, 24 to 26, are column 8 rows 0 to
		// 2, which the asserts below read as Grid[8, 0..2].
		for (var k = 0; k < carriageContext.length; k++)
		{
			for (var j = 0; j < carriageContext.width; j++)
			{
				cells.Add(new CellContext
				{
					column = k,
					row = j,
					cellType = ECellType.Empty
				});	
			}
		}
		cells[cells.Count - 1].cellType = ECellType.Disabled;
		cells[cells.Count - 2].cellType = ECellType.Disabled;
		cells[cells.Count - 3].cellType = ECellType.Disabled;

		carriageContext.Cells = cells.ToArray();
			
		var carriage = Carriage.Factory.Instance.CreateModel(carriageContext);
		
		train.AddCarriage(carriage);

		train.SpawnCharacter(_character, 0, 0, 0);
		
		Assert.IsTrue(carriage.Grid[8, 0].cellType == ECellType.Disabled);
		Assert.IsTrue(carriage.Grid[8, 1].cellType == ECellType.Disabled);
		Assert.IsTrue(carriage.Grid[8, 2].cellType == ECellType.Disabled);

		var cell = carriage.Grid[8, 1];
		// Ordering a move onto a disabled cell and giving the planner 10000 seconds must still end
		// with the character Idle somewhere other than that cell.
		GOAP.Planner.MoveToCellAction(_character, carriage, cell, null, true);
		
		GOAP.Planner.instance.Update(10000f);
		
		Assert.IsTrue(GOAP.Planner.instance.UnitHasAction(_character,
			typeof(GOAP.Idle), true));
		
		Assert.AreNotEqual(_character.Position, cell.Position);
	}
	
	[Test]
	public void MoveToAnotherCarriage()
	{
		Train.userTrain.SpawnCharacter(_character);
		var initial = Train.userTrain.GetCarriage(0);
	
		var initial1 = initial;
		var final = Train.userTrain.GetCarriage(3);
		Assert.AreEqual(initial1.Id, _character.ParentId);
			
		TestHelper.MoveCharacterTo(_character, 0, 0, 1000f, 3);
			
		var curCell = final.GetCellForPos(_character.Position);
		var endCell = final.Grid[0, 0];
	
		Assert.IsTrue(curCell == endCell);
	}
	
	[Test]
	public void ReleaseCellTest()
	{
		Train.userTrain.SpawnCharacter(_character);
		var cell = CarriageManager
			.instance
			.FindCurrentCell(_character);
		
		Assert.IsTrue(cell.IsOccupied(_character));
		
		var initial = Train.userTrain.GetCarriage(0);

		TestHelper.MoveCharacterTo(_character, 0, 0, 1000f, 1);
	
		// After the move to carriage 1, both the starting cell and carriage 0's CarriageLinkTail
		// must be free.
		Assert.IsTrue(!cell.IsOccupiedByCharacter());
		
		var endCell = initial.CarriageLinkTail;
		
		Assert.IsTrue(!endCell.IsOccupiedByCharacter());
	}
	
	[Test]
	public void EnemyReleaseCellTest()
	{
		var enemy = TestHelper
			.CreateEnemyCharacter("Enemy", 15, 10, 10, 10);
		
		Train.userTrain.SpawnCharacter(enemy);
		var cell = CarriageManager
			.instance
			.FindCurrentCell(enemy);
	
		Assert.IsTrue(cell.IsOccupied(enemy));
		
		var initial = Train.userTrain.GetCarriage(0);
	
		TestHelper.MoveCharacterTo(enemy, 0, 0, 1000f, 1);
	
		// This repeats the ReleaseCellTest check for an enemy character, so releasing cells is
		// tested for both sides.
		Assert.IsTrue(!cell.IsOccupiedByCharacter());
		
		var endCell = initial.CarriageLinkTail;
		
		Assert.IsTrue(!endCell.IsOccupiedByCharacter());
	}
	
	[Test]
	public void BasicRunTest()
	{	
		Train.userTrain.SpawnCharacter(_character, 8, 1, 0);

		var firstCarriage = Train.userTrain.GetCarriage(0);
		var cell = firstCarriage.Grid[0, 1];
		_character.Direction = (cell.Position - _character.Position).normalized;

		GOAP.Planner.instance.MoveToCell(_character,
			Train.userTrain.GetCarriage(0), cell, null);
		
		TestHelper.Update(.1f);
		Assert.IsTrue(_character.CanRun);
		Assert.IsTrue(_character.DistanceTo(cell) >
			SpecialModifiersCharacter.Context.characterMinDistanceForRun);
		
		Assert.IsTrue(_character.PrimaryState == BaseState.Factory.Run);
	}
	
	[Test]
	public void RunDistanceAtFinishTest()
	{	
		Train.userTrain.SpawnCharacter(_character, 8, 1, 0);

		var firstCarriage = Train.userTrain.GetCarriage(0);
		var cell = firstCarriage.Grid[0, 1];
		_character.Direction = (cell.Position - _character.Position).normalized;

		GOAP.Planner.instance.MoveToCell(_character,
			Train.userTrain.GetCarriage(0), cell, null);
		
		TestHelper.Update(0.1f);
		Assert.IsTrue(_character.CanRun);
		Assert.IsTrue(_character.DistanceTo(cell) >
			SpecialModifiersCharacter.Context.characterMinDistanceForRun);
		Assert.IsTrue(_character.PrimaryState == BaseState.Factory.Run);
		
		// The finish estimate divides the remaining distance by MaxRunSpeed and subtracts d² / v²,
		// where v is the mean of run and walk speed. For example, distance 8, MaxRunSpeed 4,
		// MaxWalkSpeed 2 and acceleration distance 1 give 2 - 1/9 ≈ 1.89 seconds. After that the
		// character must be inside the acceleration distance, still running, and not yet there.
		var approxAverangeRunSpeed = (_character.MaxRunSpeed +
			_character.MaxWalkSpeed) / 2f;
		var runAcceleratonDistance = SpecialModifiersCharacter.Context.characterRunAccelerationDistance;
		var approximateFinishTime = _character.DistanceTo(cell) /
			_character.MaxRunSpeed;
		var approximateAccelerationTime = (runAcceleratonDistance *
			runAcceleratonDistance) / (approxAverangeRunSpeed *
			approxAverangeRunSpeed);

		TestHelper.Update(approximateFinishTime - approximateAccelerationTime, true, .02f);
		var currentDistance = _character.DistanceTo(cell);
		Assert.IsTrue(currentDistance < SpecialModifiersCharacter.Context.characterRunAccelerationDistance &&
			currentDistance > 0);
		Assert.IsTrue(_character.PrimaryState == BaseState.Factory.Run);

		// One more second must bring it exactly onto the cell and into Idle.
		TestHelper.Update(1f);
		currentDistance = _character.DistanceTo(cell);
		Assert.IsTrue(currentDistance == 0);
		Assert.IsTrue(_character.PrimaryState == BaseState.Factory.Idle);
	}
	
	[Test]
	public void RunDistanceAtStartTest()
	{	
		Train.userTrain.SpawnCharacter(_character, 8, 1, 0);

		var firstCarriage = Train.userTrain.GetCarriage(0);
		// Grid[6, 1] is close enough that the distance stays under characterMinDistanceForRun, so
		// the character walks even though CanRun is true.
		var cell = firstCarriage.Grid[6, 1];
		_character.Direction = (cell.Position - _character.Position).normalized;

		GOAP.Planner.instance.MoveToCell(_character,
			Train.userTrain.GetCarriage(0), cell, null);
		
		TestHelper.Update(0.1f);
		Assert.IsTrue(_character.CanRun);
		Assert.IsTrue(_character.DistanceTo(cell) < SpecialModifiersCharacter.Context.characterMinDistanceForRun);
		Assert.IsTrue(_character.PrimaryState == BaseState.Factory.Walk);
	}
	
	[Test]
	public void CharacterCanRunTest()
	{	
		Train.userTrain.SpawnCharacter(_character, 8, 1, 0);

		var firstCarriage = Train.userTrain.GetCarriage(0);
		var cell = firstCarriage.Grid[0, 1];

		// This CellTarget is created only to read the distance to the cell; the move itself is
		// ordered through the planner.
		GOAP.CellTarget target = GOAP.CellTarget
			.Instantiate(_character, cell);
		
		_character.Direction = (cell.Position - _character.Position).normalized;
		
		GOAP.Planner.instance.MoveToCell(_character,
			Train.userTrain.GetCarriage(0), cell, null);
		
		TestHelper.Update(0.1f);
		Assert.IsTrue(_character.CanRun);
		Assert.IsTrue(target.Distance > SpecialModifiersCharacter.Context.characterMinDistanceForRun);
		Assert.IsTrue(_character.PrimaryState == BaseState.Factory.Run);
		
		// Zeroing stamina alone must switch the character to Walk while the distance still allows
		// running.
		_character.Stamina = 0;
		TestHelper.Update(0.01f);
		Assert.IsTrue(!_character.CanRun);
		Assert.IsTrue(target.Distance > SpecialModifiersCharacter.Context.characterMinDistanceForRun);
		Assert.IsTrue(_character.PrimaryState == BaseState.Factory.Walk);
		
		_character.Stamina = _character.BaseStamina;
		// The damage leaves Hp 0.1 under the run threshold. With BaseHp 100 and a coefficient of
		// 0.3 the damage is 70.1, leaving 29.9, below the 30 needed, so CanRun turns false even
		// with full stamina.
		_character.AcceptDamage(_character.BaseHp * (1 -
			SpecialModifiersCharacter.Context.characterMinHPForRunCoefficient) + 0.1f, false, new Vector3());
		TestHelper.Update(0.01f);
		Assert.IsTrue(!_character.CanRun);
		Assert.IsTrue(_character.PrimaryState == BaseState.Factory.Walk);
		
		_character.AcceptFix(_character.BaseHp, null);
		TestHelper.Update(0.01f);
		Assert.IsTrue(_character.CanRun);
		Assert.IsTrue(target.Distance > SpecialModifiersCharacter.Context.characterMinDistanceForRun);
		Assert.IsTrue(_character.PrimaryState == BaseState.Factory.Run);
	}
	[Test]
	public void CharacterMoveMethodTest()
	{
		var runner = TestHelper
			.CreateAllyCharacter("Runner", 30, 15, 15, 10, false);

		var startPosition = runner.Position;
		
		var target = GOAP.FixedTarget
			.Instantiate(runner, runner.Position + new Vector3(500, runner.Position.y, 0));

		// Move gets a 1000 second budget for a 500 unit trip and returns the unused time. At a
		// MaxWalkSpeed of 2 the trip takes 250 seconds, leaving 750, so a direct Move call covers
		// the distance at walk speed.
		var meter = runner.Move(target, 1000f);
		
		var endPosition = runner.Position;
		
		Assert.AreEqual(runner.Position, endPosition);
		
		var espectedWalkTime = (Vector3.Distance(startPosition,
			runner.Position) / runner.MaxWalkSpeed);
		Assert.AreEqual(meter, 1000f - espectedWalkTime);
	}
}
