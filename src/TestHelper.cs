/*
 * Builds test fixtures (trains, carriages, characters, weapons, turrets, fire, heal zones and
 * tactical points) through the game's factories, and drives the simulation forward by hand.
 * CreateTrain stores its train in the static Train.userTrain, which the index-based
 * MoveCharacterTo and every Update step then read, so a test must create a train before moving
 * characters or updating. Update advances GameTime.time and calls the planner, the train and the
 * manager singletons in a fixed order, with a long step split into shorter ones. MoveCharacterTo
 * and TimeToReachConditionWithGOAP are built on Update. LoadTestGlobalVariables swaps the global
 * modifier contexts for test values.
 */
using Damage.ProjectileBlocks;
using GOAP;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// helper for unit tests
/// </summary>
public static class TestHelper
{
	/// <summary>
	/// Base UIDs used in every melee-weapon ItemSelector below, for allies and enemies alike.
	/// </summary>
	const int FistsItemBaseUID = 86;
	/// <summary>
	/// Base UIDs used in every ranged-weapon ItemSelector below.
	/// </summary>
	const int RevolverItemBaseUID = 78;

	public static Railroad CreateEmptyRailroad()
	{
		return
			Railroad.Factory.Instance.CreateModel(new RailroadContext());
	}

	public static Train CreateTrain(float carriageHP, int carriageCount, int cols, int rows, Train.ECarriageAlignType alignType)
	{
		// Forwards to the main overload, so the default of one tender applies and the first
		// carriage gets it.
		return CreateTrain(carriageHP, carriageCount, cols, rows);
	}

	public static Train CreateTrain(float carriageHP = 100, int carriageCount = 5, int cols = 7, int rows = 3, int tendersCount = 1)
	{
		var train = Train.Factory.Instance.CreateModel(new TrainContext { name = "TestTrain" });
		// Carriage 0 becomes the locomotive. The post-decrement gives a tender to the first
		// tendersCount carriages: with 5 carriages and tendersCount 2, carriages 0 and 1 get one
		// and carriages 2 to 4 do not.
		for (var i = 0; i < carriageCount; i++)
		{
			var carriage = CreateCarriage("Carriage " + i, carriageHP, cols, rows, i==0, tendersCount-- > 0);
			train.AddCarriage(carriage);
		}
		// Global state that MoveCharacterTo, Update and KillCharacter-style tests depend on; a
		// later call replaces it.
		Train.userTrain = train;
		return train;
	}

	/// <summary>
	/// Move character with planner. Runs planner and waiting while the character is not moved to the certain position.
	/// </summary>
	/// <param name="character">character</param>
	/// <param name="cell">position to move</param>
	/// <param name="dTime">game update step</param>
	/// <param name="carriage">the expected carriage</param>
	/// <returns>Returns true, if the character is moved to the certain position</returns>
	public static bool MoveCharacterTo(Character character, Cell cell, float dTime, int carriage = -1)
	{
		// Without a carriage index the cell's own carriage is used.
		var c = carriage < 0 ? CarriageManager.instance.GetById(cell.ParentId) : Train.userTrain.GetCarriage(carriage);
		// Passes maxDeltaTime 0, so Update runs one step of the whole dTime.
		return MoveCharacterTo(character, c, cell.column, cell.row, dTime, 0);
	}

	public static bool MoveCharacterTo(Character character, int col, int row, float speedTime = 0, int carriage = 0, float maxDeltaTime = 0)
	{
		// The carriage is looked up by index in Train.userTrain, and with the default speedTime of
		// 0 the single Update step has zero length.
		return MoveCharacterTo(character, Train.userTrain.GetCarriage(carriage), col, row, speedTime, maxDeltaTime);
	}

	/// <summary>
	/// Asks the planner for the move and then runs exactly one Update call, so the character must
	/// arrive within that time. Success needs all of these: a current cell, matching column and
	/// row, the character's parent being carriage c, and a position within 0.0001 of the cell
	/// centre.
	/// </summary>
	static bool MoveCharacterTo(Character character, Carriage c, int col, int row, float dTime, float maxDeltaTime)
	{
		Planner.instance.MoveToCell(character, c, c.Grid[col, row]);
		// plannerOnly true runs only the planner and the train, and idle false keeps idle actions
		// from being queued.
		Update(dTime, false, maxDeltaTime, true);
		var cell = CarriageManager.instance.FindCurrentCell(character);
		return cell != null && cell.row == row && cell.column == col && c.Id == character.ParentId
			&& Vector3.Distance(character.Position, cell.Position) < 0.0001f;
	}

