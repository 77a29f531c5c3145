/*
 * Tests turret tactical points: building one from an inline context or a stored one, keeping the
 * turret's position and direction in step with its point, the rule that the point works only while
 * a skilled gunner and a skilled hard worker both sit in their slots, target choice across a
 * train, and a planner-driven run that empties the weapon into a locomotive. Static helpers check
 * creation and build a ready point with both actors, and the targeting test depends on that helper
 * putting the point 20 units behind the carriage at index 2.
 */
using Damage;
using Damage.ProjectileBlocks;
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class TacticalPointTurretTest : BaseTest
{
	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();
	}


	[Test]
	public void CreationByFactoryTest()
	{
		Vector3 position = new Vector3(-1, 0, 1);
		float angle = 10;
		// The turret is described by an inline TurretContext with no holder, so TurretContext
		// falls back to this field.
		TurretExtensionContext container = new TurretExtensionContext()
		{
			turretContext = TestHelper.CreateTurretContext(2, 1)
		};

		// destructible is false here, yet CheckTurretPointCreation expects Destructible to be
		// true, because the turret extension sets it when it initializes with the point.
		TacticalPointContext context = new TacticalPointContext
		{
			side = ESide.Enemy,
			hp = 100,
			enabled = true,
			destructible = false,
			fixable = false,
			slots = new[]
			{
				new SlotContext
				{
					characterPrefab = null,
					attachmentNodeTransform = null,
					attackSector = 210,
					position = position,
					angle = angle
				}
			},
			ExtensionContext = container
		};

		TacticalPoint point = TacticalPoint.Factory.Instance.CreateModel(context);
		TacticalPointBasicTest.CheckCorrectCreation(point, context, false, null, null);
		CheckTurretPointCreation(point, container);
	}

	/// <summary>
	/// Shared by the creation tests: the point must carry a TurretExtensionLogic that starts
	/// inoperable, since no actors are attached yet, and the context must yield a
	/// TurretExtensionView not yet initialized.
	/// </summary>
	public static void CheckTurretPointCreation(TacticalPoint tacticalPoint, TurretExtensionContext context)
	{
		Assert.IsNotNull(tacticalPoint.LogicExtension);
		Assert.IsTrue(tacticalPoint.LogicExtension is TurretExtensionLogic);
		Assert.IsNotTrue(tacticalPoint.LogicExtension.IsOperable);
		Assert.IsTrue(tacticalPoint.Destructible);
		Assert.AreEqual(tacticalPoint.Kind, ETacticalPointKind.Turret);

		TacticalPointBaseViewExtension viewExtension = context.LoadView();
		Assert.IsNotNull(viewExtension);
		Assert.IsTrue(viewExtension is TurretExtensionView);
		Assert.IsNotTrue(viewExtension.IsInited);

		Turret turret = ((TurretExtensionLogic)tacticalPoint.LogicExtension).Turret;
		CheckTurretCreation(turret, context.TurretContext);
	}

	/// <summary>
	/// When the context names a weapon, or a weapon exists anyway, the turret's response range and
	/// minimum response range must equal the projectile move block's max and min distance;
	/// otherwise the turret must have no weapon.
	/// </summary>
	private static void CheckTurretCreation(Turret turret, TurretContext context)
	{
		Assert.IsTrue(turret.ViewUris == context.viewUri);

		Weapon weapon = turret.Weapon;
		if (!string.IsNullOrEmpty(context.weaponUri) || (weapon != null))
		{
			Assert.IsNotNull(weapon);
			Assert.IsTrue(Mathf.Approximately(turret.ResponseRange, weapon.ProjectileContext.moveBlockContext.maxDistance));
			Assert.IsTrue(Mathf.Approximately(turret.MinResponseRange, weapon.ProjectileContext.moveBlockContext.minDistance));
		}
		else
		{
			Assert.IsNull(turret.Weapon);
		}

		Assert.AreEqual(turret.Enabled, context.enabled);
		Assert.AreEqual(turret.ActionAngle, context.actionAngle);
		Assert.AreEqual(turret.RotationSpeed, context.rotationSpeed);
		Assert.IsTrue(turret.RangeWeaponUri ==context.weaponUri);
	}

	[Test]
	public void CreationFromPrefabTest()
	{
		TacticalPointContext context = TacticalPoint.Factory.Instance.GetContextFromUri("Database/System/TacticalPoints/Model/UnitTestContexts/TurretContextUnitTest");
		TacticalPoint point = TacticalPoint.Factory.Instance.CreateModel(context);
		TacticalPointBasicTest.CheckCorrectCreation(point, context, false, null, null);
		// The stored context's ExtensionContext is cast to TurretExtensionContext so the same
		// checks as the inline case apply.
		CheckTurretPointCreation(point, (TurretExtensionContext)context.ExtensionContext);
	}

	[Test]
	public void CreationFromPrefabUseUriTest()
	{
		TacticalPointContext context = TacticalPoint.Factory.Instance.GetContextFromUri("Database/System/TacticalPoints/Model/UnitTestContexts/TurretContextUnitTest");
		// The stored context must also name its extension holder by URI, because the direct holder
		// reference is cleared next.
		Assert.IsTrue(!string.IsNullOrEmpty(context.extensionHolderUri));

		TacticalPointBaseExtensionContextHolder extensionHolder = context.extensionHolder;
		// With the holder reference removed, CreateModel has only extensionHolderUri to reach the
		// extension.
		context.extensionHolder = null;

		TacticalPoint point = TacticalPoint.Factory.Instance.CreateModel(context);
		// The holder is restored before the checks so they read the extension context the model
		// was built from.
		context.extensionHolder = extensionHolder;
		TacticalPointBasicTest.CheckCorrectCreation(point, context, false, null, null);
		CheckTurretPointCreation(point, (TurretExtensionContext)context.ExtensionContext);
	}

	[Test]
	public void UpdateModelPositionDirectionTest()
	{
		TacticalPointContext context = TacticalPoint.Factory.Instance.GetContextFromUri("Database/System/TacticalPoints/Model/UnitTestContexts/TurretContextUnitTest");
		TacticalPoint point = TacticalPoint.Factory.Instance.CreateModel(context);
		Turret turret = ((TurretExtensionLogic)point.LogicExtension).Turret;
		// Right after creation the turret already matches the point, because initialization copies
		// both position and direction.
		Assert.IsTrue(Mathf.Approximately((turret.Position - point.Position).magnitude, 0f));
		Assert.IsTrue(Mathf.Approximately((turret.Direction - point.Direction).magnitude, 0f));

		point.Position = new Vector3(10, -105, 0.744f);
		// An update runs before each check so the change has passed from the point to its turret.
		point.Update(0.1f);
		Assert.IsTrue(Mathf.Approximately((turret.Position - point.Position).magnitude, 0f));

		point.Direction = new Vector3(0, -1, 0);
		point.Update(0.1f);
		Assert.IsTrue(Mathf.Approximately((turret.Direction - point.Direction).magnitude, 0f));
	}

	[Test]
	public void IsOperableTest()
	{
		TacticalPointContext context;
		TacticalPoint point = TestHelper.CreateTurretTacticalPoint(out context);
		Assert.IsNotTrue(point.LogicExtension.IsOperable);
		ITurretActorsProvider provider = ((TurretExtensionLogic)point.LogicExtension).ActorsProvider;
		// A fresh point has no actors, so both provider lookups give null.
		Assert.IsNotNull(provider);
		Assert.IsTrue(provider.GetHardWorker() == null);
		Assert.IsTrue(provider.GetCannoneer() == null);

		//add a character with a survive skill only for the hard worker slot
		Character character = TestHelper.CreateEnemyCharacter("grunt", 15, 10, 10, 10);
		// The character is registered because the provider resolves actors by id through
		// CharacterManager.
		CharacterManager.instance.Add(character);
		character.SurviveSkill.SkillLevel = 1;

		//try to attach. Should not be operable
		TacticalPointSlot slot = point.FindSlotForCharacter(character, 2, false, false);
		Assert.IsTrue(slot.Attach(character));
		// With only one role filled, no character is handed the turret; that happens only once
		// both are ready.
		Assert.IsTrue(character.Turret == null);
		Assert.IsNotTrue(point.LogicExtension.IsOperable);
		Assert.AreEqual(provider.GetHardWorker(), character);
		Assert.IsTrue(provider.GetCannoneer() == null);

		//add a character with a gunner skill
		Character shooter = TestHelper.CreateEnemyCharacter("shooter", 15, 10, 10, 10);
		CharacterManager.instance.Add(shooter);
		shooter.TurretSkill.SkillLevel = 1;

		//try to attach. Should be operable
		TacticalPointSlot shooterSlot = point.FindSlotForCharacter(shooter, 1, false, false);
		Assert.IsTrue(shooterSlot.Attach(shooter));
		Assert.IsTrue(point.LogicExtension.IsOperable);
		// Once both roles are filled, the same turret is given to both characters.
		Assert.AreEqual(shooter.Turret, ((TurretExtensionLogic)point.LogicExtension).Turret);
		Assert.AreEqual(character.Turret, ((TurretExtensionLogic)point.LogicExtension).Turret);
		Assert.AreEqual(provider.GetHardWorker(), character);
		Assert.AreEqual(provider.GetCannoneer(), shooter);

		//after removing a gunner the point should not be operable
		shooterSlot.Detach(shooter);
		Assert.IsTrue(provider.GetCannoneer() == null);
		Assert.IsNotTrue(point.LogicExtension.IsOperable);
		// Leaving either slot makes the point inoperable, so the turret is taken from both
		// characters, not only from the one who left.
		Assert.IsTrue(shooter.Turret == null);
		Assert.IsTrue(character.Turret == null);

		//after attaching again the gunner the point should be operable
		shooterSlot.Attach(shooter);
		Assert.AreEqual(provider.GetCannoneer(), shooter);
		Assert.IsTrue(point.LogicExtension.IsOperable);
		Assert.AreEqual(shooter.Turret, ((TurretExtensionLogic)point.LogicExtension).Turret);
		Assert.AreEqual(character.Turret, ((TurretExtensionLogic)point.LogicExtension).Turret);

		//after removing again a hardworker the point should not be operable
		slot.Detach(character);
		Assert.IsTrue(provider.GetHardWorker() == null);
		Assert.IsNotTrue(point.LogicExtension.IsOperable);
		Assert.IsTrue(shooter.Turret == null);
		Assert.IsTrue(character.Turret == null);


		//after attaching again the hardworker the point should be operable
		slot.Attach(character);
		Assert.AreEqual(provider.GetHardWorker(), character);
		Assert.IsTrue(point.LogicExtension.IsOperable);
		Assert.AreEqual(shooter.Turret, ((TurretExtensionLogic)point.LogicExtension).Turret);
		Assert.AreEqual(character.Turret, ((TurretExtensionLogic)point.LogicExtension).Turret);


		Character hardworker2 = TestHelper.CreateEnemyCharacter("grunt2", 15, 10, 10, 10);
		hardworker2.SurviveSkill.SkillLevel = 1;
		
		//switch characters although they have to be attached to the same slots
		shooterSlot.Detach(shooter);
		// hardworker2 has only the survive skill, so in the gunner's slot the cannoneer id stays
		// -1 and the point stays inoperable while the first hard worker remains.
		shooterSlot.Attach(hardworker2);

		Assert.AreEqual(provider.GetHardWorker(), character);
		Assert.IsTrue(provider.GetCannoneer() == null);
		Assert.IsNotTrue(point.LogicExtension.IsOperable);
		Assert.IsTrue(shooter.Turret == null);
		Assert.IsTrue(character.Turret == null);

		//restore
		shooterSlot.Detach(hardworker2);
		shooterSlot.Attach(shooter);

		Character gunner2 = TestHelper.CreateEnemyCharacter("shooter2", 15, 10, 10, 10);
		gunner2.TurretSkill.SkillLevel = 1;
		//switch gunner and hardworker
		slot.Detach(character);
		// gunner2 has only the gunner skill, so the hard worker role stays empty, the shooter
		// keeps the cannoneer role, and the turret stays taken from both, as it was when character
		// left.
		slot.Attach(gunner2);
		Assert.IsTrue(provider.GetHardWorker() == null);
		Assert.AreEqual(provider.GetCannoneer(), shooter);
		Assert.IsNotTrue(point.LogicExtension.IsOperable);
		Assert.IsTrue(shooter.Turret == null);
		Assert.IsTrue(character.Turret == null);

		//restore
		slot.Detach(gunner2);
		slot.Attach(character);
		Assert.IsTrue(point.LogicExtension.IsOperable);
		Assert.AreEqual(shooter.Turret, ((TurretExtensionLogic)point.LogicExtension).Turret);
		Assert.AreEqual(character.Turret, ((TurretExtensionLogic)point.LogicExtension).Turret);
		Assert.AreEqual(provider.GetHardWorker(), character);
		Assert.AreEqual(provider.GetCannoneer(), shooter);
	}

	/// <summary>
	/// Builds a ready turret point: registers it, attaches a hard worker and a cannoneer placed on
	/// its slot, creates a train and appends a turret carriage, then moves the point to 20 units
	/// back along z from the carriage at index 2.
	/// </summary>
	public static TacticalPoint CreateTurretTacticalPointWithTrainAndCharacters(out Character cannoneer, out Character hardWorker)
	{
		TacticalPointContext context;
		TacticalPoint point = TestHelper.CreateTurretTacticalPoint(out context);
		TacticalPointManager.instance.Add(point);

		hardWorker = TestHelper.CreateEnemyCharacter("grunt", 15, 10, 10, 10);
		CharacterManager.instance.Add(hardWorker);
		hardWorker.SurviveSkill.SkillLevel = 1;
		hardWorker.EnableTrainEntering = false;
		TacticalPointSlot slot = point.FindSlotForCharacter(hardWorker, 2, false, false);
		slot.Attach(hardWorker);

		cannoneer = TestHelper.CreateEnemyCharacter("shooter", 15, 10, 10, 10);
		CharacterManager.instance.Add(cannoneer);
		cannoneer.TurretSkill.SkillLevel = 1;
		cannoneer.EnableTrainEntering = false;
		slot = point.FindSlotForCharacter(cannoneer, 1, false, false);
		cannoneer.Position = slot.Position;
		slot.Attach(cannoneer);

		// The point must already be operable before the train is built, so the turret is handed to
		// both actors.
		Assert.IsTrue(point.LogicExtension.IsOperable);
		TestHelper.CreateTrain(100, 5, 3, 3, 1);

		Carriage carriage = TestHelper.CreateCarriageWithTurret(2, 1, -180, 180);
		Train.userTrain.AddCarriage(carriage);
		Carriage secondCarriage = Train.userTrain.GetCarriage(2);
		Vector3 pos = secondCarriage.Position;
		pos.z -= 20;
		SetTacticalPointPosition(point, pos);
		return point;
	}

	/// <summary>
	/// Moves the point, then puts each attached actor on its slot's new position, and runs a short
	/// update so the turret takes up the new position.
	/// </summary>
	public static void SetTacticalPointPosition(TacticalPoint tp, Vector3 position)
	{
		tp.Position = position;

		for (int i = 0; i < tp.SlotsCount; i++)
		{
			TacticalPointSlot slot = tp.GetSlot(i);
			IAttachable attachable = slot.Attached;
			if (attachable != null)
			{
				attachable.Position = slot.Position;
			}
		}
		tp.Update(0.01f);
	}

	[Test]
	public void TurretTargetingTest()
	{
		Character cannoneer;
		Character hardworker;
		TacticalPoint point = CreateTurretTacticalPointWithTrainAndCharacters(out cannoneer, out hardworker);
		Carriage tail = Train.userTrain.GetCarriage(Train.userTrain.Count - 1);
		Carriage turreted = Train.userTrain.GetCarriage(2);

		// The turret is reached through the cannoneer, which works only because both actors are
		// attached and ready.
		Turret turret = (Turret)cannoneer.Turret;
		turret.Weapon.DispersionSector = 5;
		turret.MinResponseRange = 8;
		// With a response band of 8 to 26 units, the later moves test range: the point starts 20
		// units behind carriage 2, moves to 25, then to 35, which is beyond 26.
		turret.ResponseRange = 26;
		Vector3 target;
		Cell cell;
		// With no characters on board, the tail carriage's turret is the chosen target and its
		// cell the chosen cell.
		Assert.IsTrue(TurretHelper.FindTheBestTargetInTheTrain(turret, Train.userTrain, out target, out cell));
		Assert.IsTrue(Mathf.Approximately((target - tail.Turret.Position).magnitude, 0));
		Assert.AreEqual(cell, tail.GetCellForPos(tail.Turret.Position));

		// With the tail at zero hp, the choice moves to the locomotive.
		tail.Hp = 0;
		Assert.IsTrue(TurretHelper.FindTheBestTargetInTheTrain(turret, Train.userTrain, out target, out cell));
		Carriage locomotive = Train.userTrain.Locomotive;
		Assert.IsTrue(Mathf.Approximately((target - locomotive.Position).magnitude, 0));
		Assert.AreEqual(cell, locomotive.GetCellForPos(locomotive.Position));

		// The same locomotive target is expected even with the train's Locomotive reference
		// cleared, and the reference is restored afterwards.
		Train.userTrain.Locomotive = null;
		Assert.IsTrue(TurretHelper.FindTheBestTargetInTheTrain(turret, Train.userTrain, out target, out cell));
		Assert.IsTrue(Mathf.Approximately((target - locomotive.Position).magnitude, 0));
		Assert.AreEqual(cell, locomotive.GetCellForPos(locomotive.Position));
		Train.userTrain.Locomotive = locomotive;

		//set enemy on the top of the turret
		Cell[] windows = turreted.WindowPoints;
		Cell targetCell = windows[0];

		Character player = TestHelper.CreateAllyCharacter("steroid", 30, 15, 15, 10, false);
		// An ally standing in a window cell of carriage 2 must now take priority over the carriage
		// targets.
		Train.userTrain.SpawnCharacter(player, targetCell, 2);

		Assert.IsTrue(TurretHelper.FindTheBestTargetInTheTrain(turret, Train.userTrain, out target, out cell));
		Assert.IsTrue(Mathf.Approximately((target - targetCell.Position).magnitude, 0));
		Assert.AreEqual(cell, targetCell);

		Cell cellPriority = targetCell;
		//set another character on the tail
		Carriage tooltip = Train.userTrain.GetCarriage(4);
		windows = tooltip.WindowPoints;
		targetCell = windows[0];

		player = TestHelper.CreateAllyCharacter("steroid1", 30, 15, 15, 10, false);
		Train.userTrain.SpawnCharacter(player, targetCell, 4);
		Assert.IsTrue(TurretHelper.FindTheBestTargetInTheTrain(turret, Train.userTrain, out target, out cell));
		Assert.IsTrue(Mathf.Approximately((target - cellPriority.Position).magnitude, 0));
		Assert.AreEqual(cell, cellPriority);

		//but if the tail is hurt, it becomes the best target
		tooltip.Hp -= 10;
		Assert.IsTrue(TurretHelper.FindTheBestTargetInTheTrain(turret, Train.userTrain, out target, out cell));
		Assert.IsTrue(Mathf.Approximately((target - targetCell.Position).magnitude, 0));
		Assert.AreEqual(cell, targetCell);

		//move away enemy
		Vector3 pos = turreted.Position;
		// At 25 units behind carriage 2 the expected target goes back to its window cell even
		// though carriage 4 is hurt.
		pos.z -= 25;
		SetTacticalPointPosition(point, pos);
		Assert.IsTrue(TurretHelper.FindTheBestTargetInTheTrain(turret, Train.userTrain, out target, out cell));
		Assert.IsTrue(Mathf.Approximately((target - cellPriority.Position).magnitude, 0));
		Assert.AreEqual(cell, cellPriority);

		//move away too much...
		pos.z -= 10;
		SetTacticalPointPosition(point,pos);
		Assert.IsNotTrue(TurretHelper.FindTheBestTargetInTheTrain(turret, Train.userTrain, out target, out cell)); 
	}

	[Test]
	public void FullCharacterBehaviourTest()
	{
		StubUnitTestPhysics physics = new StubUnitTestPhysics();
		// Projectile collisions go through a stub, which is then told the locomotive wall is what
		// gets hit from the turret's cannon position.
		BlockProjectileManager.instance.BaseCollisionPhysics = physics;

		Character cannoneer = TestHelper.CreateEnemyCharacter("cannon", 15, 10, 10, 10);
		CharacterManager.instance.Add(cannoneer);
		cannoneer.TurretSkill.SkillLevel = 1;
		cannoneer.EnableTrainEntering = false;

		Character hardWorker = TestHelper.CreateEnemyCharacter("work", 15, 10, 10, 10);
		CharacterManager.instance.Add(hardWorker);
		hardWorker.SurviveSkill.SkillLevel = 1;
		hardWorker.EnableTrainEntering = false;

		NodesPathfinder pathfinder = new NodesPathfinder();
		MiniGame miniGame = TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph( new[] { cannoneer, hardWorker }, pathfinder, "Database/System/TacticalPoints/Model/UnitTestContexts/TurretContextUnitTest", new Vector3(-20, 0, -49), 20);
		WaypointNode[] nodes = miniGame.AllNodes;
		// The mini game graph is built with the turret point from the stored context, and node 1
		// holds that point.
		TacticalPoint turretTacticalPoint = nodes[1].TacticalPoint;
		Turret turret = ((TurretExtensionLogic)turretTacticalPoint.LogicExtension).Turret;

		Carriage locomotive = Train.userTrain.Locomotive;
		physics.AddDamagealbeForPosition(locomotive.Wall, turretTacticalPoint.Position, turret.CannonOffsetPosition);

		// The hard worker starts at node 4, away from the slots, so both actors must be moved
		// there by the planner after capture.
		WaypointNode node = miniGame.AllNodes[4];
		hardWorker.MiniGameData.SetCurrentNode(node);
		hardWorker.Position = node.GetWorldPosition();

		Planner.instance.CaptureTrain(cannoneer);
		Planner.instance.CaptureTrain(hardWorker);

		float locomotiveHp = locomotive.Hp;
		Assert.IsTrue(turret.Weapon.HasBullets);
		Assert.IsTrue(turret.IsAbleToAim());
		// Not yet operable, because neither actor is in a slot before the updates run.
		Assert.IsNotTrue(turretTacticalPoint.LogicExtension.IsOperable);
		//give some time to move cannoneer and hard worker to the slots
		TestHelper.Update(10f, false, 0.02f, false);
		Assert.IsTrue(turretTacticalPoint.LogicExtension.IsOperable);

		//all bullets must be used and target killed
		Assert.IsNotTrue(turret.Weapon.HasBullets);
		Assert.IsNotTrue(turret.IsAbleToAim());
		// The locomotive's hp must be lower than the value recorded before the run.
		Assert.IsTrue(locomotiveHp > locomotive.Hp);
	}
}
