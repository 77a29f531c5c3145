/*
 * Tests repair of damaged carriages through fix points, on a train that SetupTest rebuilds before
 * each test with the default fire context cleared. Damage given to a carriage creates fix points,
 * which the tests read back from FixManager by carriage Id. The planner's Fix action, or idle
 * behaviour during TestHelper.Update, then repairs them. The tests cover a full repair, carriages
 * made only of disabled cells, fire near a point, and blocked neighbour cells. They also cover
 * characters standing on a point, fire disabling and re-enabling a point, and FixPrecondition.
 * UpdateTrainWithCoal steps the locomotive's engine and the train in fixed 0.02-second steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GOAP;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

[TestFixture(Category = "FixTests")]
public class FixTests : BaseTest
{
	public FixTests()
	{

	}

	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();

		// Clearing Fire.Factory.defaultContext happens after the train is built, in every test.
		TestHelper.CreateTrain(800, 3, 7);
		Fire.Factory.defaultContext = null;
	}


	[Test]
	public void Fix()
	{
		var fixAllyCharacter = TestHelper.CreateHiLevelFixAllyCharacter("testCharacter", 15, 15, 15, 15);
		Train.userTrain.SpawnCharacter(fixAllyCharacter);

		bool isComplete = false;

		var carriage = Train.userTrain.GetCarriage(0);
		// Damage of 49% of BaseHp creates fix points in carriage 0, and the test repairs the first
		// one.
		carriage.AcceptDamage(carriage.BaseHp * 0.49f, false, Vector3.zero);

		var fixPoints = Singleton<FixManager>.instance.Entities(carriage.Id);
		var fixPoint = fixPoints[0];

		// The Hp lost must equal exactly the damage given, within 0.001.
		Assert.IsTrue(Math.Abs(carriage.BaseHp - carriage.Hp - carriage.BaseHp * 0.49f) < 0.001f);

		Singleton<Planner>.instance.Fix(fixAllyCharacter, carriage, fixPoint, u => { isComplete = true; }, null);
		// The long update lets the Fix order run to completion and call the callback.
		Singleton<Planner>.instance.Update(1000.0f);

		Assert.IsTrue(isComplete);
		Assert.IsTrue(Math.Abs(carriage.BaseHp - carriage.Hp) < 0.001f);

		// A further TestHelper.Update is needed before the checks below. After it, the carriage
		// has no fix points left and the character is neither running Fix nor in the Fix primary
		// state.
		TestHelper.Update(1, true);

		var fixPoints2 = Singleton<FixManager>.instance.Entities(carriage.Id);
		Assert.IsTrue(fixPoints2.Count == 0);
		Assert.IsTrue(!Singleton<Planner>.instance.UnitHasAction(fixAllyCharacter, typeof(GOAP.Fix)));
		Assert.AreNotEqual(fixAllyCharacter.PrimaryState, BaseState.Factory.Fix);
	}

	[Test]
	public void SpawnFixPointInDisabledCell()
	{
		// A 9-by-3 carriage in which every cell is built as ECellType.Disabled below.
		var carriageContext = new CarriageContext()
		{
			viewUri = null,
			name = "carriage",
			hp = 10000,
			width = 3,
			length = 9,
			armorDensity = 0.4f,
			armorThickness = 100,
			wallEvasion = 0,
			acceptDamageCoeff = 1,
			durability = 0,
			floorCoeff = 1.0f
		};

		List<CellContext> cellsContext = new List<CellContext>();
		for (int i = 0; i < carriageContext.length; i++)
		{
			for (int j = 0; j < carriageContext.width; j++)
			{
				cellsContext.Add(new CellContext()
				{
					column = i,
					row = j,
					cellType = ECellType.Disabled
				});
			}
		}

		carriageContext.Cells = cellsContext.ToArray();

		// The carriage is created directly from its context and is not added to the user train.
		var carriage = Carriage.Factory.Instance.CreateModel(carriageContext);

		carriage.AcceptDamage(carriage.BaseHp * 0.35f, false, Vector3.zero);

		// With no enabled cell, damage creates no fix points in any carriage. SpawnFixPoint at the
		// origin returns null.
		Assert.IsTrue(Singleton<FixManager>.instance.Entities().Count == 0);
		Assert.IsTrue(!carriage.HasFireAround(carriage.Grid[6, 0], 10));

		Assert.IsTrue(carriage.SpawnFixPoint(Vector3.zero) == null);
	}

	[Test]
	public void FixPointWorksInFireZone()
	{
		var fixAllyCharacter = TestHelper.CreateHiLevelFixAllyCharacter("Mr.Anderson", 10, 6, 6, 15);
		Train.userTrain.SpawnCharacter(fixAllyCharacter);

		var carriage = Train.userTrain.GetCarriage(0);

		// A small fire is spawned in cell (2, 1) and the damage lands at the same spot. The fix
		// point is then moved onto that cell.
		var cell = carriage.Grid[2, 1];
		carriage.SpawnFire(cell.Position, FireType.Small);
		carriage.AcceptDamage(carriage.BaseHp * 0.35f, false, cell.Position);

		var fixPoints = Singleton<FixManager>.instance.Entities(carriage.Id);
		var fixPoint = fixPoints[0];
		fixPoint.Position = cell.Position;

		// The point is within the character's response range, so distance alone would not stop a
		// repair.
		Assert.IsTrue(Vector3.Distance(fixAllyCharacter.Position, fixPoint.Position) <= fixAllyCharacter.ResponseRange);

		TestHelper.Update(2.0f, true);

		// After two seconds the point is still damaged, no Fix action runs and the carriage still
		// holds exactly one character.
		Assert.IsTrue(fixPoint.Hp > 0.0f);
		Assert.IsTrue(!Singleton<Planner>.instance.UnitHasAction(fixAllyCharacter, typeof(GOAP.Fix)));
		Assert.IsTrue(Singleton<CharacterManager>.instance.GetCountForParent(carriage.Id) == 1);
	}

	[Test]
	public void FixBlockedPoint()
	{
		var characterFromPoint = TestHelper.CreateHiLevelFixAllyCharacter("player0", 15, 15, 15, 15);
		var character10 = TestHelper.CreateHiLevelFixAllyCharacter("player1", 15, 15, 15, 15);
		var character01 = TestHelper.CreateHiLevelFixAllyCharacter("player2", 15, 15, 15, 15);
		var characterForFix = TestHelper.CreateHiLevelFixAllyCharacter("player3", 15, 15, 15, 15);


		// Three characters occupy the three cells next to cell (0, 0), each with TurretSupport
		// behaviour, and a fourth is spawned to do the repair.
		Train.userTrain.SpawnCharacter(characterFromPoint, 1, 1, 0);
		Train.userTrain.SpawnCharacter(character10, 0, 1, 0);
		Train.userTrain.SpawnCharacter(character01, 1, 0, 0);

		characterFromPoint.Behavior = ECharacterBehavior.TurretSupport;
		character10.Behavior = ECharacterBehavior.TurretSupport;
		character01.Behavior = ECharacterBehavior.TurretSupport;

		Train.userTrain.SpawnCharacter(characterForFix);

		var carriage = Train.userTrain.GetCarriage(0);

		var cell00 = carriage.Grid[0, 0];

		carriage.AcceptDamage(carriage.BaseHp * 0.35f, false, cell00.Position);
		var fixPoints = Singleton<FixManager>.instance.Entities(carriage.Id);
		var fixPoint = fixPoints[0];
		fixPoint.Position = cell00.Position;

		// The variable names do not match the grid indices. The asserts pair each cell with the
		// character spawned into it.
		var cell10 = carriage.Grid[1, 1];
		var cell01 = carriage.Grid[0, 1];
		var cell11 = carriage.Grid[1, 0];

		Assert.IsTrue(cell10.IsOccupied(characterFromPoint));
		Assert.IsTrue(cell01.IsOccupied(character10));
		Assert.IsTrue(cell11.IsOccupied(character01));

		// The Fix order gets null callbacks, so only positions and Hp are checked afterwards.
		Singleton<Planner>.instance.Fix(characterForFix, carriage, fixPoint, null, null);

		Singleton<Planner>.instance.Update(1000.0f, false);

		// The repairer must not end up in any of the three occupied cells.
		var cell = carriage.GetCellForPos(characterForFix.Position);
		Assert.AreNotEqual(cell, cell10);
		Assert.AreNotEqual(cell, cell01);
		Assert.AreNotEqual(cell, cell11);

		// Carriage damage is still the full 35%, so the blocked point was not repaired.
		float cellDamage = carriage.BaseHp - carriage.Hp;
		Assert.IsTrue(Math.Abs(cellDamage - carriage.BaseHp * 0.35f) < 0.001f);
	}

	//fix point can be overlapped with pathfinding character
	[Test]
	public void CharacterInFixPointTest()
	{
		var character = TestHelper.CreateHiLevelFixAllyCharacter("Mr.Anderson", 10, 16, 16, 15);
		Train.userTrain.SpawnCharacter(character);
		// HoldHosition behaviour is set after spawning.
		character.Behavior = ECharacterBehavior.HoldHosition;

		var carriage = Train.userTrain.GetCarriage(0);

		var cell = carriage.Grid[0, 0];
		carriage.AcceptDamage(carriage.BaseHp * 0.35f, false, cell.Position);
		var fixPoints = Singleton<FixManager>.instance.Entities(carriage.Id);
		var fixPoint = fixPoints[0];
		// The fix point is moved onto the character and occupies cell (0, 0), so both share one
		// position.
		fixPoint.Position = character.Position;
		cell.Occupy(fixPoint);
		Assert.IsTrue(Vector3.Distance(character.Position, fixPoint.Position) <= 0.0001f);
		Assert.IsTrue(Singleton<FixManager>.instance.Entities(carriage.Id).Count == 1);

		// The character must have left cell (0, 0) within three seconds.
		TestHelper.Update(3.0f, true);

		//should be moved from point position
		Assert.AreNotEqual(Singleton<CarriageManager>.instance.FindCurrentCell(character).Position, cell.Position);


		// A second hit at the character's new cell creates a second fix point, taken at index 1.
		// That point is placed at and occupies that cell.
		var carrCell = Singleton<CarriageManager>.instance.FindCurrentCell(character);
		carriage.AcceptDamage(carriage.BaseHp * 0.35f, false, carrCell.Position);
		fixPoints = Singleton<FixManager>.instance.Entities(carriage.Id);
		Assert.IsTrue(Singleton<FixManager>.instance.Entities(carriage.Id).Count == 2);
		var fixPoint2 = fixPoints[1];
		fixPoint2.Position = carrCell.Position;

		var cell2 = carriage.GetCellForPos(fixPoint2.Position);
		cell2.Occupy(fixPoint2);

		// After fifteen seconds both points still have Hp above zero. The character has stayed in
		// cell2 instead of moving off it.
		TestHelper.Update(15, true);

		Assert.AreEqual(Singleton<FixManager>.instance.GetCountForParent(carriage.Id), 2);
		Assert.IsTrue(fixPoint2.Hp > 0.0f);
		Assert.IsTrue(fixPoint.Hp > 0.0f);
		Assert.AreNotEqual(Singleton<CarriageManager>.instance.FindCurrentCell(character).Position, cell.Position);
		Assert.AreEqual(Singleton<CarriageManager>.instance.FindCurrentCell(character).Position, cell2.Position);
	}


	[Test]
	public void FixPointDisabledByFireAndEnabledAfter()
	{
		// Arrange
		Train.userTrain = TestHelper.CreateTrain(800, 3, 7);
		Fire.Factory.defaultContext = null;
		var carriage = Train.userTrain.GetCarriage(0);

		Assert.IsTrue(FixManager.instance.Entities().Count == 0);

		// Damage of 27% of BaseHp at cell (1, 1) must create exactly one fix point.
		carriage.AcceptDamage(carriage.BaseHp * 0.27f, false, carriage.Grid[1, 1].Position);
		var fixPoints = Singleton<FixManager>.instance.Entities(carriage.Id);
		Assert.IsTrue(fixPoints.Count == 1);
		
		var fixPoint = fixPoints[0];
		var fixPointCell = carriage.GetCellForPos(fixPoint.Position);
		carriage.SpawnFire(fixPointCell.Position, FireType.Small);
		var fires = FireManager.instance.Entities(carriage.Id);
		Assert.IsTrue(fires.Count == 1);
		
		var fire = fires[0];
		var cell = carriage.GetCellForPos(fire.Position);
		// UpdateFixPointState re-evaluates the points around the fire's cell, which leaves this
		// point Disabled.
		carriage.UpdateFixPointState(cell);

		Assert.IsTrue(Vector3.Distance(fixPoint.Position, fire.Position) <= 1.5f);
		Assert.AreEqual(fixPoint.PrimaryState, BaseState.Factory.Disabled);
		
		TestHelper.Update(1.0f, true);
		// The Hp is recorded after a one-second update so the Fix order below can be checked
		// against it.
		float oldFixHp = fixPoint.Hp;
		
		var character = TestHelper.CreateHiLevelFixAllyCharacter("Ally_1", 10, 6, 6, 15);
		Train.userTrain.SpawnCharacter(character, carriage.Grid[1, 0], 0);
		
		Singleton<Planner>.instance.Fix(character, carriage, fixPoint, null, null, true);
		Singleton<Planner>.instance.Update(0.5f, false);
		
		// not healing on disabled point
		Assert.AreEqual(fixPoint.Hp, oldFixHp);

		// Act - put out fire and update
		int isenabled = 0;
		int isfixed = 0;

		// The handler is attached only after the point is already Disabled. It counts just the
		// later changes to EnabledState and UnderRepairState.
		fixPoint.OnPrimaryStateChanged += (newState, previousState) =>
		{
			if(newState is EnabledState)
				isenabled++;
			else if(newState is UnderRepairState)
				isfixed++;
		};
		
		// The fire is released from its cell, removed from FireManager and destroyed, leaving the
		// fix point in place.
		fixPointCell.Release(fire);
        FireManager.instance.Remove(fire);
        fire.Destroy();

        Assert.IsTrue(FixManager.instance.Entities(carriage.Id).Count == 1);
		
		// Re-evaluating the cell without the fire moves the point to Enabled once and not yet to
		// UnderRepair.
		carriage.UpdateFixPointState(cell);
		
		// Assert
		Assert.IsTrue(FireManager.instance.Entities(carriage.Id).Count == 0);
		Assert.AreEqual(isenabled, 1);
		Assert.AreEqual(isfixed, 0);

		// A new Fix order with a 10.5-second update must bring the point into UnderRepair once,
		// with no further Enabled change.
		Singleton<Planner>.instance.Fix(character, carriage, fixPoint, null, null, true);
		TestHelper.Update(10.5f);

		Assert.AreEqual(isenabled, 1);
		Assert.AreEqual(isfixed, 1);
	}

	[Test]
	public void FixPrecondition()
	{
		var character = TestHelper.CreateHiLevelFixAllyCharacter("Ally_1", 10, 6, 6, 15);
		Train.userTrain.SpawnCharacter(character);
		Assert.IsTrue(TestHelper.MoveCharacterTo(character, 1, 1, 50));

		var carriage = Train.userTrain.GetCarriage(0);
		var cell = carriage.Grid[0, 0];
		carriage.AcceptDamage(carriage.BaseHp * 0.27f, false, cell.Position);
		var fixPoints = Singleton<FixManager>.instance.Entities(carriage.Id);
		Assert.IsTrue(fixPoints.Count == 1);
		var fixPoint = fixPoints[0];
		fixPoint.Position = cell.Position;
		// The point is forced to Disabled before the precondition is created. While it stays
		// Disabled, NextAction is null.
		fixPoint.PrimaryState = BaseState.Factory.Disabled;
		Assert.IsTrue(fixPoint.Hp > 0.0f);

		var precondition = GOAP.FixPrecondition.Instantiate(character);

		Assert.IsNull(precondition.NextAction);

		// After the point is enabled and 0.1 seconds pass, the point may already be UnderRepair,
		// and NextAction must no longer be null.
		fixPoint.PrimaryState = BaseState.Factory.Enabled;
		TestHelper.Update(0.1f, true);

		Assert.IsTrue(fixPoint.PrimaryState == BaseState.Factory.Enabled || fixPoint.PrimaryState == BaseState.Factory.UnderRepair);
		Assert.IsNotNull(precondition.NextAction);
	}

	[Test]
	public void FixPointWheelTest()
	{
	}

	[Test]
	public void FixPointBoilerTest()
	{
	}

	/// <summary>
	/// Steps the simulation in 0.02-second slices, adding 5 coal to the engine before each engine
	/// and train update.
	/// </summary>
	private void UpdateTrainWithCoal(float dt)
	{
		float steps = dt / 0.02f;
		// The loop compares an int with a float, so a fractional step count rounds up. For dt
		// 0.05, steps is 2.5, the loop runs for i = 0, 1 and 2, and three slices run, 0.06 seconds
		// in all.
		for (int i = 0; i < steps; i++)
		{
			Train.userTrain.Locomotive.Engine.AddCoal(5f);
			Train.userTrain.Locomotive.Engine.Update(0.02f);
			Train.userTrain.Update(0.02f);
		}
	}
}