	/// <summary>
	/// Only sets IsOwnedByPlayer on top of the context. Unlike the enemy and high-level builders,
	/// it adds no weapon items to the holders.
	/// </summary>
	public static Character CreateAllyCharacter(string name = "", int _willpower = 30, int _strength = 15, int _agility = 15, int _intellect = 10, bool isHero = false)
	{
		var ctx = new CharacterContext
		{
			viewUri = new[] { "Database/System/Characters/JoeModel" }, //default test system model
			name = "ally_" + name,
			strength = _strength,
			will = _willpower,
			agility = _agility,
			intellect = _intellect,
			responseRange = 10.0f,
			isProtagonist = isHero,
			actionAngle = 5.0f, 
			isAIControlled = false,
			defaultBehavior = ECharacterBehavior.Default,
			meleeWeaponItem = new ItemSelector(EItemType.MeleeWeapon, FistsItemBaseUID),
			rangeWeaponItem = new ItemSelector(EItemType.RangeWeapon, RevolverItemBaseUID),
		};

		var character = Character.Factory.Instance.CreateModel(ctx);
		character.IsOwnedByPlayer = true;
		return character;
	}

	/// <summary>
	/// Ranged fixture with a two-shot magazine and zero dispersion. It applies a local effect of
	/// radius 0 with a base damage of 10. parent may be null and becomes the SkillsProvider as
	/// given.
	/// </summary>
	public static Weapon CreateRangeWeapon(Character parent = null)
	{
		var context = new WeaponContext
		{
			dispersionSector = 0, //ideal shot
			reloadTime = 3,
			shotTime = .5f,
			magazineSize = 2,
			weaponType = EWeaponType.Rifle,
			ProjectileContext = new BlockProjectileContext(
				new MoveBlockContext { maxDistance = 100, speed = 8 },
				new HitBlockContext(),
				new EffectContext
				{
					effectType = EEffectType.LocalEffect,
					effectTimeDuration = 1,
					effectDisctanceCoefficient = 1,
					effectRadius = 0,
					effectSpawnChance = 1,
					damageBlockContext = new DamageBlockContext
					{
						damage = 10,
						objectDamageCoeff = 1,
						characterDamageCoeff = 1,
						penetration = 1,
						penetrationDeviation = 0,
						criticalDamageChance = 0.1f,
						criticalDamageMult = 2f,
						damageDispersion = 1,
					}
				},
				new DestructionBlockContext())
		};

		var weapon = Weapon.Factory.Instance.CreateModel(context);
		weapon.SkillsProvider = parent;
		return weapon;
	}

	/// <summary>
	/// Like CreateRangeWeapon but a single-shot cannon. It has a ballistic projectile at speed 15
	/// and an area effect of radius 5.
	/// </summary>
	public static Weapon CreateCannon(Character parent = null)
	{
		var context = new WeaponContext
		{
			dispersionSector = 0, //ideal shot
			reloadTime = 5,
			shotTime = 2,
			magazineSize = 1,
			weaponType = EWeaponType.CannonTurret,
			ProjectileContext = new BlockProjectileContext(
				new MoveBlockContext { maxDistance = 100, speed = 15, moveBlock = EMoveBlock.BallisticMoveBlock },
				new HitBlockContext(),
				new EffectContext
				{
					effectType = EEffectType.AreaEffect,
					effectTimeDuration = 1,
					effectDisctanceCoefficient = 1,
					effectRadius = 5,
					effectSpawnChance = 1,
					damageBlockContext = new DamageBlockContext
					{
						damage = 10,
						objectDamageCoeff = 1,
						characterDamageCoeff = 1,
						penetration = 1,
						penetrationDeviation = 0,
						criticalDamageChance = 0.1f,
						criticalDamageMult = 2f,
						damageDispersion = 1,
					}
				},
				new DestructionBlockContext())
		};
		var weapon = Weapon.Factory.Instance.CreateModel(context);
		weapon.SkillsProvider = parent;
		return weapon;
	}

	public static Weapon CreateWeapon(WeaponContext context, Character parent)
	{
		var weapon = Weapon.Factory.Instance.CreateModel(context);
		weapon.SkillsProvider = parent;
		return weapon;
	}

