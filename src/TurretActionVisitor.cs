/*
 * Action visitor used while the selected person mans a turret. Clicks on enemies off the carriage,
 * tactical points, transports or ground retarget the turret when it is enabled internally and has
 * bullets, and turret mode stays active. Orders the person carries out themselves (attacking
 * enemies on the carriage, healing, repairing, moving, fighting fire, joints, hospitals, tender)
 * go through ResetToNormal. ResetToNormal detaches the turret and restores the default action and
 * selection visitors.
 */
using UnityEngine;
using GOAP;

public class TurretActionVisitor : ActionSceneActionVisitor
{
	public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.TurretHoverVisitor; } }

	public TurretController TurretController { get; set; }

	public override void OnEnter()
	{
		ActionSceneSelectionVisitor.SetActionPanelActor(Actor);
		Singleton<Planner>.instance.Idle(Actor.Model);
		HoverVisitorHolder.TurretHoverVisitor.OnEnter();
	}

	public override void OnExit()
	{
		HoverVisitorHolder.TurretHoverVisitor.OnExit();
	}

	public override void Interact(PersonController person)
	{
		if (Actor != null)
		{
			if (person.Model.IsEnemy)
			{
				if (person.Model.IsConnectedToCarriage)
				{
					// Only an enemy on the carriage makes the person leave the turret to attack.
					// Any other enemy becomes the turret's target instead.
					ResetToNormal();
					Singleton<Planner>.instance.Attack(Actor.Model, person.Model);
				}
				else
				{
					if (TurretController != null && TurretController.Model.EnabledInternal && TurretController.Model.Weapon.HasBullets)
					{
						// Entity targets pass a zero point with true; ground passes a null target
						// with its hit point and false.
						TurretController.Model.SetTarget(person.Model, Vector3.zero, true);
					}
				}
			}
			else if (Actor != person && Actor.Model.HealSkill.CanHeal(person.Model))
			{
				if (person.Model.IsConnectedToCarriage)
				{
					if (Actor.Model.MedkitHp > 0)
					{
						ResetToNormal();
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

	public override void Interact(TacticalPointController tacticalPoint)
	{
		if (TurretController != null && TurretController.Model.EnabledInternal && TurretController.Model.Weapon.HasBullets)
		{
			TurretController.Model.SetTarget(tacticalPoint.Model, Vector3.zero, true);
		}
	}

	public override void Interact(TransportController transport)
	{
		if (TurretController != null && TurretController.Model.EnabledInternal && TurretController.Model.Weapon.HasBullets)
		{
			TurretController.Model.SetTarget(transport.Model, Vector3.zero, true);
		}
	}

	public override void Interact(Ground ground)
	{
		if (TurretController != null && TurretController.Model.EnabledInternal && TurretController.Model.Weapon.HasBullets)
		{
			TurretController.Model.SetTarget(null, ground.HitPoint, false);
		}
	}

	public override void Interact(CarriageCellInfo cellInfo)
	{
		// The base order is handled first, and turret mode ends afterwards even if the base
		// handler planned nothing, for example on a disabled cell.
		base.Interact(cellInfo);
		ResetToNormal();
	}

	public override void Interact(FireController fire)
	{
		base.Interact(fire);
		ResetToNormal();
	}

	public override void Interact(FixPointController fixPoint)
	{
		// Unlike the moves that delegate to the base, repair leaves turret mode only when the
		// repair actually proceeds. OnCantFix and a missing repair kit keep the turret manned.
		if (Actor != null)
		{
			Carriage carriage = CarriageManager.instance.GetById(fixPoint.Model.ParentId);
			if (Actor.Model.FixSkill.MaxFixHpCoefficient > carriage.RelativeHp)
			{
				if (Actor.Model.RepairKitHp > 0)
				{
					ResetToNormal();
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

	public override void Interact(JointController joint)
	{
		base.Interact(joint);
		ResetToNormal();
	}

	public override void Interact(HealZoneController cellInfo)
	{
		base.Interact(cellInfo);
		ResetToNormal();
	}

	public override void Interact(HealZoneSlotCellInfo cellInfo)
	{
		base.Interact(cellInfo);
		ResetToNormal();
	}

	public override void Interact(TenderController tender)
	{
		base.Interact(tender);
		ResetToNormal();
	}

	#region private

	/// <summary>
	/// Detaches the actor from any controlled turret, ends the turret hover, restores the default
	/// action and selection visitors, and reselects the actor.
	/// </summary>
	public void ResetToNormal()
	{
		if (Actor != null && Actor.ControlledTurret != null)
		{
			Actor.ControlledTurret.Detach(Actor);
		}

		OnExit();
		ActionVisitorHolder.ResetToDefault();
		SelectionVisitorHolder.ResetToDefault();
		// Reselection runs on the restored default selection visitor.
		SelectionVisitorHolder.CurrentSelectionVisitor.Select(Actor, true);
	}

	#endregion	
}
