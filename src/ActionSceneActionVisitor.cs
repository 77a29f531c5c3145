/*
 * Turns a click on a scene object, while a person is selected, into an order for that person:
 * attack, heal, move to a cell, put out a fire, repair, detach a joint, support the tender, use a
 * hospital slot or man a turret. The actor is not stored; the base class reads it from the current
 * selection visitor on each access, so handlers check it for null before acting. Most orders show
 * an action cursor keyed by the actor's id and give the planner a completion callback that hides
 * that cursor. Refusals are reported through the actor's view or a localized balloon, and nothing
 * is planned.
 */
using UnityEngine;
using GOAP;

public class ActionSceneActionVisitor : BaseActionVisitor
{
	public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.ActionSceneHoverVisitor; } }

	public override void OnEnter()
	{
		// Binds the action panel to whoever is selected at the moment this visitor becomes active.
		ActionSceneSelectionVisitor.SetActionPanelActor(Actor);
		base.OnEnter();
	}

	public override void Interact(PersonController person)
	{
		if (Actor != null)
		{
			if (person.Model.IsEnemy)
			{
				// An enemy on a carriage can always be attacked. An enemy off the carriage needs a
				// ranged weapon; without one, only the view's can't-range-attack reaction plays.
				if (person.Model.IsConnectedToCarriage || Actor.Model.RangedWeapon != null)
				{
					Singleton<Planner>.instance.Attack(Actor.Model, person.Model);
				}
				else
				{
					Actor.View.OnCantRangeAttack();
				}
			}
			else if (Actor != person && Actor.Model.HealSkill.CanHeal(person.Model))
			{
				// Healing needs a target other than the actor, a heal skill that accepts it, and a
				// target on a carriage. A target off the carriage is ignored without feedback.
				if (person.Model.IsConnectedToCarriage)
				{
					if (Actor.Model.MedkitHp > 0)
					{
						// The id is copied into a local because Actor is re-read from the
						// selection on each access. The callback therefore hides this actor's
						// cursor even if the selection changes before the heal completes.
						int actorID = Actor.Model.Id;
						ActionCursorManager.instance.SetCursor(person.Model, actorID, Vector3.zero);
						Singleton<Planner>.instance.Heal(Actor.Model, person.Model, (onComplete) =>
						{
							HideCursor(actorID);
						});
					}
					else
					{
						Actor.View.OnNotEnoughtMedKit();
					}
				}
			}
		}
	}

	public override void Interact(CarriageCellInfo cellInfo)
	{
		// A negative grid id skips the move entirely. The carriage lookup happens before the actor
		// is checked.
		if (cellInfo.grid.Id >= 0)
		{
			Carriage carriage = CarriageManager.instance.GetById(cellInfo.grid.Id);
			if (Actor != null && Actor.Model.IsConnectedToCarriage)
			{
				// Cells with the Disabled bit set in their type flags are not valid move targets.
				if ((cellInfo.cell.cellType & ECellType.Disabled) == 0)
				{
					int actorId = Actor.Model.Id;
					ActionCursorManager.instance.SetCursor(cellInfo.cell, actorId, Vector3.zero, true);
					Singleton<Planner>.instance.MoveToCell(Actor.Model, carriage, cellInfo.cell, (onComplete) =>
					{
						HideCursor(actorId);
					});
				}
			}
		}
	}

	public override void Interact(FireController fire)
	{
		if (Actor != null)
		{
			int actorID = Actor.Model.Id;
			// The burning carriage is found through the fire's ParentId. The cursor is placed at
			// the fire's own position on that carriage.
			Carriage carriage = CarriageManager.instance.GetById(fire.Model.ParentId);
			ActionCursorManager.instance.SetCursor(carriage, actorID, fire.Model.Position);
			Singleton<Planner>.instance.ExtinguishFire(Actor.Model, carriage, fire.Model, (onComplete) =>
			{
				HideCursor(actorID);
			}, true);
		}
	}

	public override void Interact(FixPointController fixPoint)
	{
		if (Actor != null)
		{
			Carriage carriage = CarriageManager.instance.GetById(fixPoint.Model.ParentId);
			// Repair goes ahead only while the carriage's relative hp is below the skill's
			// coefficient. With a coefficient of 0.8, a carriage at 0.5 proceeds and one at 0.8
			// gets OnCantFix. A repair kit with hp above zero is also required.
			if (Actor.Model.FixSkill.MaxFixHpCoefficient > carriage.RelativeHp)
			{
				if (Actor.Model.RepairKitHp > 0)
				{
					int actorID = Actor.Model.Id;
					ActionCursorManager.instance.SetCursor(carriage, actorID, fixPoint.Model.Position);
					Singleton<Planner>.instance.Fix(Actor.Model, carriage, fixPoint.Model, (onComplete) =>
					{
						HideCursor(actorID);
					}, null, true);
				}
				else
				{
					Actor.View.OnNotEnoughtRepKit();
				}
			}
			else
			{
				Actor.View.OnCantFix();
			}
		}
	}

	public override void Interact(TransportController transport)
	{
		if (Actor != null && Actor.Model.RangedWeapon != null)
		{
			// Attacks the first character registered under the transport's id. An empty list, or
			// an actor with no ranged weapon, does nothing.
			System.Collections.Generic.List<Character> bodies = CharacterManager.instance.Entities(transport.Model.Id);
			if (bodies.Count > 0)
			{
				Character body = bodies[0];
				Singleton<Planner>.instance.Attack(Actor.Model, body);
			}
		}
	}

	public override void Interact(TacticalPointController tacticalPoint)
	{
		// A tactical point with hp of zero or below is not attacked.
		if (Actor != null && tacticalPoint.Model.Hp > 0)
		{
			Singleton<Planner>.instance.Attack(Actor.Model, tacticalPoint.Model);
		}
	}

	public override void Interact(JointController joint)
	{
		if (Actor != null)
		{
			int actorID = Actor.Model.Id;
			ActionCursorManager.instance.SetCursor(joint.Model, actorID, Vector3.zero);
			Singleton<Planner>.instance.Detach(Actor.Model, joint.Model, (onComplete) =>
			{
				HideCursor(actorID);
			});
		}
	}

	public override void Interact(TenderController tender)
	{
		// Tender support is ordered only while the user train has coal mass above zero.
		if (Actor != null && Train.userTrain.CoalMass > 0)
		{
			Singleton<Planner>.instance.TenderSupport(Actor.Model);
		}
	}

	public override void Interact(HealZoneController healZone)
	{
		HandleHealZone(Actor, healZone, null);
	}

	public override void Interact(HealZoneSlotCellInfo cellInfo)
	{
		// A wounded actor (Hp below BaseHp) treats the slot as a hospital target. A healthy actor
		// on a carriage walks into the slot cell as if it were a carriage cell, using the carriage
		// id stored in the info.
		if (Actor != null && Actor.Model.Hp < Actor.Model.BaseHp)
		{
			HandleHealZone(Actor, cellInfo.healZoneController, cellInfo.cell);
		}
		else if (Actor != null && Actor.Model.IsConnectedToCarriage)
		{
			if ((cellInfo.cell.cellType & ECellType.Disabled) == 0)
			{
				int actorID = Actor.Model.Id;
				ActionCursorManager.instance.SetCursor(cellInfo.cell, actorID, Vector3.zero, true);
				Carriage carriage = CarriageManager.instance.GetById(cellInfo.carriageId);
				Singleton<Planner>.instance.MoveToCell(Actor.Model, carriage, cellInfo.cell, (onComplete) =>
				{
					HideCursor(actorID);
				});
			}
		}
	}

	public override void Interact(TurretController turretController)
	{
		if (Actor != null && !Actor.Model.IsEnemy)
		{
			if (!Actor.Model.IsPassenger)
			{
				// Clicking the turret the actor already controls re-attaches at once, with no walk
				// planned.
				if (Actor.ControlledTurret != null && Actor.ControlledTurret == turretController)
				{
					InternalAttachTurret(Actor, Actor, turretController);
				}
				else
				{
					// matchController fixes the person who was clicked with. The callback passes
					// the live Actor as well, so InternalAttachTurret switches visitors only if
					// that same person is still selected when the walk completes.
					PersonController matchController = Actor;
					TurretController createTurret = turretController;
					// An actor already holding the cannoneer or hard-worker slot is attached
					// immediately.
					if (turretController.Model.GetCharacter(Turret.ESlotType.Cannoneer) == Actor.Model
					    || turretController.Model.GetCharacter(Turret.ESlotType.HardWorker) == Actor.Model)
					{
						InternalAttachTurret(Actor, matchController, createTurret);
					}
					else
					{
						Cell freeCell = turretController.Model.EmptySlotCell;
						if (freeCell != null)
						{
							// A free slot that is on fire is refused with a balloon, and the
							// handler returns before any detach or cursor.
							if (freeCell.IsOccupiedByFire())
							{
								Actor.View.Say("I don't want to go into the fire!".Localize(ELCategory.Balloon), 2f);
								return ;
							}
							// The actor leaves any other turret before walking to this one's free
							// slot.
							if (Actor.ControlledTurret != null)
							{
								Actor.ControlledTurret.Detach(Actor);
							}
							int actorID = Actor.Model.Id;
							ActionCursorManager.instance.SetCursor(turretController.Model, actorID, freeCell.Position);
							Singleton<Planner>.instance.UseTurret(Actor.Model, turretController.Model, (onComplete) =>
							{
								InternalAttachTurret(Actor, matchController, createTurret);
								HideCursor(actorID);
							});
						}
						else
						{
							Actor.View.Say("This turret is busy!".Localize(ELCategory.Balloon), 2f);
						}
					}
				}
			}
			else
			{
				// Passengers are refused with a balloon. Enemy actors are ignored without one.
				Actor.View.Say("I am not allowed to control the turret!".Localize(ELCategory.Balloon), 2f);
			}
		}
	}

	#region private

	/// <summary>
	/// Forces TurretSupport behaviour, attaches the stored actor, and switches to the turret action
	/// and selection visitors only when the current actor equals the stored one. A null turret or
	/// turret model does nothing.
	/// </summary>
	private static void InternalAttachTurret(PersonController currentActor, PersonController storedActor,
	                                         TurretController turret)
	{
		if (turret != null && turret.Model != null)
		{
			if (storedActor.Model.Behavior != ECharacterBehavior.TurretSupport)
			{
				storedActor.Model.Behavior = ECharacterBehavior.TurretSupport;
			}

			turret.Attach(storedActor);

			if (currentActor != null && currentActor == storedActor)
			{
				// The action visitor is swapped before the selection visitor. The new visitor's
				// OnEnter therefore reads Actor from the old selection visitor, which still holds
				// this actor.
				IActionVisitor actionVisitor = ActionVisitorProvider.GetActionVisitor(turret);
				ActionVisitorHolder.SetActionVisitor(actionVisitor);

				ISelectionVisitor selectionVisitor = SelectionVisitorProvider.GetSelectionVisitor(storedActor, turret);
				SelectionVisitorHolder.SetSelectionVisitor(selectionVisitor);
			}
		}
	}

	/// <summary>
	/// targetCell is null when the hospital itself was clicked, and a specific cell when a slot was
	/// clicked. Checks run in order: actor wounded, then a free slot exists, then the hospital has
	/// repair-kit hp above zero.
	/// </summary>
	private static void HandleHealZone(PersonController actor, HealZoneController healZone, Cell targetCell)
	{
		if (actor != null && actor.Model.Hp < actor.Model.BaseHp)
		{
			Cell freeCell = healZone.Model.EmptySlotCell;
			if (freeCell != null)
			{
				if (healZone.Model.RelativeRepairKitHp > 0)
				{
					int actorID = actor.Model.Id;
					ActionCursorManager.instance.SetCursor(healZone.Model, actorID, healZone.Model.Position);
					// The actor's occupied cell on the user train is released when the order is
					// given, before the planner call.
					Train.userTrain.ReleaseOccupiedCell(actor.Model);
					Singleton<Planner>.instance.UseHealZone(actor.Model, healZone.Model, targetCell, (onComplete) =>
					{
						HideCursor(actorID);
					});
				}
				else
				{
					actor.View.Say("This hospital has no medicines!".Localize(ELCategory.Balloon), 2f);
				}
			}
			else
			{
				actor.View.Say("This hospital has no free space!".Localize(ELCategory.Balloon), 2f);
			}
		}
	}

	#endregion
}