	/// <summary>
	/// Returns only the context and creates no character, so a test can change fields before
	/// passing it to a factory itself.
	/// </summary>
	public static CharacterContext CreateEnemyCharacterContext(string name, int _intellect = 15, int _strength = 10, int _agility = 10, int _willpower = 10)
	{
		return new CharacterContext
		{
			viewUri = new[] { "Database/System/Characters/Enemy_zombie" }, //default test system model
			name = "enemy_" + name,
			strength = _strength,
			agility = _agility,
			will = _willpower,
			intellect = _intellect,
			isAIControlled = true,
			meleeWeaponItem = new ItemSelector(EItemType.MeleeWeapon, FistsItemBaseUID),
			rangeWeaponItem = new ItemSelector(EItemType.RangeWeapon, RevolverItemBaseUID),
			defaultBehavior = ECharacterBehavior.Default,
		};
	}

	/// <summary>
	/// The stat parameters map by position: enemyContact to strength, enemyDist to agility,
	/// enemyAction to intellect. A negative hp, which is the default, leaves health untouched.
	/// </summary>
	public static Character CreateEnemyCharacter(string name = "", int _willpower = 15, int enemyContact = 10, int enemyDist = 10, int enemyAction = 10, float hp = -1)
	{
		var ctx = new CharacterContext
		{
			viewUri = new[] { "Database/System/Characters/Enemy_zombie" }, //default test system model
			name = "enemy_" + name,
			strength = enemyContact,
			will = _willpower,
			agility = enemyDist,
			intellect = enemyAction,
			isAIControlled = true,
			meleeWeaponItem = new ItemSelector(EItemType.MeleeWeapon, FistsItemBaseUID),
			rangeWeaponItem = new ItemSelector(EItemType.RangeWeapon, RevolverItemBaseUID),
			defaultBehavior = ECharacterBehavior.Default,
		};

		var character = Character.Factory.Instance.CreateModel(ctx);
		var meleeWeapon = Weapon.Factory.Instance.CreateWeaponItem(ctx.meleeWeaponItem);
		// Melee goes into the secondary holder and ranged into the primary holder; the items come
		// from the same selectors as the context.
		character.SecondaryWeaponItemHolder.AddItem(meleeWeapon);

		var rangeWeapon = Weapon.Factory.Instance.CreateWeaponItem(ctx.rangeWeaponItem);
		character.PrimaryWeaponItemHolder.AddItem(rangeWeapon);
		character.IsEnemy = true;
		// A given hp is what the enemy has left after creation.
		if (hp >= 0)
			character.AcceptDamage((character.Hp - hp) / character.SurviveSkill.AcceptDamageCoefficient, false);
		return character;
	}

	/// <summary>
	/// Gives level 10 to the extinguish and fix skills and adds both weapon items. Unlike
	/// CreateAllyCharacter, it leaves IsOwnedByPlayer unset.
	/// </summary>
	public static Character CreateHiLevelFixAllyCharacter(string name, int _willpower = 15, int _strength = 15, int _agility = 15, int _intellect = 15)
	{
		var ctx = new CharacterContext
		{
			viewUri = new[] { "Database/System/Characters/JoeModel" }, //default test system model
			name = "ally_" + name,
			strength = _strength,
			will = _willpower,
			agility = _agility,
			intellect = _intellect,
			responseRange = 10.0f,
			actionAngle = 5.0f,
			isAIControlled = false,
			meleeWeaponItem = new ItemSelector(EItemType.MeleeWeapon, FistsItemBaseUID),
			rangeWeaponItem = new ItemSelector(EItemType.RangeWeapon, RevolverItemBaseUID),
			defaultBehavior = ECharacterBehavior.Default,
			skillContext = new CharacterSkillContext
			{
				extinguishSkillContext = new SkillCreationContext
				{
					level = 10,
					experience = 0,
				},
				fixSkillContext = new SkillCreationContext
				{
					level = 10,
					experience = 0,
				},
			},
		};

		var character = Character.Factory.Instance.CreateModel(ctx);
		var meleeWeapon = Weapon.Factory.Instance.CreateWeaponItem(ctx.meleeWeaponItem);
		character.SecondaryWeaponItemHolder.AddItem(meleeWeapon);

		var rangeWeapon = Weapon.Factory.Instance.CreateWeaponItem(ctx.rangeWeaponItem);
		character.PrimaryWeaponItemHolder.AddItem(rangeWeapon);
		return character;
	}

