/*
 * Keeps one chain of GOAP actions per character and advances it each frame. Each chain starts at a
 * root action; its preconditions yield further actions reached through PreconditionAction, and the
 * deepest one is the one that runs. Static factory methods build actions and attach their
 * conditions and preconditions; the instance wrappers pass the result to AddAction, which cancels
 * whatever the character was doing and installs the new root. Update first drops characters queued
 * by Remove, then spends each character's frame time on its deepest action, releases actions that
 * finish, and refills an empty chain through Idle. MiniGameTarget reuses one static
 * NodeSearchProperties for every search it makes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GOAP
{
	/// <summary>
	/// Reached as a single shared instance through Singleton; all per-character planning state
	/// lives in _actionsMap and _toRemove below.
	/// </summary>
	public class Planner : Singleton<Planner>
	{
		/// <summary>
		/// One ActionState per character. Entries are added by ActionsByCharacter and removed only
		/// at the start of Update, after Remove has queued them.
		/// </summary>
		private readonly Dictionary<Character, Planner.ActionState> _actionsMap = new Dictionary<Character, Planner.ActionState>();

		/// <summary>
		/// Characters waiting for removal. Keeping them here until the next Update leaves
		/// _actionsMap unchanged while Update is enumerating it.
		/// </summary>
		private readonly List<Character> _toRemove = new List<Character>();

		public Character debugCharacter;

		public bool isDebugCharacterModified;

		/// <summary>
		/// Shared search settings used only by MiniGameTarget. They are created on first use, reset
		/// before each search and dropped in DestroyInstance, so no value survives from one search
		/// to the next.
		/// </summary>
		private static NodeSearchProperties _nodeSearchProperties;

		/// <summary>
		/// Clears the shared search settings and both per-character collections before the base
		/// singleton teardown. A later instance therefore starts with no characters and builds
		/// fresh search settings.
		/// </summary>
		protected override void DestroyInstance()
		{
			Planner._nodeSearchProperties = null;
			this._actionsMap.Clear();
			this._toRemove.Clear();
			base.DestroyInstance();
		}

		/// <summary>
		/// Returns true when the root action or any action below it in the PreconditionAction chain
		/// has exactly actionType; subclasses of actionType do not match. When cancelParentAction
		/// is true, which is the default, the action left from the last Update pass is told to
		/// cancel its parent before the search, and this happens even when the method then returns
		/// false.
		/// </summary>
		public bool UnitHasAction(Character character, System.Type actionType, bool cancelParentAction = true)
		{
			Planner.ActionState actionState;
			if (this._actionsMap.TryGetValue(character, out actionState))
			{
				IAction rootAction = actionState.rootAction;
				if (actionState.lastAction != null && cancelParentAction)
				{
					actionState.lastAction.CancelParent();
				}
				// Walks from the root down through each precondition action until the chain ends.
				while (rootAction != null)
				{
					if (rootAction.GetType() == actionType)
					{
						return true;
					}
					rootAction = rootAction.PreconditionAction;
				}
			}
			return false;
		}

		/// <summary>
		/// Same walk as UnitHasAction, but it matches on the precondition kind that spawned each
		/// action rather than on the action's type. It has no cancel side effect.
		/// </summary>
		public bool UnitHasActionFromPrecondtion(Character character, EPreconditionKind kind)
		{
			Planner.ActionState actionState;
			if (this._actionsMap.TryGetValue(character, out actionState))
			{
				IAction rootAction = actionState.rootAction;
				while (rootAction != null)
				{
					if (rootAction.SpawnedBy == kind)
					{
						return true;
					}
					rootAction = rootAction.PreconditionAction;
				}
			}
			return false;
		}

		/// <summary>
		/// Clears EnabledPath first, then calls UpdatePath on the root and on each action below it.
		/// The walk stops as soon as EnabledPath reads true, so only the topmost action that turns
		/// the path on gets to draw it. With no state or no root, the method returns the false it
		/// just set.
		/// </summary>
		public bool UpdateActionView(Character character)
		{
			character.EnabledPath = false;
			Planner.ActionState actionState;
			if (this._actionsMap.TryGetValue(character, out actionState) && actionState.rootAction != null)
			{
				IAction rootAction = actionState.rootAction;
				rootAction.UpdatePath();
				// The root's UpdatePath has already been called above, so this loop only steps
				// down the chain while no action has enabled the path.
				while (rootAction != null && !character.EnabledPath)
				{
					rootAction = rootAction.PreconditionAction;
					if (rootAction != null)
					{
						rootAction.UpdatePath();
					}
				}
			}
			return character.EnabledPath;
		}

		/// <summary>
		/// Gets the character's state or creates an empty one. With forceAddAction false, a missing
		/// state is returned without being stored, so changes to it are not seen by Update. With
		/// cancelState true, the actions already in the state, whether old or new, are cancelled
		/// and released before it is returned.
		/// </summary>
		public Planner.ActionState ActionsByCharacter(Character character, bool cancelState = false, bool forceAddAction = true)
		{
			Planner.ActionState actionState;
			if (!this._actionsMap.TryGetValue(character, out actionState))
			{
				actionState = new Planner.ActionState();
				if (forceAddAction)
				{
					this._actionsMap.Add(character, actionState);
				}
			}
			if (cancelState)
			{
				actionState.Cancel();
			}
			return actionState;
		}

		/// <summary>
		/// Installs action as the character's new root. The state is cancelled first, so the old
		/// root and the action left from the last pass are cancelled and released, and the next
		/// Update starts walking from the new root.
		/// </summary>
		private void AddAction(Character character, IAction action)
		{
			Planner.ActionState actionState = this.ActionsByCharacter(character, true, true);
			actionState.rootAction = action;
		}

		public static IAction EnterTrainAction(Character character)
		{
			EnterTrain result = EnterTrain.Instantiate(character);
			return result;
		}

		/// <summary>
		/// Builds a Rotate toward inTarget using the character's ActionAngle. The precondition and
		/// condition parameters are handed over even when null. An AI-controlled character that has
		/// no target (TargetId -1) and stands on a carriage also gets an EnemyAroundCondition.
		/// </summary>
		public static IAction RotateToTargetAction(Character character, IPositionProvider inTarget, ICondition condition = null, IPrecondition precondition = null, OnActionCompleteDelegate onComplete = null)
		{
			DirectionTarget result = new DirectionTarget(character, inTarget, character.ActionAngle);
			Rotate rotate = Rotate.Instantiate(character, result, onComplete);
			rotate.EnqueuePrecondition(precondition);
			rotate.AddCondition(condition);
			if (character.IsAIControlled && character.TargetId == -1 && character.IsConnectedToCarriage)
			{
				rotate.AddCondition(EnemyAroundCondition.Instantiate(character));
			}
			return rotate;
		}

		/// <summary>
		/// Builds a Move to a fixed world point. The preconditions are enqueued in this order: an
		/// optional attack precondition with no set target, then consume, then a rotation toward
		/// the same fixed target.
		/// </summary>
		public static IAction MoveToAction(Character character, Vector3 targetPos, bool attack = false)
		{
			FixedTarget fixedTarget = FixedTarget.Instantiate(character, targetPos);
			Move move = Move.Instantiate(character, fixedTarget, null, null);
			if (attack)
			{
				move.EnqueuePrecondition(AttackPrecondition.Instantiate(character, null));
			}
			move.EnqueuePrecondition(ConsumePrecondition.Instantiate(character));
			move.EnqueuePrecondition(RotatePrecondition.Instantiate(character, fixedTarget));
			return move;
		}

		/// <summary>
		/// Runs a closest-to-point tactical-point search from targetPos through the character's
		/// mini-game requestable, with masks and occupancy flags copied from properties, and
		/// returns the mini-game data's TargetNewInstance afterward. Callers below treat a null
		/// result as no point found. The settings object is static, so a search that runs while
		/// another is still reading it would overwrite it.
		/// </summary>
		public static WalkableTarget MiniGameTarget(Character character, Vector3 targetPos, OutdoorMovementProperties properties)
		{
			if (Planner._nodeSearchProperties == null)
			{
				Planner._nodeSearchProperties = new NodeSearchProperties();
			}
			// Reset runs before the fields are set, so options set by an earlier caller that are
			// not listed here do not carry over.
			Planner._nodeSearchProperties.Reset();
			Planner._nodeSearchProperties.searcher = character;
			Planner._nodeSearchProperties.kindMask = properties.kindMask;
			Planner._nodeSearchProperties.excludeDestinationCenterFromPath = true;
			Planner._nodeSearchProperties.searchKind = ENodeSearchKind.ClosestToPoint;
			Planner._nodeSearchProperties.point = targetPos;
			Planner._nodeSearchProperties.includeOccupied = properties.includeOccupied;
			Planner._nodeSearchProperties.inSlotAttachable = properties.inSlot;
			Planner._nodeSearchProperties.includeNextSlotsInSelfOccupied = properties.includeNextSlotsInSelfOccupied;
			Planner._nodeSearchProperties.includeSelfOccupied = properties.includeSelfOccupied;
			Planner._nodeSearchProperties.slotKindMask = properties.slotKindMask;
			MiniGameData miniGameData = character.MiniGameData;
			IMiniGameRequestable miniGameRequestable = miniGameData.MiniGameRequestable;
			// The search writes its result into the character's mini-game data instead of
			// returning it, which is why TargetNewInstance is read after the call.
			miniGameRequestable.FindTacticalPointPathFillData(Planner._nodeSearchProperties, properties.reserveSlot);
			return miniGameData.TargetNewInstance;
		}

		/// <summary>
		/// Wraps a Move to target. An extra completion step is appended to onComplete: when the
		/// character has a parent carriage (ParentId not -1) it tries to occupy a cell of the user
		/// train, and it then sets IsMovingTargetReached. TargetCarriageValid on carriage is always
		/// added; EnemyAroundCondition is added under the same AI-without-target-on-carriage rule
		/// as RotateToTargetAction.
		/// </summary>
		public static IAction MoveToTargetAction(Character character, ITarget target, Carriage carriage, OnActionCompleteDelegate onComplete = null)
		{
			// Multicast delegates run in the order they were combined, so the caller's handler
			// runs before this one.
			onComplete += delegate(Character c)
			{
				if (c.ParentId != -1)
				{
					Train.userTrain.TryToOccupyCell(c);
				}
				// Sets the flag on the captured character, not on the c passed to the callback.
				character.IsMovingTargetReached = true;
			};
			Move move = Move.Instantiate(character, target, onComplete, null);
			move.AddCondition(TargetCarriageValid.Instantiate(carriage));
			if (character.IsAIControlled && character.TargetId == -1 && character.IsConnectedToCarriage)
			{
				move.AddCondition(EnemyAroundCondition.Instantiate(character));
			}
			return move;
		}

		public static IAction ShootTurretAction(Character character)
		{
			return ShootTurret.Instantiate(character);
		}

		public static IAction RotateTurretAction(Character character)
		{
			return RotateTurret.Instantiate(character);
		}

		public static IAction ReloadTurretAction(Character character, Weapon weapon)
		{
			return ReloadTurret.Instantiate(character, weapon);
		}

		public static IAction ReloadWaitAction(Character character, Weapon weapon)
		{
			ReloadWait result = ReloadWait.Instantiate(character, weapon);
			return result;
		}

		public static IAction WaitOneFrameAction(Character character)
		{
			return WaitOneFrame.Instantiate(character);
		}

		/// <summary>
		/// Puts the character into the Sit pose right away if it is not already sitting, then
		/// returns a one-frame wait. The pose change happens when the action is built, not when it
		/// runs.
		/// </summary>
		public static IAction HideAction(Character character)
		{
			if (character.Pose != ETacticalPointSlotPose.Sit)
			{
				character.Pose = ETacticalPointSlotPose.Sit;
			}
			return WaitOneFrame.Instantiate(character);
		}

		/// <summary>
		/// The release action returns the character's primary state to Idle when it completes.
		/// </summary>
		public static IAction ReleaseSlotAction(Character character)
		{
			OnActionCompleteDelegate onComplete = delegate(Character c)
			{
				c.PrimaryState = BaseState.Factory.Idle;
			};
			return ReleaseSlot.Instantiate(character, onComplete);
		}

		/// <summary>
		/// Builds a move to a specific cell by way of MoveToTargetAction. On completion, a
		/// character that is not an enemy takes its Behavior from the first slot at its position in
		/// its parent carriage, or Default if no slot is there. With checkDestination, two
		/// destination preconditions and a CellNotFreeCondition are added. A rotation toward the
		/// cell is always enqueued last.
		/// </summary>
		public static IAction MoveToCellAction(Character character, Carriage carriage, Cell cell, OnActionCompleteDelegate onComplete = null, bool checkDestination = true)
		{
			// This handler is appended before MoveToTargetAction appends its own, so the
			// completion order is: the caller's handler, then this behavior update, then the cell
			// occupation and reached flag.
			onComplete += delegate(Character updateBehaviour)
			{
				if (!character.IsEnemy)
				{
					Carriage parentCarriage = Singleton<CarriageManager>.instance.GetById(character.ParentId);
					BaseSlot[] slotsForPos = parentCarriage.GetSlotsForPos(character.Position);
					if (slotsForPos != null && slotsForPos.Length > 0)
					{
						character.Behavior = slotsForPos[0].Behavior;
					}
					else
					{
						character.Behavior = ECharacterBehavior.Default;
					}
				}
			};
			CellTarget cellTarget = CellTarget.Instantiate(character, cell);
			IAction action = Planner.MoveToTargetAction(character, cellTarget, carriage, onComplete);
			if (checkDestination)
			{
				action.EnqueuePrecondition(WaitDestinationCellPrecondition.Instantiate(character, cell));
				action.EnqueuePrecondition(CheckDestinationPrecondition.Instantiate(character, cell));
				action.AddCondition(CellNotFreeCondition.Instantiate(character, cell));
			}
			action.EnqueuePrecondition(RotatePrecondition.Instantiate(character, cellTarget));
			return action;
		}

		public static IAction GlobalMoveToCellAction(Character character, Carriage carriage, Cell cell, OnActionCompleteDelegate onComplete = null)
		{
			// The walk distance for the global target comes from the character special-modifier
			// context field enemyCaptureWalkDistance.
			GlobalCellTarget globalCellTarget = GlobalCellTarget.Instantiate(character, cell, BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.enemyCaptureWalkDistance);
			IAction action = Planner.MoveToTargetAction(character, globalCellTarget, carriage, onComplete);
			action.EnqueuePrecondition(RotatePrecondition.Instantiate(character, globalCellTarget));
			return action;
		}

		/// <summary>
		/// Builds a Detach of joint that carries a DetachCondition and a joint-alive condition. An
		/// AI-controlled character also gets an EnemyAroundCondition, with no further target or
		/// carriage check. The preconditions find a free detach slot and then rotate toward the
		/// joint.
		/// </summary>
		public static IAction DetachAction(Character character, CarriageJoint joint, OnActionCompleteDelegate onComplete = null)
		{
			Detach detach = GOAP.Detach.Instantiate(character, joint, onComplete);
			detach.AddCondition(DetachCondition.Instantiate(character, joint));
			detach.AddCondition(IsJointAliveCondition.Instantiate(joint));
			if (character.IsAIControlled)
			{
				detach.AddCondition(EnemyAroundCondition.Instantiate(character));
			}
			detach.EnqueuePrecondition(FindEmptyDetachSlotPrecondition.Instantiate(character, joint));
			detach.EnqueuePrecondition(RotatePrecondition.Instantiate(character, joint));
			return detach;
		}

		/// <summary>
		/// Like DetachAction but without the joint-alive, enemy and rotation checks: only a
		/// DetachCondition and the free detach-slot precondition are added.
		/// </summary>
		public static IAction JointRepairAction(Character character, CarriageJoint joint, OnActionCompleteDelegate onComplete = null)
		{
			JointRepair jointRepair = GOAP.JointRepair.Instantiate(character, joint, onComplete);
			jointRepair.AddCondition(DetachCondition.Instantiate(character, joint));
			jointRepair.EnqueuePrecondition(FindEmptyDetachSlotPrecondition.Instantiate(character, joint));
			return jointRepair;
		}

		/// <summary>
		/// Finds the carriage cell under the fix point, then builds a Fix with four conditions
		/// covering the fix point, the repair kit, the fix level and the cell. The preconditions
		/// find an empty cell there and then rotate toward it.
		/// </summary>
		public static IAction FixAction(Character character, Carriage carriage, FixPoint fixPoint, OnActionCompleteDelegate onComplete = null, OnActionCompleteDelegate onCancel = null, bool userDefined = false)
		{
			Cell cellForPos = carriage.GetCellForPos(fixPoint.Position);
			Fix fix = GOAP.Fix.Instantiate(character, fixPoint, onComplete, onCancel);
			fix.AddCondition(FixPointCondition.Instantiate(fixPoint));
			fix.AddCondition(IsRepairKitEmptyCondition.Instantiate(character));
			fix.AddCondition(EnoughFixLevelCondition.Instantiate(character, carriage));
			fix.AddCondition(NoEmptyCellCondition.Instantiate(character, carriage, cellForPos));
			fix.EnqueuePrecondition(FindEmptyCellPrecondition.Instantiate(character, carriage, cellForPos, false));
			fix.EnqueuePrecondition(RotatePrecondition.Instantiate(character, cellForPos));
			return fix;
		}

		/// <summary>
		/// Works from the carriage cell under the fire. The character first finds an empty cell
		/// there and rotates to it, and the action carries a TargetIsUnreachable condition for that
		/// cell.
		/// </summary>
		public static IAction ExtinguishFireAction(Character character, Carriage carriage, Fire fire, OnActionCompleteDelegate onComplete = null, bool userDefined = false)
		{
			Cell cellForPos = carriage.GetCellForPos(fire.Position);
			ExtinguishFire extinguishFire = GOAP.ExtinguishFire.Instantiate(character, fire, onComplete);
			extinguishFire.EnqueuePrecondition(FindEmptyCellPrecondition.Instantiate(character, carriage, cellForPos, false));
			extinguishFire.EnqueuePrecondition(RotatePrecondition.Instantiate(character, cellForPos));
			extinguishFire.AddCondition(TargetIsUnreachable.Instantiate(character, carriage, cellForPos));
			return extinguishFire;
		}

		/// <summary>
		/// Needs only one precondition: a move to the firebox cell of the locomotive.
		/// </summary>
		public static IAction LoadToFirebox(Character character, Carriage locomotive, Cell fireBoxCell, OnActionCompleteDelegate onComplete = null)
		{
			LoadToFirebox loadToFirebox = GOAP.LoadToFirebox.Instantiate(character, onComplete);
			loadToFirebox.EnqueuePrecondition(MoveToCellPrecondition.Instantiate(character, locomotive, fireBoxCell, false, null, true, default(Vector3)));
			return loadToFirebox;
		}

		/// <summary>
		/// Same pattern as LoadToFirebox, with the move going to the tender cell.
		/// </summary>
		public static IAction CollectFromTenderAction(Character character, Carriage tenderCarriage, Cell tenderCell, OnActionCompleteDelegate onComplete = null)
		{
			CollectFromTender collectFromTender = CollectFromTender.Instantiate(character, onComplete);
			collectFromTender.EnqueuePrecondition(MoveToCellPrecondition.Instantiate(character, tenderCarriage, tenderCell, false, null, true, default(Vector3)));
			return collectFromTender;
		}

		public static IAction ConsumePotionsAction(Character character, OnActionCompleteDelegate onComplete = null)
		{
			Consume consume = Consume.Instantiate(character, onComplete);
			return consume;
		}

		/// <summary>
		/// Keeps the last target unless the character reports that it needs to retarget, in which
		/// case it takes the nearest target. Returns null when no target is found. The RangeAttack
		/// gets no conditions or preconditions here.
		/// </summary>
		public static IAction RangeAttackAIAction(Character character)
		{
			IAttackable attackable = character.LastTarget;
			if (character.IsNeedRetarget())
			{
				attackable = character.GetNearestTarget();
			}
			if (attackable != null)
			{
				RangeAttack rangeAttack = RangeAttack.Instantiate(character, attackable, null);
				return rangeAttack;
			}
			return null;
		}

		public static IAction EnemyAimTurretAction(Character character, Cell cell)
		{
			AimTurret aimTurret = AimTurret.Instantiate(character, cell, null);
			return aimTurret;
		}

		/// <summary>
		/// Searches the mini-game for a tactical point that suits skillKind and builds a Move
		/// there, preceded by an enemy-attack precondition and a rotation. Returns null when the
		/// character has no mini-game data or the search finds no target. With findExitPoint, the
		/// search is set up for a train exit point instead of a combat position.
		/// </summary>
		public static IAction FindTacticalPointMoveAndAttackAction(Character character, ESkillKind skillKind = ESkillKind.Melee, bool findExitPoint = false)
		{
			MiniGameData miniGameData = character.MiniGameData;
			if (miniGameData != null)
			{
				// This NodeSearchProperties object is shared through the special-modifier context
				// and indexed by skill. Only kindMask is put back after the search; searchKind,
				// slotKindMask, point and searchPredicate keep the values written here for the
				// next search with this skill.
				NodeSearchProperties nodeSearchProperties = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.nodeSearchPropertiesBySkill[(int)skillKind];
				nodeSearchProperties.searcher = character;
				IMiniGameRequestable miniGameRequestable = miniGameData.MiniGameRequestable;
				// Saved here so that kindMask can be restored once the search has run.
				int kindMask = nodeSearchProperties.kindMask;
				if (findExitPoint)
				{
					nodeSearchProperties.kindMask = 256;
					nodeSearchProperties.searchKind = ENodeSearchKind.Closest;
					nodeSearchProperties.slotKindMask = 3;
					// Enemies are flagged WarningState while they look for an exit point, and the
					// flag is cleared on any other search.
					if (character.IsEnemy)
					{
						character.WarningState = true;
					}
				}
				else
				{
					if (character.IsEnemy)
					{
						character.WarningState = false;
					}
					switch (skillKind)
					{
					case ESkillKind.Rifle:
					case ESkillKind.Heal:
					case ESkillKind.Bow:
						nodeSearchProperties.slotKindMask = 3;
						break;
					case ESkillKind.Revolver:
					case ESkillKind.Tnt:
						nodeSearchProperties.searchKind = ENodeSearchKind.ClosestToTrain;
						nodeSearchProperties.slotKindMask = 3;
						break;
					case ESkillKind.Turret:
						nodeSearchProperties.kindMask = 4;
						nodeSearchProperties.slotKindMask = 1;
						break;
					case ESkillKind.Survive:
						nodeSearchProperties.kindMask = 4;
						nodeSearchProperties.slotKindMask = 2;
						break;
					case ESkillKind.Fix:
						nodeSearchProperties.slotKindMask = 4;
						break;
					// Melee searches from the character's own position and skips any tactical
					// point whose id the character has already visited.
					case ESkillKind.Melee:
						nodeSearchProperties.searchKind = ENodeSearchKind.ClosestToPoint;
						nodeSearchProperties.kindMask = 2;
						nodeSearchProperties.point = character.Position;
						nodeSearchProperties.searchPredicate = ((TacticalPointItem x, NodeSearchProperties y) => !y.searcher.HasVistedTactcialPoint(x.node.TacticalPoint.Id));
						break;
					}
				}
				// The true argument asks the search to reserve the slot it finds, matching
				// reserveSlot in MiniGameTarget.
				miniGameRequestable.FindTacticalPointPathFillData(nodeSearchProperties, true);
				nodeSearchProperties.kindMask = kindMask;
				WalkableTarget walkableTarget = miniGameData.TargetNewInstance;
				if (walkableTarget != null)
				{
					// The slot is looked up through miniGameData.SlotId when the move completes,
					// not when the action is built. The character attaches to it only if it is in
					// range and available. An exit-point visit is recorded only when that attach
					// succeeds.
					OnActionCompleteDelegate onComplete = delegate(Character x)
					{
						TacticalPointSlot tacticalPointSlot = TacticalPointSlot.FindSlotById(miniGameData.SlotId);
						if (tacticalPointSlot.AttachIfInRangeAndAvailable(x) && findExitPoint)
						{
							x.TrainExitPointVisited = true;
						}
						// A character whose highest skill is melee and that is not heading for an
						// exit sits down, and its shelter time ends enemyShelterUsageTime after
						// the current game time.
						if (x.GetHighestSkillKind() == ESkillKind.Melee && !findExitPoint)
						{
							x.Pose = ETacticalPointSlotPose.Sit;
							x.ShelterUsageTime = GameTime.time.Time + BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.enemyShelterUsageTime;
						}
					};
					Move move = Move.Instantiate(character, walkableTarget, onComplete, null);
					move.EnqueuePrecondition(EnemyAttackPrecondition.Instantiate(character));
					move.EnqueuePrecondition(RotatePrecondition.Instantiate(character, walkableTarget));
					return move;
				}
			}
			return null;
		}

		/// <summary>
		/// For riders: an Idle that first makes the enemy enter a carriage and then attack, and
		/// that holds an InCarriageCondition.
		/// </summary>
		public static IAction AttackAndMoveActionRider(Character character)
		{
			Idle idle = GOAP.Idle.Instantiate(character, null, null);
			idle.EnqueuePrecondition(EnemyEnterCarriagePrecondition.Instantiate(character));
			idle.EnqueuePrecondition(EnemyAttackPrecondition.Instantiate(character));
			idle.AddCondition(InCarriageCondition.Instantiate(character));
			return idle;
		}

		/// <summary>
		/// Same as the rider form but moves toward the character's waypoint target and rotates
		/// toward it as a third precondition.
		/// </summary>
		public static IAction AttackAndMoveActionSimple(Character character)
		{
			Move move = Move.Instantiate(character, character.WaypointTarget, null, null);
			move.EnqueuePrecondition(EnemyEnterCarriagePrecondition.Instantiate(character));
			move.EnqueuePrecondition(EnemyAttackPrecondition.Instantiate(character));
			move.EnqueuePrecondition(RotatePrecondition.Instantiate(character, character.WaypointTarget));
			move.AddCondition(InCarriageCondition.Instantiate(character));
			return move;
		}

		/// <summary>
		/// Picks the form by case. A non-rider with a waypoint that is not over moves along it. A
		/// non-rider without one walks to the nearest enemy spawn cell on the user train. A rider
		/// idles. Every form gets enter-carriage and attack preconditions, and all of them get the
		/// InCarriageCondition at the end.
		/// </summary>
		public static IAction AttackAndMoveAction(Character character)
		{
			IAction action;
			if (!character.IsRider)
			{
				if (character.WaypointTarget != null && !character.WaypointTarget.IsOver)
				{
					Move move = Move.Instantiate(character, character.WaypointTarget, null, null);
					move.EnqueuePrecondition(EnemyEnterCarriagePrecondition.Instantiate(character));
					move.EnqueuePrecondition(EnemyAttackPrecondition.Instantiate(character));
					move.EnqueuePrecondition(RotatePrecondition.Instantiate(character, character.WaypointTarget));
					action = move;
				}
				else
				{
					Carriage spawnCarriage;
					Cell spawnCell = Train.userTrain.FindNearestSpawnPointForEnemy(character, out spawnCarriage);
					// GlobalMoveToCellAction has already enqueued a rotation toward its global
					// target, so this path ends with two rotation preconditions, the second toward
					// the spawn cell itself.
					action = Planner.GlobalMoveToCellAction(character, spawnCarriage, spawnCell, null);
					action.EnqueuePrecondition(EnemyEnterCarriagePrecondition.Instantiate(character));
					action.EnqueuePrecondition(EnemyAttackPrecondition.Instantiate(character));
					action.EnqueuePrecondition(RotatePrecondition.Instantiate(character, spawnCell));
				}
			}
			else
			{
				Idle idle = GOAP.Idle.Instantiate(character, null, null);
				idle.EnqueuePrecondition(EnemyEnterCarriagePrecondition.Instantiate(character));
				idle.EnqueuePrecondition(EnemyAttackPrecondition.Instantiate(character));
				action = idle;
			}
			action.AddCondition(InCarriageCondition.Instantiate(character));
			return action;
		}

		/// <summary>
		/// Builds a RangeAttack that stops when the target dies. A target on a carriage is
		/// approached by finding an empty cell around it; any other target must stay in a carriage
		/// and is shot at from an empty window cell. Rotation and a primary-weapon shot delay are
		/// always the last two preconditions.
		/// </summary>
		public static IAction RangeAttackAction(Character character, IAttackable attackable, OnActionCompleteDelegate onComplete = null)
		{
			RangeAttack rangeAttack = RangeAttack.Instantiate(character, attackable, onComplete);
			rangeAttack.AddCondition(IsDeadCondition.Instantiate(attackable));
			if (attackable.IsConnectedToCarriage)
			{
				// The cell search radius is the smaller of the attack range and the current
				// distance. For example, with range 8 a target 5 away gives 5 and a target 12 away
				// gives 8, so the character never looks for cells farther out than its weapon
				// reaches.
				float distance = Mathf.Min(character.AttackRange, Vector3.Distance(attackable.Position, character.Position));
				rangeAttack.EnqueuePrecondition(FindEmptyCellAroundEnemyPrecondition.Instantiate(character, attackable, distance));
			}
			else
			{
				rangeAttack.AddCondition(InCarriageCondition.Instantiate(attackable));
				rangeAttack.EnqueuePrecondition(FindEmptyWindowCellPrecondition.Instantiate(character, attackable));
			}
			rangeAttack.EnqueuePrecondition(RotatePrecondition.Instantiate(character, attackable));
			rangeAttack.EnqueuePrecondition(ShotDelayPrecondition.Instantiate(character, EWeapon.PrimaryWeapon));
			return rangeAttack;
		}

		/// <summary>
		/// Melee needs a cell within 1 unit of the enemy. The action ends when the enemy dies or
		/// moves out of melee-weapon range.
		/// </summary>
		public static IAction MeleeAttackAction(Character character, IAttackable enemy, OnActionCompleteDelegate onComplete = null)
		{
			MeleeAttack meleeAttack = GOAP.MeleeAttack.Instantiate(character, enemy, onComplete);
			meleeAttack.AddCondition(IsDeadCondition.Instantiate(enemy));
			meleeAttack.AddCondition(EnemyOutOfAttackRangeCondition.Instantiate(character, enemy, character.MeleeWeapon));
			meleeAttack.EnqueuePrecondition(FindEmptyCellAroundEnemyPrecondition.Instantiate(character, enemy, 1f));
			meleeAttack.EnqueuePrecondition(RotatePrecondition.Instantiate(character, enemy));
			return meleeAttack;
		}

		/// <summary>
		/// Chooses melee or ranged. Melee is picked only for an enemy on a carriage when the
		/// character holds a melee weapon, and then either the debug flag onlyMeleeInCarriage is
		/// set, or there is an empty cell next to the enemy's cell and the ranged option is no
		/// better. Otherwise a ranged weapon gives a RangeAttack, and with neither the result is
		/// null.
		/// </summary>
		public static IAction AttackAction(Character character, IAttackable enemy, OnActionCompleteDelegate onComplete = null)
		{
			if (enemy.IsConnectedToCarriage && character.MeleeWeapon != null)
			{
				if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.onlyMeleeInCarriage)
				{
					return Planner.MeleeAttackAction(character, enemy, onComplete);
				}
				Carriage byId = Singleton<CarriageManager>.instance.GetById(enemy.ParentId);
				Cell cellForPos = byId.GetCellForPos(enemy.Position);
				// Melee wins when a neighbouring empty cell exists and the character has no ranged
				// weapon, or holds TNT, or is closer than 1.5 units, or its ranged efficiency
				// against this enemy is at least 1. For example, a rifle at distance 3 with
				// efficiency 0.6 falls through to RangeAttackAction, while at distance 1.2 it
				// picks melee.
				if (byId.GetNearestEmptyCell(character, cellForPos, 1, true) != null && (character.RangedWeapon == null || (character.RangedWeapon != null && (character.RangedWeapon.WeaponType == EWeaponType.TNT || character.DistanceTo(enemy) < 1.5f || PlannerHelper.GetRangeWeaponEfficiency(character, enemy) >= 1f))))
				{
					return Planner.MeleeAttackAction(character, enemy, onComplete);
				}
			}
			if (character.RangedWeapon != null)
			{
				IAction result = Planner.RangeAttackAction(character, enemy, onComplete);
				return result;
			}
			return null;
		}

		public static IAction ChangePosAction(Character character, ETacticalPointSlotPose pose, OnActionCompleteDelegate onComplete = null)
		{
			return ChangePose.Instantiate(character, pose, onComplete);
		}

		/// <summary>
		/// When the character is targeting someone and the kind is Hospital, that patient's
		/// DoctorId is cleared first. The result is a one-frame wait that ends if the character
		/// dies. If the character is not already at a tactical point of this kind, a move to the
		/// nearest one is enqueued before the wait.
		/// </summary>
		public static IAction ReloadMedkitAction(Character character, ETacticalPointKind tacticalPointKind)
		{
			if (character.TargetId != -1 && tacticalPointKind == ETacticalPointKind.Hospital)
			{
				Character byId = Singleton<CharacterManager>.instance.GetById(character.TargetId);
				byId.DoctorId = -1;
			}
			IAction action = Planner.WaitOneFrameAction(character);
			action.AddCondition(IsDeadCondition.Instantiate(character));
			int tacticalPointId = character.TacticalPointId;
			// An id of -1 means the character is at no tactical point, which always triggers the
			// search.
			if (tacticalPointId == -1 || Singleton<TacticalPointManager>.instance.GetById(tacticalPointId).Kind != tacticalPointKind)
			{
				// The tactical point kind is passed straight through as the search kind mask.
				OutdoorMovementProperties outdoorMovementProperties = new OutdoorMovementProperties(false, true, (int)tacticalPointKind, 3);
				WalkableTarget walkableTarget = Planner.MiniGameTarget(character, character.Position, outdoorMovementProperties);
				if (walkableTarget == null)
				{
					throw new System.NotSupportedException("Should have been handled in EnemyReloadMedkitPrecondition");
				}
				IWalkable[] path = walkableTarget.Path;
				// The move goes to the last walkable node of the found path rather than to the
				// whole target.
				IWalkable destination = path[path.Length - 1];
				action.EnqueuePrecondition(OutdoorMovePrecondition.Instantiate(character, destination, outdoorMovementProperties));
			}
			return action;
		}

		/// <summary>
		/// Builds a Fix of a tactical point for an enemy engineer. Creating the action immediately
		/// links the two, with the point's EngineerId set to the character and the character's
		/// TargetId set to the point. The appended completion handler undoes that link, detaches
		/// the character from its slot and sets the primary state to None.
		/// </summary>
		public static IAction EnemyFixAction(Character character, TacticalPoint tacticalPoint, OnActionCompleteDelegate onComplete = null)
		{
			onComplete += delegate(Character c)
			{
				c.PrimaryState = BaseState.Factory.None;
				// The point is found again through TargetId when the handler runs, and a missing
				// point is skipped, though TargetId is still reset.
				TacticalPoint byId = Singleton<TacticalPointManager>.instance.GetById(c.TargetId);
				if (byId != null)
				{
					byId.EngineerId = -1;
					int slotId = c.SlotId;
					if (slotId != -1)
					{
						TacticalPointSlot tacticalPointSlot = byId.FindSlotById(slotId);
						tacticalPointSlot.Detach(c);
					}
				}
				c.TargetId = -1;
			};
			tacticalPoint.EngineerId = character.Id;
			character.TargetId = tacticalPoint.Id;
			Fix fix = GOAP.Fix.Instantiate(character, tacticalPoint, onComplete, null);
			fix.AddCondition(IsDeadCondition.Instantiate(character));
			fix.AddCondition(IsDeadCondition.Instantiate(tacticalPoint));
			fix.EnqueuePrecondition(EnemyReloadMedkitPrecondition.Instantiate(character, ETacticalPointKind.Forge));
			OutdoorMovementProperties outdoorMovementProperties = new OutdoorMovementProperties(false, true, 255, 4);
			outdoorMovementProperties.includeSelfOccupied = true;
			outdoorMovementProperties.distanceThreshold = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.minDistanceToFix;
			IPositionProvider destination = null;
			// When the character is not already at this point, the search runs near the point's
			// position and the move goes to the last node of the found path. Otherwise the
			// destination is whatever the point's IsAttached returns for the character.
			if (character.TacticalPointId != tacticalPoint.Id)
			{
				WalkableTarget walkableTarget = Planner.MiniGameTarget(character, tacticalPoint.Position, outdoorMovementProperties);
				if (walkableTarget == null)
				{
					throw new System.NotSupportedException("Should have been handled in EnemyReloadMedkitPrecondition");
				}
				IWalkable[] path = walkableTarget.Path;
				destination = path[path.Length - 1];
			}
			else
			{
				destination = tacticalPoint.IsAttached(character);
			}
			fix.EnqueuePrecondition(OutdoorMovePrecondition.Instantiate(character, destination, outdoorMovementProperties));
			return fix;
		}

		/// <summary>
		/// Enemy version of healing. The patient's DoctorId and the healer's TargetId are linked at
		/// once and unlinked on completion. The healer reloads its medkit at a hospital point
		/// first, then moves to the patient, using the patient as the slot to approach and
		/// minDistanceToHeal as the distance threshold.
		/// </summary>
		public static IAction EnemyHealAction(Character character, Character patient, OnActionCompleteDelegate onComplete = null)
		{
			onComplete += delegate(Character c)
			{
				c.PrimaryState = BaseState.Factory.None;
				Character byId = Singleton<CharacterManager>.instance.GetById(c.TargetId);
				if (byId != null)
				{
					byId.DoctorId = -1;
				}
				c.TargetId = -1;
			};
			patient.DoctorId = character.Id;
			character.TargetId = patient.Id;
			Heal heal = GOAP.Heal.Instantiate(character, patient, onComplete, null);
			heal.AddCondition(IsDeadCondition.Instantiate(character));
			heal.AddCondition(IsDeadCondition.Instantiate(patient));
			heal.EnqueuePrecondition(EnemyReloadMedkitPrecondition.Instantiate(character, ETacticalPointKind.Hospital));
			OutdoorMovementProperties outdoorMovementProperties = new OutdoorMovementProperties(true, false, 255, 3);
			outdoorMovementProperties.distanceThreshold = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.minDistanceToHeal;
			outdoorMovementProperties.inSlot = patient;
			heal.EnqueuePrecondition(OutdoorMovePrecondition.Instantiate(character, patient, outdoorMovementProperties));
			return heal;
		}

		/// <summary>
		/// Both the caller's completion and cancel handlers get an extra step that sets the primary
		/// state to None, so the state is reset whichever way the heal ends. Combining a null
		/// handler with the new delegate just gives the new delegate. The heal stops when either
		/// side dies, the medkit runs out, the patient leaves its carriage, or the cell distance
		/// condition with a value of 1 between them trips.
		/// </summary>
		public static IAction HealAction(Character character, Character patient, OnActionCompleteDelegate onComplete = null, OnActionCompleteDelegate onCancel = null)
		{
			OnActionCompleteDelegate onHealComplete = onComplete + new OnActionCompleteDelegate(delegate(Character c)
			{
				c.PrimaryState = BaseState.Factory.None;
			});
			OnActionCompleteDelegate onHealCancel = onCancel + new OnActionCompleteDelegate(delegate(Character c)
			{
				c.PrimaryState = BaseState.Factory.None;
			});
			Heal heal = GOAP.Heal.Instantiate(character, patient, onHealComplete, onHealCancel);
			heal.AddCondition(IsDeadCondition.Instantiate(character));
			heal.AddCondition(IsDeadCondition.Instantiate(patient));
			heal.AddCondition(IsMedKitEmptyCondition.Instantiate(character));
			heal.AddCondition(IsConnectedToCarriageCondition.Instantiate(patient));
			heal.AddCondition(CellDistanceCondition.Instantiate(character, patient, 1));
			// Only a patient on a carriage gets an empty-cell precondition at the patient's cell.
			if (patient.IsConnectedToCarriage)
			{
				Carriage byId = Singleton<CarriageManager>.instance.GetById(patient.ParentId);
				heal.EnqueuePrecondition(FindEmptyCellPrecondition.Instantiate(character, byId, byId.GetCellForPos(patient.Position), true));
			}
			return heal;
		}

		/// <summary>
		/// An Idle that holds until the character dies, is healed, or sees an enemy around, as set
		/// by the three conditions.
		/// </summary>
		public static IAction HealedIdleAction(Character character)
		{
			Idle idle = GOAP.Idle.Instantiate(character, null, null);
			idle.AddCondition(IsDeadCondition.Instantiate(character));
			idle.AddCondition(NotHealedCondition.Instantiate(character));
			idle.AddCondition(EnemyAroundCondition.Instantiate(character));
			return idle;
		}

		/// <summary>
		/// Same as ReloadMedkitAction without the DoctorId step: a one-frame wait, preceded by a
		/// move to the nearest tactical point of the given kind unless the character is already at
		/// one.
		/// </summary>
		public static IAction MoveToTacticalPointByKindAction(Character character, ETacticalPointKind tacticalPointKind)
		{
			IAction action = Planner.WaitOneFrameAction(character);
			action.AddCondition(IsDeadCondition.Instantiate(character));
			int tacticalPointId = character.TacticalPointId;
			if (tacticalPointId == -1 || Singleton<TacticalPointManager>.instance.GetById(tacticalPointId).Kind != tacticalPointKind)
			{
				OutdoorMovementProperties outdoorMovementProperties = new OutdoorMovementProperties(false, true, (int)tacticalPointKind, 3);
				WalkableTarget walkableTarget = Planner.MiniGameTarget(character, character.Position, outdoorMovementProperties);
				if (walkableTarget == null)
				{
					throw new System.NotSupportedException("Should have been handled in EnemyReloadMedkitPrecondition");
				}
				IWalkable[] path = walkableTarget.Path;
				IWalkable destination = path[path.Length - 1];
				action.EnqueuePrecondition(OutdoorMovePrecondition.Instantiate(character, destination, outdoorMovementProperties));
			}
			return action;
		}

		/// <summary>
		/// The instance wrappers from here on build an action with the matching static factory and
		/// install it with AddAction, which cancels whatever the character was doing.
		/// </summary>
		public void Throw(Character character, IThrowable throwable, IAttackable target, OnActionCompleteDelegate onComplete = null, OnActionCompleteDelegate onCancel = null)
		{
			IAction action = Planner.ThrowAction(character, throwable, target, onComplete, onCancel);
			this.AddAction(character, action);
		}

		public static IAction ThrowAction(Character character, IThrowable throwable, IAttackable target, OnActionCompleteDelegate onComplete = null, OnActionCompleteDelegate onCancel = null)
		{
			Throw throwAction = GOAP.Throw.Instantiate(character, throwable, target, onComplete, onCancel);
			throwAction.AddCondition(OutOfThrowRangeCondition.Instantiate(character, throwable, target));
			return throwAction;
		}

		public void Heal(Character character, Character patient, OnActionCompleteDelegate onComplete = null, OnActionCompleteDelegate onCancel = null)
		{
			IAction action = Planner.HealAction(character, patient, onComplete, onCancel);
			this.AddAction(character, action);
		}

		public void MeleeAttack(Character character, IAttackable enemy, OnActionCompleteDelegate onComplete = null)
		{
			IAction action = Planner.MeleeAttackAction(character, enemy, onComplete);
			this.AddAction(character, action);
		}

		public void AttackRange(Character character, IAttackable enemy, OnActionCompleteDelegate onComplete = null)
		{
			IAction action = Planner.RangeAttackAction(character, enemy, onComplete);
			this.AddAction(character, action);
		}

		/// <summary>
		/// An Idle whose completion and cancel both call onComplete. The behavior is reset to
		/// Default before the preconditions are built. It ends when the enemy dies or the behavior
		/// switches.
		/// </summary>
		public void Attack(Character character, IAttackable enemy, OnActionCompleteDelegate onComplete = null)
		{
			Idle idle = GOAP.Idle.Instantiate(character, onComplete, onComplete);
			character.Behavior = ECharacterBehavior.Default;
			idle.AddCondition(IsDeadCondition.Instantiate(enemy));
			idle.AddCondition(SwitchBehaviorCondition.Instantiate(character));
			idle.EnqueuePrecondition(StandUpPrecondition.Instantiate(character, enemy));
			idle.EnqueuePrecondition(IfCellNotEmptyPrecondition.Instantiate(character));
			idle.EnqueuePrecondition(AttackPrecondition.Instantiate(character, enemy));
			idle.EnqueuePrecondition(AttackOutsidePrecondition.Instantiate(character, enemy));
			this.AddAction(character, idle);
		}

		/// <summary>
		/// Ends when the target leaves the range of the actor's ranged weapon. The actor stands up
		/// and rotates toward the target first.
		/// </summary>
		public void AbilityRangeAttack(Character actor, IAttackable targetAttackable, OnActionCompleteDelegate onComplete = null)
		{
			AbilityRangeAttack abilityRangeAttack = GOAP.AbilityRangeAttack.Instantiate(actor, targetAttackable, onComplete);
			abilityRangeAttack.AddCondition(EnemyOutOfAttackRangeCondition.Instantiate(actor, targetAttackable, actor.RangedWeapon));
			abilityRangeAttack.EnqueuePrecondition(StandUpPrecondition.Instantiate(actor, targetAttackable));
			abilityRangeAttack.EnqueuePrecondition(RotatePrecondition.Instantiate(actor, targetAttackable));
			this.AddAction(actor, abilityRangeAttack);
		}

		/// <summary>
		/// Ends when the enemy leaves its carriage or moves out of melee-weapon range.
		/// </summary>
		public void AbilityMeleeAttack(Character character, IAttackable enemy, OnActionCompleteDelegate onComplete = null)
		{
			AbilityMeleeAttack abilityMeleeAttack = GOAP.AbilityMeleeAttack.Instantiate(character, enemy, onComplete);
			abilityMeleeAttack.AddCondition(IsConnectedToCarriageCondition.Instantiate(enemy));
			abilityMeleeAttack.AddCondition(EnemyOutOfAttackRangeCondition.Instantiate(character, enemy, character.MeleeWeapon));
			abilityMeleeAttack.EnqueuePrecondition(StandUpPrecondition.Instantiate(character, enemy));
			abilityMeleeAttack.EnqueuePrecondition(RotatePrecondition.Instantiate(character, enemy));
			this.AddAction(character, abilityMeleeAttack);
		}

		/// <summary>
		/// A patient on a carriage adds an empty-cell precondition at its cell between the stand-up
		/// and rotate steps.
		/// </summary>
		public void AbilityInstantHeal(Character character, Character patient, OnActionCompleteDelegate onComplete = null)
		{
			AbilityInstantHeal abilityInstantHeal = GOAP.AbilityInstantHeal.Instantiate(character, patient, null);
			abilityInstantHeal.AddCondition(IsDeadCondition.Instantiate(patient));
			abilityInstantHeal.AddCondition(IsConnectedToCarriageCondition.Instantiate(patient));
			abilityInstantHeal.EnqueuePrecondition(StandUpPrecondition.Instantiate(character, patient));
			if (patient.IsConnectedToCarriage)
			{
				Carriage byId = Singleton<CarriageManager>.instance.GetById(patient.ParentId);
				abilityInstantHeal.EnqueuePrecondition(FindEmptyCellPrecondition.Instantiate(character, byId, byId.GetCellForPos(patient.Position), true));
			}
			abilityInstantHeal.EnqueuePrecondition(RotatePrecondition.Instantiate(character, patient));
			this.AddAction(character, abilityInstantHeal);
		}

		/// <summary>
		/// The behavior is set after the action is built and before it is installed.
		/// </summary>
		public void ExtinguishFire(Character character, Carriage carriage, Fire fire, OnActionCompleteDelegate onComplete = null, bool userDefined = false)
		{
			IAction action = Planner.ExtinguishFireAction(character, carriage, fire, onComplete, userDefined);
			character.Behavior = ECharacterBehavior.ExtinguishFire;
			this.AddAction(character, action);
		}

		public void Fix(Character character, Carriage carriage, FixPoint fixPoint, OnActionCompleteDelegate onComplete = null, OnActionCompleteDelegate onCancel = null, bool userDefined = false)
		{
			IAction action = Planner.FixAction(character, carriage, fixPoint, onComplete, onCancel, userDefined);
			character.Behavior = ECharacterBehavior.FixCarriage;
			this.AddAction(character, action);
		}

		public void JointRepair(Character character, CarriageJoint joint, OnActionCompleteDelegate onComplete = null)
		{
			IAction action = Planner.JointRepairAction(character, joint, onComplete);
			this.AddAction(character, action);
		}

		public void Detach(Character character, CarriageJoint joint, OnActionCompleteDelegate onComplete = null)
		{
			IAction action = Planner.DetachAction(character, joint, onComplete);
			this.AddAction(character, action);
		}

		public void MoveToCell(Character character, Carriage carriage, Cell cell, OnActionCompleteDelegate onComplete = null)
		{
			IAction action = Planner.MoveToCellAction(character, carriage, cell, onComplete, true);
			this.AddAction(character, action);
		}

		/// <summary>
		/// Installs a bare Move with no conditions or preconditions.
		/// </summary>
		public void MoveToTarget(Character character, ITarget target, OnActionCompleteDelegate onComplete = null)
		{
			Move move = Move.Instantiate(character, target, onComplete, null);
			this.AddAction(character, move);
		}

		/// <summary>
		/// Builds a UseHealZone on the carriage that owns the zone. It ends when the zone's kit is
		/// empty, the zone is disabled, or the character is healthy. A null targetCell is replaced
		/// by the character's current cell for the slot search.
		/// </summary>
		public static IAction UseHealZoneAction(Character character, HealZone healZone, Cell targetCell, OnActionCompleteDelegate onComplete = null)
		{
			Carriage byId = Singleton<CarriageManager>.instance.GetById(healZone.ParentId);
			UseHealZone useHealZone = GOAP.UseHealZone.Instantiate(character, healZone, onComplete);
			useHealZone.AddCondition(IsRepairKitEmptyCondition.Instantiate(healZone));
			useHealZone.AddCondition(IsHealZoneDisabledCondition.Instantiate(healZone));
			useHealZone.AddCondition(IsHealthyCondition.Instantiate(character));
			useHealZone.EnqueuePrecondition(FindEmptySlotPrecondition.Instantiate(character, byId, healZone, targetCell ?? Singleton<CarriageManager>.instance.FindCurrentCell(character)));
			useHealZone.EnqueuePrecondition(IsOnFirePrecondition.Instantiate(character, byId, healZone));
			useHealZone.EnqueuePrecondition(IsNotServiceablePrecondition.Instantiate(character, byId));
			return useHealZone;
		}

		/// <summary>
		/// The Idle itself has no completion handler; onComplete goes to the turret slot
		/// precondition instead. The Idle ends when the turret is disabled, the character dies, or
		/// its behavior switches.
		/// </summary>
		private static IAction UseTurretAction(Character character, Turret turret, OnActionCompleteDelegate onComplete = null)
		{
			Carriage byId = Singleton<CarriageManager>.instance.GetById(turret.ParentId);
			Idle idle = GOAP.Idle.Instantiate(character, null, null);
			idle.AddCondition(IsTurretDisabledCondition.Instantiate(turret));
			idle.AddCondition(IsDeadCondition.Instantiate(character));
			idle.AddCondition(SwitchBehaviorCondition.Instantiate(character));
			idle.EnqueuePrecondition(FindEmptyBestTurretSlotPrecondition.Instantiate(character, byId, turret, onComplete));
			return idle;
		}

		/// <summary>
		/// The returned ReleaseSlot sets the primary state to Idle when it completes. A character
		/// not yet in any slot (SlotId -1) first moves to the given slot, facing its initial
		/// direction, and on arrival sits down and has its shelter time extended if it did get a
		/// slot.
		/// </summary>
		public static IAction UseShelterAction(Character character, TacticalPointSlot slot)
		{
			OnActionCompleteDelegate onComplete = delegate(Character c)
			{
				c.PrimaryState = BaseState.Factory.Idle;
			};
			ReleaseSlot releaseSlot = ReleaseSlot.Instantiate(character, onComplete);
			if (character.SlotId == -1)
			{
				OutdoorMovementProperties outdoorMovementProperties = new OutdoorMovementProperties(false, true, 2, 3);
				outdoorMovementProperties.directionOffset = slot.InitialDirection;
				outdoorMovementProperties.onMoveComplete = delegate(Character x)
				{
					if (x.SlotId != -1)
					{
						x.Pose = ETacticalPointSlotPose.Sit;
						x.ShelterUsageTime = GameTime.time.Time + BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.enemyShelterUsageTime;
					}
				};
				releaseSlot.EnqueuePrecondition(OutdoorMovePrecondition.Instantiate(character, slot, outdoorMovementProperties));
			}
			return releaseSlot;
		}

		public void UseHealZone(Character character, HealZone healZone, Cell targetCell, OnActionCompleteDelegate onComplete = null)
		{
			IAction action = Planner.UseHealZoneAction(character, healZone, targetCell, onComplete);
			this.AddAction(character, action);
		}

		/// <summary>
		/// Nothing is installed, and the character's current actions are kept, when the turret
		/// refuses this operator.
		/// </summary>
		public void UseTurret(Character character, Turret turret, OnActionCompleteDelegate onComplete = null)
		{
			if (turret.CheckAllowOperator(character))
			{
				IAction action = Planner.UseTurretAction(character, turret, onComplete);
				this.AddAction(character, action);
			}
		}

		/// <summary>
		/// Unlike RotateToTargetAction, this adds no EnemyAroundCondition, so only the given
		/// condition and precondition apply.
		/// </summary>
		public void RotateTo(Character character, DirectionTarget target, ICondition condition = null, IPrecondition precondition = null, OnActionCompleteDelegate onComplete = null)
		{
			Rotate rotate = Rotate.Instantiate(character, target, onComplete);
			rotate.EnqueuePrecondition(precondition);
			rotate.AddCondition(condition);
			this.AddAction(character, rotate);
		}

		public void FixAI(Character character)
		{
			IAction action = Planner.FixAIAction(character);
			this.AddAction(character, action);
		}

		/// <summary>
		/// AI repair loop as an Idle: fix if possible, otherwise use a shelter, otherwise handle
		/// having nothing to repair. It lasts while the train is alive.
		/// </summary>
		public static IAction FixAIAction(Character character)
		{
			Idle idle = GOAP.Idle.Instantiate(character, null, null);
			idle.EnqueuePrecondition(EnemyFixPrecondition.Instantiate(character));
			idle.EnqueuePrecondition(EnemyUseShelterPrecondition.Instantiate(character));
			idle.EnqueuePrecondition(NothingToRepairPrecondition.Instantiate(character));
			idle.AddCondition(IsTrainAliveCondition.Instantiate());
			return idle;
		}

		public void HealAI(Character character)
		{
			IAction action = Planner.HealAIAction(character);
			this.AddAction(character, action);
		}

		/// <summary>
		/// Same shape as FixAIAction, with healing in place of fixing and a no-patients fallback.
		/// </summary>
		public static IAction HealAIAction(Character character)
		{
			Idle idle = GOAP.Idle.Instantiate(character, null, null);
			idle.EnqueuePrecondition(EnemyHealPrecondition.Instantiate(character));
			idle.EnqueuePrecondition(EnemyUseShelterPrecondition.Instantiate(character));
			idle.EnqueuePrecondition(NoPatientsPrecondition.Instantiate(character));
			idle.AddCondition(IsTrainAliveCondition.Instantiate());
			return idle;
		}

		public void CaptureTrain(Character character)
		{
			IAction action = Planner.CaptureTrainAction(character);
			this.AddAction(character, action);
		}

		/// <summary>
		/// Builds the enemy capture loop as an Idle. Stun, a busy-cell check and the healed check
		/// always come first, and attack, detach and patrol always come last. In between goes the
		/// character's own PreconditionsChain when it is non-empty, or otherwise the seven default
		/// preconditions below.
		/// </summary>
		public static IAction CaptureTrainAction(Character character)
		{
			Idle idle = GOAP.Idle.Instantiate(character, null, null);
			idle.EnqueuePrecondition(IsStunedPrecondition.Instantiate(character));
			idle.EnqueuePrecondition(IfCellNotEmptyPrecondition.Instantiate(character));
			idle.EnqueuePrecondition(IsEnemyHealedPrecondition.Instantiate(character));
			EPreconditionKind[] preconditionsChain = character.PreconditionsChain;
			if (preconditionsChain != null && preconditionsChain.Length > 0)
			{
				PreconditionFactory.InstantiatePreconditionsChain(idle, preconditionsChain, character);
			}
			else
			{
				idle.EnqueuePrecondition(EnemyCheckSkillsFindTargetsAccordinglyPrecondition.Instantiate(character));
				idle.EnqueuePrecondition(EnemyUseShelterPrecondition.Instantiate(character));
				idle.EnqueuePrecondition(EnemyFindAndMoveToTrainExitPointPrecondition.Instantiate(character));
				idle.EnqueuePrecondition(EnemyEnterCarriagePrecondition.Instantiate(character));
				idle.EnqueuePrecondition(EnemyAttackAndMovePrecondition.Instantiate(character));
				idle.EnqueuePrecondition(EnemyTurretSupportPrecondition.Instantiate(character));
				idle.EnqueuePrecondition(EnemyAttackSupportPrecondition.Instantiate(character));
			}
			idle.EnqueuePrecondition(AttackPrecondition.Instantiate(character, null));
			idle.EnqueuePrecondition(EnemyDetachPrecondition.Instantiate(character));
			idle.EnqueuePrecondition(EnemyPatrolPrecondition.Instantiate(character));
			idle.AddCondition(IsTrainAliveCondition.Instantiate());
			return idle;
		}

		/// <summary>
		/// Only changes the behavior; the action chain is left as it is.
		/// </summary>
		public void TenderSupport(Character character)
		{
			character.Behavior = ECharacterBehavior.TenderSupport;
		}

		/// <summary>
		/// Installs a plain Idle, whereas Idle below asks CharacterBehaviorFactory for the
		/// character's default behavior action.
		/// </summary>
		public void EmptyIdle(Character character)
		{
			IAction action = GOAP.Idle.Instantiate(character, null, null);
			this.AddAction(character, action);
		}

		/// <summary>
		/// Update calls this to refill an empty chain and as the reset after too many passes.
		/// </summary>
		public void Idle(Character character)
		{
			IAction action = CharacterBehaviorFactory.GetBehavior(character);
			this.AddAction(character, action);
		}

		/// <summary>
		/// Cancels and releases the character's actions now, but the map entry is only removed at
		/// the start of the next Update. A character queued twice is removed once; the second
		/// Remove on the dictionary just fails quietly.
		/// </summary>
		public void Remove(Character character)
		{
			Planner.ActionState actionState;
			if (this._actionsMap.TryGetValue(character, out actionState))
			{
				actionState.Cancel();
			}
			this._toRemove.Add(character);
		}

		/// <summary>
		/// Drops both references without calling Cancel or Release, unlike Remove and
		/// ActionState.Cancel. The entry stays in the map, so the next Update sees an empty root
		/// and calls Idle.
		/// </summary>
		public void StopActions(Character character)
		{
			Planner.ActionState actionState;
			if (this._actionsMap.TryGetValue(character, out actionState))
			{
				actionState.rootAction = null;
				actionState.lastAction = null;
			}
		}

		/// <summary>
		/// Returns the deepest action below action, or null when action has no precondition action.
		/// The walk releases each intermediate action and hooks its cancel handler onto the next
		/// action's parent-cancel event, so cancelling the deepest one still reaches that handler.
		/// Past a depth of 10, an error is logged at each further step, but the walk goes on.
		/// </summary>
		private IAction NextAction(IAction action)
		{
			int depth = 0;
			IAction preconditionAction;
			IAction nextPrecondition;
			for (preconditionAction = action.PreconditionAction; preconditionAction != null; preconditionAction = nextPrecondition)
			{
				if (depth++ > 10)
				{
					Debug.LogError("[GOAP]Something went wrong internal");
				}
				nextPrecondition = preconditionAction.PreconditionAction;
				// Stops one step early so that the deepest action is returned, not released.
				if (nextPrecondition == null)
				{
					break;
				}
				nextPrecondition.OnParentActionCancel += preconditionAction.OnActionCancel;
				preconditionAction.Release();
			}
			return preconditionAction;
		}

		/// <summary>
		/// Spends dt on each character's chain. Run returns the time left over, and any positive
		/// remainder means the action finished, so the loop keeps going on the next action in the
		/// same frame. For example, with dt 0.016 and an action returning 0.006, that action is
		/// released and 0.006 is passed to whatever the chain yields next.
		/// </summary>
		public void Update(float dt, bool enableIdle = true)
		{
			// Queued removals are applied before enumeration starts, so the foreach below never
			// sees them being removed.
			for (int i = 0; i < this._toRemove.Count; i++)
			{
				Character key = this._toRemove[i];
				this._actionsMap.Remove(key);
			}
			this._toRemove.Clear();
			foreach (KeyValuePair<Character, Planner.ActionState> keyValuePair in this._actionsMap)
			{
				Planner.ActionState actionState = keyValuePair.Value;
				float timeLeft = dt;
				int iterations = 0;
				while (timeLeft > 0f)
				{
					if (actionState.rootAction != null)
					{
						// The action left from the previous pass is cancelled, its parent is
						// cancelled and it is released before the chain is walked again from the
						// root, so each pass chooses its deepest action anew.
						if (actionState.lastAction != null)
						{
							actionState.lastAction.Cancel();
							actionState.lastAction.CancelParent();
							actionState.lastAction.Release();
							actionState.lastAction = null;
						}
						IAction rootAction = this.NextAction(actionState.rootAction);
						if (rootAction == null)
						{
							// The root runs itself only when it has no precondition action. If it
							// finishes, it is released and the character is refilled through Idle
							// further down.
							timeLeft = actionState.rootAction.Run(timeLeft);
							if (timeLeft > 0f)
							{
								actionState.rootAction.Release();
								actionState.rootAction = null;
							}
						}
						else
						{
							timeLeft = rootAction.Run(timeLeft);
							// A finished precondition action also cancels its parent before being
							// released. An unfinished one, which left no time, is kept as
							// lastAction and cleaned up at the start of the next pass.
							if (timeLeft > 0f)
							{
								rootAction.CancelParent();
								rootAction.Release();
								rootAction = null;
							}
							actionState.lastAction = rootAction;
						}
					}
					// Counts passes for this character within this frame, to catch chains that
					// keep finishing without using up time.
					iterations++;
					if (iterations > 30)
					{
						// One error is logged on the 33rd pass, naming the character and root
						// action type or NULL ACTION.
						if (iterations == 33)
						{
							Debug.LogError(string.Concat(new object[]
							{
								iterations,
								". [GOAP]Something went wrong external for ",
								(actionState.rootAction == null) ? "NULL ACTION" : string.Concat(new object[]
								{
									actionState.rootAction.Character.Name,
									" ",
									actionState.rootAction.Character.Id,
									" in ",
									actionState.rootAction.GetType(),
									" Last precondition: ",
									actionState.rootAction.PreconditionAction
								}),
								": \n"
							}));
						}
						// After 35 passes the character is reset to Idle and Update returns at
						// once, so characters later in the enumeration are not advanced this
						// frame.
						if (iterations > 35)
						{
							if (actionState.rootAction != null)
							{
								this.Idle(actionState.rootAction.Character);
							}
							return;
						}
					}
					if (actionState.rootAction == null)
					{
						// Calling Idle on a character that already has an entry does not add to
						// _actionsMap, so the foreach stays valid. Characters queued for removal,
						// or all characters when enableIdle is false, are left with an empty chain
						// instead.
						Character character = keyValuePair.Key;
						if (!enableIdle || this._toRemove.Contains(character))
						{
							break;
						}
						this.Idle(character);
					}
				}
			}
		}

		/// <summary>
		/// Per-character chain state. rootAction is the goal installed by AddAction, and lastAction
		/// is the deepest action left unfinished by the last Update pass, or null.
		/// </summary>
		public class ActionState
		{
			public IAction lastAction;

			public IAction rootAction;

			/// <summary>
			/// Cancels and releases lastAction before rootAction, then nulls both. Calling it on an
			/// empty state does nothing.
			/// </summary>
			public void Cancel()
			{
				if (this.lastAction != null)
				{
					this.lastAction.Cancel();
					this.lastAction.Release();
					this.lastAction = null;
				}
				if (this.rootAction != null)
				{
					this.rootAction.Cancel();
					this.rootAction.Release();
					this.rootAction = null;
				}
			}
		}
	}
}