	/// <summary>
	/// The layout below writes to row 2 and column 0, so both sizes are clamped to 3..100; a
	/// request for 1×1 yields a 3×3 carriage. If a context is supplied, it is used instead of the
	/// defaults and is changed in place: engine, tender, type flags and Cells.
	/// </summary>
	public static Carriage CreateCarriage(string name, float carriageHp = 100, int cols = 3, int rows = 3, bool isLocomotive = false, bool hasTender = false, CarriageContext context = null)
	{
		cols = Mathf.Clamp(cols, 3, 100);
		rows = Mathf.Clamp(rows, 3, 100);
		// width takes the row count and length takes the column count.
		var ctx = context ?? new CarriageContext
		{
			viewUri = null, //default test system model
			name = name,
			hp = carriageHp,
			width = rows,
			length = cols,
			armorDensity = 0.4f,
			armorThickness = 100,
			wallEvasion = 0,
			acceptDamageCoeff = 1,
			durability = 0,
			floorCoeff = 1,
			maxCrewSize = 10
		};

		if (isLocomotive)
		{
			ctx.engineUri = "Database/System/CarriageComponents/Engines/TrainEngine";
			// The type flags are OR-ed in, so a context passed in keeps its existing flags.
			ctx.carriageType |= ECarriageType.Locomotive;
		}

		if (hasTender)
		{
			ctx.tenderUri = "Database/System/CarriageComponents/Tenders/Tender";
			ctx.carriageType |= ECarriageType.Tender;
		}

		var cells = new List<CellContext>();
		// Cells are added row by row, which matches Index's row * cols + column order.
		for (var i = 0; i < rows; i++)
		{
			for (var j = 0; j < cols; j++)
			{
				cells.Add(new CellContext {column = j, row = i, cellType = ECellType.Empty});
			}
		}

		// The link cells sit in the middle row at both ends, and the door points sit at column 0
		// of rows 0 and 2.
		cells[Index(0, 1, cols)].cellType = ECellType.CarriageLinkTail;
		cells[Index(cols - 1, 1, cols)].cellType = ECellType.CarriageLinkHead;
		cells[Index(0, 0, cols)].cellType = ECellType.DoorPoint;
		cells[Index(0, 2, cols)].cellType = ECellType.DoorPoint;
		// For cols 7 the centre column is 7/2 = 3, so this is list index 1*7+3 = 10. The ally
		// spawn always carries FireBoxPoint and adds TenderPoint only with a tender.
		cells[Index(cols/2, 1, cols)].cellType = ECellType.AllySpawnPoint | (hasTender ? ECellType.FireBoxPoint | ECellType.TenderPoint : ECellType.FireBoxPoint);
		cells[Index(cols/2, 2, cols)].cellType = ECellType.EnemySpawnPoint | ECellType.WindowPoint;
		cells[Index(cols/2, 0, cols)].cellType = ECellType.EnemySpawnPoint | ECellType.WindowPoint;
		// The two window cells face opposite ways: row 2 covers -15..15 degrees and row 0 covers
		// 165..195.
		cells[Index(cols/2, 2, cols)].attackSectors = new[] {new AttackSector(-15, 15, 1, 1)};
		cells[Index(cols/2, 0, cols)].attackSectors = new[] {new AttackSector(165, 195, 1, 1)};

		ctx.Cells = cells.ToArray();
		// The factory builds the grid from ctx.Cells, so the cell edits must come before this
		// call.
		var carriage = Carriage.Factory.Instance.CreateModel(ctx);

		return carriage;
	}

	public static Fire CreateFire(float hp)
	{
		// startHp equals fullHp, so the fire begins at full strength.
		var context = new FireContext
		{
			baseDamage = 100.0f,
			bigFireHpCoeff = 0.4f,
			fireZoneCoeff = 0.1f,
			fullHp = hp,
			growSpeed = 10.0f,
			reproduceTime = 5.0f,
			startHp = hp
		};
		return Fire.Factory.Instance.CreateModel(context);
	}

	public static FixPoint CreateDummyFixPoint()
	{
		var ctx = new FixPointContext();
		return FixPoint.Factory.Instance.CreateModel(ctx);
	}
	#region TacticalPointContext methods
	/// <summary>
	/// Each argument is stored in the field its assignment names, not the one its parameter name
	/// suggests. For example, damageOnDestroy sets wallThickness, chanceToFortify sets wallDensity
	/// and backward sets angle.
	/// </summary>
	public static TacticalPointContext GetDefaultTacticalPointContext(float maxHp = 100, float damageOnDestroy = 50, float chanceToFortify = 0.5f, float distance = 0f,
		float strafeLeft = 1f, float strafeRight = 1f, float backward = 0f, Vector3[] positions = null, ESide side = ESide.Enemy,
		TacticalPointBaseExtensionContext extensionContext = null, ETacticalPointSlotKind[] slotsKind = null)
	{
		var slotsPosition = positions;
		// A null or empty positions array falls back to two fixed slot positions, so the context
		// always has at least one slot.
		if (slotsPosition == null || slotsPosition.Length == 0)
		{
			slotsPosition = new[]
			{new Vector3(-1, 20, 333), new Vector3(78, 15, -0.11f)};
		}

		var ctx = new TacticalPointContext
		{
			side = side,
			angle = backward,
			hp = maxHp,
			wallThickness = damageOnDestroy,
			wallDensity = chanceToFortify,
			wallEvasion = distance,
			wallDurability = strafeRight,
			structureDamageCoeff = strafeLeft,
			enabled = true,
			destructible = true,
			fixable = true,
			ExtensionContext = extensionContext,
		};

		// There is one slot per position. Attack sector and angle are random, so repeated calls
		// differ unless Game.random is controlled.
		var slotsCount = slotsPosition.Length;
		ctx.slots = new SlotContext[slotsCount];
		var slots = ctx.slots;
		for (var i = 0; i < slotsCount; i++)
		{
			slots[i] = new SlotContext
			{
				characterPrefab = null,
				attachmentNodeTransform = null,
				attackSector = Game.random.Range(0, 360f), // random angle of attack
				position = slotsPosition[i],
				angle = Game.random.Range(-360, 360f), //personal angle within tactical point
				kind =
					slotsKind == null || slotsKind.Length <= i
						? ((Game.random.Range(0, 1) == 1) ? ETacticalPointSlotKind.Primary : ETacticalPointSlotKind.Secondary)
						: slotsKind[i],
			};
		}

		return ctx;
	}

	public static TacticalPoint CreateDefaultTacticalPoint(out TacticalPointContext context, float maxHp = 100, float damageOnDestroy = 50, float chanceToFortify = 0.5f,
		float distance = 0f, float strafeLeft = 1f, float strafeRight = 1f, float backward = 0f, Vector3[] positions = null, ESide side = ESide.Enemy,
		TacticalPointBaseExtensionContext extensionContext = null, ETacticalPointSlotKind[] slotsKind = null)
	{
		// The same context is also returned through out, so tests can compare the model against
		// its inputs.
		context = GetDefaultTacticalPointContext(maxHp, damageOnDestroy, chanceToFortify, distance, strafeLeft, strafeRight, backward, positions, side,
			extensionContext, slotsKind);
		return TacticalPoint.Factory.Instance.CreateModel(context);
	}

	public static TacticalPoint CreateShelterTacticalPoint(out TacticalPointContext context)
	{
		// Reads a prepared context from the database path instead of building one in code.
		var uri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest";
		context = TacticalPoint.Factory.Instance.GetContextFromUri(uri);
		return TacticalPoint.Factory.Instance.CreateModel(context);
	}

	public static TacticalPoint CreateTurretTacticalPoint(out TacticalPointContext context)
	{
		var uri = "Database/System/TacticalPoints/Model/UnitTestContexts/TurretContextUnitTest";
		context = TacticalPoint.Factory.Instance.GetContextFromUri(uri);
		return TacticalPoint.Factory.Instance.CreateModel(context);
	}
	#endregion
	public static void LoadTestGlobalVariables()
	{
		// hpCoefficient and the other values replace the global character modifiers for every
		// later test until something sets them again.
		var characterContext = new SpecialModifiersCharacterContext
		{
			hpCoefficient = 10, // for not healing
			evasionCoefficient = 0.01f,
			windowResponseRangeCoefficient = 1f,
			meleeWeaponExpCoefficient = 1,
			enemyDetachTimeToHalt = 3,
			enemyCaptureWalkDistance = 2,
			coverAreaSize = 2.5f,
			basicHealingTime = 2,
			characterRunSpeedCoefficient = 2,
			characterMinDistanceForRun = 4,
			characterRunAccelerationDistance = 1,
			characterMaxStaminaCoefficient = 1,
			characterStaminaGrowthCoefficient = 1,
			characterStaminaReduceRunPerMeter = 0.6f,
			characterMinHPForRunCoefficient = 0.25f,
			minHPCoefficientForServiceable = 0.25f,
			minResponseDistance = 1.5f,
			minDistanceToHeal = 1,
			// The tests' weapon figures leave out attribute bonuses to reload time and critical chance.
			agilityWeaponReloadTimeCoefficient = 0,
			intellectCriticalChanceHitPerlevel = 0,
			nodeSearchPropertiesBySkill = SpecialModifiersCharacter.Context.nodeSearchPropertiesBySkill
		};
		SpecialModifiersCharacter.SetUnitTestContext(characterContext);
		var trainContext = new SpecialModifiersTrainContext
		{
			minPercentCoalToLoad = 0.9f,
			coalToPowerCurve = SpecialModifiersTrain.Context.coalToPowerCurve
		};
		SpecialModifiersTrain.SetUnitTestContext(trainContext);

		// These two limits are written straight into the shared SpecialModifiers context and are
		// not reset here.
		SpecialModifiers.Context.maxWallArmor = 50;
		SpecialModifiers.Context.maxWallAbsorbtion = 0.9f;
	}

	public static void Update(float dTime = 0.01f, bool idle = true, float maxDeltaTime = 1, bool plannerOnly = false, bool isStayCharacters = false,
		bool skipDetachAndMove = false)
	{
		//fake time for proper distances calculation
		GameTime.time.Time += dTime;
		// Splits dTime into steps no longer than maxDeltaTime. For dTime 0.5 and maxDeltaTime 0.2,
		// count is ceil(2.5) = 3 steps of 0.2 each. A maxDeltaTime of 0 or below gives a single
		// step.
		var count = maxDeltaTime > 0 ? (int)Mathf.Ceil(dTime / maxDeltaTime) : 1;
		// With one step (or none, when dTime is 0), that step is the whole dTime.
		if (count <= 1) maxDeltaTime = dTime;
		// Order per step: the planner first, then the train, then the managers. So the managers
		// see each step's plans and the train position from that step.
		for (int i = 0; i < count; i++)
		{
			// Staying characters get no new idle action once their current one ends.
			Planner.instance.Update(maxDeltaTime, idle && !isStayCharacters);
			// The train's update moves it and its detached carriages.
			if (!skipDetachAndMove)
				Train.userTrain.Update(maxDeltaTime);
			if (plannerOnly)
			{
				// plannerOnly skips the managers and also the per-step time increment below.
				continue;
			}
			FireManager.instance.Update(maxDeltaTime);
			FixManager.instance.Update(maxDeltaTime);
			CharacterManager.instance.Update(maxDeltaTime);
			CarriageManager.instance.Update(maxDeltaTime);
			TransportManager.instance.Update(maxDeltaTime);
			WorldObjectManager.instance.Update(maxDeltaTime);
			TacticalPointManager.instance.Update(maxDeltaTime);
			RailroadObstacleManager.instance.Update(maxDeltaTime);
			EffectsManager.instance.Update(maxDeltaTime);
			// The projectile manager may not exist in a test, so it is the only manager checked
			// for null.
			if (BlockProjectileManager.instance != null)
				BlockProjectileManager.instance.Update(maxDeltaTime);

			//fake time for proper distances calculation
			GameTime.time.Time += maxDeltaTime;
		}
	}

	/// <summary>
	/// Gets time to reach condition by updating GOAP 
	/// </summary>
	/// <param name="condition">cond</param>
	/// <param name="step">game tick delta time</param>
	/// <param name="maxTime">timeout</param>
	/// <param name="ilde">trigger for character behavior in character controller</param>
	/// <returns>0 - to big time, otherwise will return necessary time</returns>
	public static float TimeToReachConditionWithGOAP(System.Func<bool> condition, float step = 0.1f, float maxTime = 100f, bool ilde = false)
	{
		// The do-while always runs at least one step, so a condition that is already true reports
		// one step of time, not 0.
		bool resultCondition = false;
		float resultTime = 0;
		do
		{
			// Each step is one Update call with idle off and the default maxDeltaTime of 1, so
			// steps up to 1 run unsplit.
			Update(step, false);
			resultTime += step;
			resultCondition = condition.Invoke();
		} while (!resultCondition && resultTime < maxTime);
		// With step 0.1 and maxTime 100, about 1000 updates run before giving up. A timeout
		// returns 0, which callers cannot tell apart from a zero time.
		return resultCondition ? resultTime : 0;
	}

	public static HealZoneContext CreateHealZoneContext()
	{
		// Four slots form a 1×1 square on the ground plane at the origin.
		var ctx = new HealZoneContext()
		{
			healingSpeed = 10,
			healingCooldown = 4.0f,
			enabled = true,
			slots = new[]
			{
				new SlotContext { position = new Vector3(0, 0, 0), angle = 0f},
				new SlotContext { position = new Vector3(1, 0, 0), angle = 0f},
				new SlotContext { position = new Vector3(1, 0, 1), angle = 0f},
				new SlotContext { position = new Vector3(0, 0, 1), angle = 0f},
			}
		};

		return ctx;
	}

	/// <summary>
	/// Gets turret context.
	/// </summary>
	/// <param name="slotsNumber">Slots number - to create turret machine or cannon.</param>
	/// <returns>Turret context</returns>
	public static TurretContext CreateTurretContext(int slotsNumber = 2, int magazineSize = 1)
	{
		// The weapon type is chosen from slotsNumber before the clamp below: more than one slot
		// gives CannonTurret, otherwise GatlingTurret.
		var weaponCtx = new WeaponContext()
		{
			dispersionSector = 0, //ideal shot
			reloadTime = 10,
			shotTime = 1,
			shotDelay = 1,
			magazineSize = magazineSize,
			weaponType = slotsNumber > 1 ? EWeaponType.CannonTurret : EWeaponType.GatlingTurret,
			ProjectileContext = new BlockProjectileContext(
				new MoveBlockContext
				{
					maxDistance = 100,
					minDistance = 1,
					speed = 15,
					moveBlock = EMoveBlock.BallisticMoveBlock
				},
				new HitBlockContext(),
				new EffectContext
				{
					effectType = EEffectType.AreaEffect,
					effectTimeDuration = 1,
					effectDisctanceCoefficient = 1,
					effectRadius = 5,
					effectSpawnChance = 1,
					damageBlockContext = new DamageBlockContext
					{
						damage = 10,
						objectDamageCoeff = 1,
						characterDamageCoeff = 1,
						penetration = 1,
						penetrationDeviation = 0,
						criticalDamageChance = 0.1f,
						criticalDamageMult = 2f,
						damageDispersion = 1,
					}
				},
				new DestructionBlockContext())
		};

		var turretCtx = new TurretContext()
		{
			rotationSpeed = 180,
			turretType = slotsNumber > 1 ? EItemType.Turret : EItemType.BigTurret,
			enabled = true,
			WeaponContext = weaponCtx,
			lockPattern = new Vector3[] { },
		};

		// A count outside 1..2 becomes 2. For example, 0 keeps the GatlingTurret and BigTurret
		// types picked above but gets two slots.
		slotsNumber = (slotsNumber > 2 || slotsNumber < 1) ? 2 : slotsNumber;
		var slots = turretCtx.slots = new SlotContext[slotsNumber];

		slots[0] = new SlotContext
		{
			position = new Vector3(-1, 0, 0), //left slot
			angle = 0f
		};

		if (slotsNumber > 1)
		{
			slots[1] = new SlotContext
			{
				position = new Vector3(1, 0, 0), //right slot
				angle = 0f
			};
		}
		return turretCtx;
	}

	public static int Index(int column, int row, int columnCount)
	{
		// Row-major index: Index(3, 1, 7) = 1*7 + 3 = 10. The column must stay below columnCount,
		// or the result points into the next row.
		return row * columnCount + column;
	}

	public static Carriage CreateHospitalCarriage()
	{
		var healZoneCtx = CreateHealZoneContext();
		// A fixed 9×3 layout with no door points and no fire box. Spawns are at column 4, the
		// centre of 9 columns.
		var ctx = new CarriageContext
		{
			viewUri = null, //default test system model
			name = "Hospital",
			hp = 500,
			width = 3,
			length = 9,
			armorDensity = 0.4f,
			armorThickness = 100,
			wallEvasion = 0,
			acceptDamageCoeff = 1,
			durability = 0,
			floorCoeff = 1,
		};

		var cells = new List<CellContext>();
		for (var i = 0; i < 3; i++)
		{
			for (var j = 0; j < 9; j++)
			{
				cells.Add(new CellContext { column = j, row = i, cellType = ECellType.Empty });
			}
		}

		cells[Index(0, 1, 9)].cellType = ECellType.CarriageLinkTail;
		cells[Index(8, 1, 9)].cellType = ECellType.CarriageLinkHead;

		cells[Index(4, 1, 9)].cellType = ECellType.AllySpawnPoint;
		cells[Index(4, 2, 9)].cellType = ECellType.EnemySpawnPoint | ECellType.WindowPoint;
		cells[Index(4, 0, 9)].cellType = ECellType.EnemySpawnPoint | ECellType.WindowPoint;
		cells[Index(4, 2, 9)].attackSectors = new[] { new AttackSector(-15, 15, 1, 1) };
		cells[Index(4, 0, 9)].attackSectors = new[] { new AttackSector(165, 195, 1, 1) };

		ctx.Cells = cells.ToArray();
		// Built with InitWithContext instead of the factory so the heal zone context can be passed
		// in its own argument.
		var carriage = new Carriage();
		carriage.InitWithContext(ctx, null, null, healZoneCtx, null);
		return carriage;
	}

	public static Carriage CreateCarriageWithTurret(int slotsNumber = 2, int magazineSize = 1, float min = -180, float max = 180)
	{
		var turretCtx = new[] { CreateTurretContext(slotsNumber, magazineSize) };
		var ctx = new CarriageContext
		{
			viewUri = null, //default test system model
			name = "Turret",
			hp = 500,
			width = 3,
			length = 9,
			armorDensity = 0.4f,
			armorThickness = 100,
			wallEvasion = 0,
			acceptDamageCoeff = 1,
			durability = 0,
			floorCoeff = 1,
		};

		var cells = new List<CellContext>();
		for (var i = 0; i < 3; i++)
		{
			for (var j = 0; j < 9; j++)
			{
				cells.Add(new CellContext { column = j, row = i, cellType = ECellType.Empty });
			}
		}

		cells[Index(0, 1, 9)].cellType = ECellType.CarriageLinkTail;
		cells[Index(8, 1, 9)].cellType = ECellType.CarriageLinkHead;

		// This is the only cell flagged DevicePoint, so the search below finds exactly one turret
		// cell.
		cells[Index(4, 1, 9)].cellType = ECellType.AllySpawnPoint | ECellType.Turret | ECellType.DevicePoint;
		cells[Index(4, 2, 9)].cellType = ECellType.EnemySpawnPoint | ECellType.WindowPoint;
		cells[Index(4, 0, 9)].cellType = ECellType.EnemySpawnPoint | ECellType.WindowPoint;
		cells[Index(4, 2, 9)].attackSectors = new[] { new AttackSector(-15, 15, 1, 1) };
		// min and max set only the turret cell's sector; the window cells keep their fixed -15..15
		// and 165..195 sectors.
		cells[Index(4, 1, 9)].attackSectors = new[] { new AttackSector(min, max, 1, 1) };
		cells[Index(4, 0, 9)].attackSectors = new[] { new AttackSector(165, 195, 1, 1) };

		ctx.Cells = cells.ToArray();

		//find cells to set turrets
		var turretCells = new List<CellContext>();
		for (var i = 0; i < ctx.Cells.Length; i++)
		{
			// Collects cells by the DevicePoint flag, so ctx.turrets and TurretSlots get one entry
			// per flagged cell, in list order.
			if ((ctx.Cells[i].cellType & ECellType.DevicePoint) > 0)
				turretCells.Add(ctx.Cells[i]);
		}
		var carriage = new Carriage();

		ctx.turrets = new TurretSelector[turretCells.Count];
		// The slots are assigned before InitWithContext so it finds them already sized and
		// positioned.
		carriage.TurretSlots = new TurretSlot[turretCells.Count];
		for (var i = 0; i < ctx.turrets.Length; i++)
		{
			ctx.turrets[i] = new TurretSelector
			{
				turretItem = new ItemSelector(EItemType.Turret),
				position = new CellPositionContext(turretCells[i])
			};

			carriage.TurretSlots[i] = new TurretSlot(EItemType.Turret, new CellPositionContext(turretCells[i]));
		}
		carriage.InitWithContext(ctx, null, null, null, turretCtx);

		// The direction is set only when slot 0 holds a Turret after initialisation.
		if (carriage.TurretSlots[0].Current is Turret)
			((Turret)carriage.TurretSlots[0].Current).Direction = new Vector3(1, 0, 0);
		
		return carriage;
	}

	#region Debug strings
	public static string VectorString(this Vector3 vector)
	{
		// Three decimals per component: (1, 2.5, 0) prints as "(1.000, 2.500, 0.000)".
		return string.Format("({0:F3}, {1:F3}, {2:F3})", vector.x, vector.y, vector.z);
	}

	public static string VectorString(this Vector2 vector)
	{
		return string.Format("({0:F3}, {1:F3})", vector.x, vector.y);
	}

	/// <summary>
	/// делает строку из элементорв массива, без указания типа массива
	/// </summary>
	/// <param name="array">array</param>
	/// <returns>Human readable string</returns>
	public static string ArrayString(this System.Array array)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		for (int i = 0, count = array.Length; i < count; i++)
		{
			var temp = array.GetValue(i);
			sb.Append(temp);
			sb.Append(" ");
		}
		return sb.ToString();
	}
	#endregion

	public static void KillCharacter(Character character)
	{
		// Damage is based on Hp + 1 so it goes past the remaining health. The assert then requires
		// Hp to end at zero rather than below it.
		character.AcceptDamage((character.Hp + 1) / character.SurviveSkill.AcceptDamageCoefficient, false, default(Vector3), null);
		Assert.IsTrue(Mathf.Approximately(character.Hp, 0));
	}
}
