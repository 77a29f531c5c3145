/*
 * Handles clicks during normal play for the selected character. Each Visit overload takes one kind
 * of clicked object and either changes the selection or gives the selected Actor a GOAP planner
 * order. Most orders work the same way: keep the actor's id, pin an action cursor, call the
 * planner, hide that cursor in the completion callback, then Deselect. Selection state is held in
 * Actor, Turret and TacticalPoint from the base class and in _enemy here, and Deselect clears all
 * of it along with the action panel. A click on a healable ally swaps in a heal visitor and passes
 * the click on to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainClickVisitor : BaseClickVisitor
{
    /// <summary>
    /// Enemy highlighted by a click while no own character was selected. Deselect clears its
    /// Selected flag and sets it back to null.
    /// </summary>
    private PersonController _enemy;

    public MainClickVisitor()
    {
    }

    /// <summary>
    /// Shows the action panel only for a living actor that is neither an enemy nor a passenger,
    /// placed at the offset the character panel gives for it. The panel is hidden for any other
    /// actor, null included. Nothing happens while UIManager is not alive.
    /// </summary>
    protected override void OnSetActor(PersonController actor)
    {
        if (UIManager.IsAlive)
        {
            if (actor != null && actor.Model.Hp > 0f && !actor.Model.IsEnemy && !actor.Model.IsPassenger)
            {
                Vector3 offsetFor = UIManager.instance.CharacterPanel.GetOffsetFor(actor);
                UIManager.instance.ActionPanelView.Show(actor, offsetFor);
            }
            else
            {
                UIManager.instance.ActionPanelView.Hide();
            }
        }
    }

    /// <summary>
    /// Character clicks are ignored while a CharacterManager exists and forbids selection. With an
    /// actor selected, an enemy is attacked if it is on a carriage or the actor has a ranged
    /// weapon; otherwise the actor plays its cannot-attack feedback.
    /// </summary>
    public override void Visit(PersonController character)
    {
        if (CharacterManager.instance == null || CharacterManager.instance.CanSelectCharacters)
        {
            if (Actor != null && character.Model.IsEnemy)
            {
                if (character.Model.IsConnectedToCarriage || Actor.Model.RangedWeapon != null)
                {
                    // The id is taken before the planner call, so the callback hides the right
                    // cursor even if Actor has changed or been cleared by then.
                    var actorId = Actor.Model.Id;
                    ActionCursorManager.instance.SetCursor(character.Model, actorId, Vector3.zero);
                    Singleton<GOAP.Planner>.instance.Attack(Actor.Model, character.Model, onComplete =>
                    {
                        ActionCursorManager.instance.HideCursor(actorId);
                    });
                }
                else
                {
                    Actor.View.OnCantRangeAttack();
                }
            }
            else
            {
                // A healable ally other than the actor is passed to a heal visitor built for this
                // actor. Deselect then runs on this visitor, which is no longer current, and the
                // method returns before any selection change below.
                if (Actor != null && Actor != character && Actor.Model.HealSkill.CanHeal(character.Model) && !character.Model.IsEnemy)
                {
                    ClickVisitorHolder.CurrentClickVisitor = InputVisitorFactory.GetClickVisitor(Actor, new CharacterHealCommand());
                    ClickVisitorHolder.CurrentClickVisitor.Visit(character);
                    Deselect();
                    return;
                }
                // Reached for an enemy clicked with no actor selected, and for any ally that is
                // not healed.
                ActionCursorManager.instance.ShowTarget(character.Model.Id);
            }

            // An enemy stays highlighted only while nobody is selected. After an attack order,
            // Deselect clears both the enemy and the actor.
            if (character.Model.IsEnemy)
            {
                _enemy = character;
                if (_enemy.Model != null && Actor == null)
                {
                    _enemy.Selected = true;
                }
                else
                {
                    Deselect();
                }
            }
            else
            {
                // The double-click test runs before Deselect, so OnDoubleClick still sees the
                // previous Actor when the same character is clicked twice.
                if (UIHelper.IsDoubleClick(ref lastTimeCkicked))
                {
                    OnDoubleClick(character);
                }

                Deselect();
                // Only a character inside a carriage (ParentId 0 or more) whose carriage has hp
                // above zero becomes the new actor. Clicking anyone else leaves nothing selected.
                if (CarriageManager.instance != null && character.Model.ParentId >= 0)
                {
                    var carriage = CarriageManager.instance.GetById(character.Model.ParentId);
                    if (carriage.Hp > 0f)
                    {
                        Actor = character;
                        if (Actor != null)
                        {
                            ShowTrainGrid(Actor);
                            Actor.Selected = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the actor between Stand and Sit and leaves any other pose unchanged. The cursor is
    /// set to the pose opposite the one just applied: going from Stand to Sit sets the Stand
    /// cursor.
    /// </summary>
    private void OnDoubleClick(PersonController character)
    {
        if (Actor != null && Actor == character)
        {
            if (Actor.Model.Pose == ETacticalPointSlotPose.Stand)
            {
                Actor.Model.Pose = ETacticalPointSlotPose.Sit;
                if (CursorManager.instance != null)
                {
                    CursorManager.instance.SetCursor(ECursorType.Stand);
                }
            }
            else if (Actor.Model.Pose == ETacticalPointSlotPose.Sit)
            {
                Actor.Model.Pose = ETacticalPointSlotPose.Stand;
                if (CursorManager.instance != null)
                {
                    CursorManager.instance.SetCursor(ECursorType.Sit);
                }
            }
        }
    }

    /// <summary>
    /// Attacking a vehicle targets the first character CharacterManager lists for the transport's
    /// id. An empty list, or an actor with no ranged weapon, gives no order. Deselect runs in every
    /// case.
    /// </summary>
    public override void Visit(TransportController transport)
    {
        if (Actor != null && Actor.Model.RangedWeapon != null)
        {
            List<Character> list = CharacterManager.instance.Entities(transport.Model.Id);
            if (list.Count > 0)
            {
                var actorId = Actor.Model.Id;
                ActionCursorManager.instance.SetCursor(transport.Model, actorId, Vector3.zero);
                Singleton<GOAP.Planner>.instance.Attack(Actor.Model, list[0], onComplete =>
                {
                    ActionCursorManager.instance.HideCursor(actorId);
                });
            }
        }
        Deselect();
    }

    /// <summary>
    /// An actor with a ranged weapon attacks a tactical point that still has hp. Otherwise the
    /// point itself becomes the selection. Here the cursor is keyed by the point's id, not the
    /// actor's.
    /// </summary>
    public override void Visit(TacticalPointController tacticalPoint)
    {
        TacticalPoint model = tacticalPoint.Model;
        if (Actor != null && Actor.Model.RangedWeapon != null && model.Hp > 0f)
        {
            ActionCursorManager.instance.SetCursor(tacticalPoint.Model, tacticalPoint.Model.Id, Vector3.zero);
            Singleton<GOAP.Planner>.instance.Attack(Actor.Model, tacticalPoint.Model, onComplete =>
            {
                ActionCursorManager.instance.HideCursor(tacticalPoint.Model.Id);
            });
        }
        else
        {
            Deselect();
            // Set after Deselect, because Deselect clears the Selected flag of the previous
            // TacticalPoint.
            TacticalPoint = tacticalPoint;
            tacticalPoint.Selected = true;
            return;
        }
        Deselect();
    }

    public override void Visit(CarriageCellInfo cellInfo)
    {
        if (cellInfo.grid.Id >= 0)
        {
            Carriage carriage = CarriageManager.instance.GetById(cellInfo.grid.Id);
            // cellType is a set of flags, so Disabled is tested with a mask. A cell marked
            // Disabled together with any other flag is still refused.
            if (Actor != null && Actor.Model.IsConnectedToCarriage && (cellInfo.cell.cellType & ECellType.Disabled) == ECellType.None)
            {
                var actorId = Actor.Model.Id;
                ActionCursorManager.instance.SetCursor(cellInfo.cell, actorId, Vector3.zero, true);
                Singleton<GOAP.Planner>.instance.MoveToCell(
                    Actor.Model,
                    carriage,
                    cellInfo.cell,
                    onComplete =>
                    {
                        ActionCursorManager.instance.HideCursor(actorId);
                    });
            }
        }
        Deselect();
    }

    /// <summary>
    /// Unlike most overloads here, Deselect runs only when there is an actor.
    /// </summary>
    public override void Visit(JointController joint)
    {
        if (Actor != null)
        {
            var actorId = Actor.Model.Id;
            ActionCursorManager.instance.SetCursor(joint.Model, actorId);
            Singleton<GOAP.Planner>.instance.JointRepair(
                Actor.Model,
                joint.Model,
                onComplete =>
                {
                    ActionCursorManager.instance.HideCursor(actorId);
                });
            Deselect();
        }
    }

    /// <summary>
    /// A repair starts only while the carriage's relative hp is below the actor's
    /// MaxFixHpCoefficient. With a coefficient of 0.8, a carriage at 0.5 can be fixed, but one at
    /// 0.9 gives the cannot-fix feedback. A repair kit at 0 or below gives its own feedback
    /// instead.
    /// </summary>
    public override void Visit(FixPointController fixPoint)
    {
        if (Actor != null)
        {
            Carriage carriage = CarriageManager.instance.GetById(fixPoint.Model.ParentId);
            if (Actor.Model.FixSkill.MaxFixHpCoefficient > carriage.RelativeHp)
            {
                if (Actor.Model.RepairKitHp <= 0f)
                {
                    Actor.View.OnNotEnoughtRepKit();
                }
                else
                {
                    var actorId = Actor.Model.Id;
                    ActionCursorManager.instance.SetCursor(carriage, actorId, fixPoint.Model.Position);
                    Singleton<GOAP.Planner>.instance.Fix(
                        character: Actor.Model,
                        carriage: carriage,
                        fixPoint: fixPoint.Model,
                        onComplete: onComplete =>
                        {
                            ActionCursorManager.instance.HideCursor(actorId);
                        },
                        onCancel: null,
                        userDefined: true);
                }
            }
            else
            {
                Actor.View.OnCantFix();
            }
        }
        Deselect();
    }

    public override void Visit(FireController fire)
    {
        if (Actor != null)
        {
            var actorId = Actor.Model.Id;
            Carriage carriage = CarriageManager.instance.GetById(fire.Model.ParentId);
            ActionCursorManager.instance.SetCursor(carriage, actorId, fire.Model.Position);
            Singleton<GOAP.Planner>.instance.ExtinguishFire(
                Actor.Model,
                carriage,
                fire.Model,
                onComplete =>
                {
                    if (ActionCursorManager.instance != null)
                    {
                        ActionCursorManager.instance.HideCursor(actorId);
                    }
                },
                true);
        }
        Deselect();
    }

    public override void Visit(TenderController tender)
    {
        // Tender support is ordered only while the player's train has coal mass above zero.
        if (Actor != null && Train.userTrain.CoalMass > 0f)
        {
            Singleton<GOAP.Planner>.instance.TenderSupport(Actor.Model);
        }
        Deselect();
    }

    public override void Visit(HealZoneController healZone)
    {
        HandleHealZone(healZone);
    }

    /// <summary>
    /// Shared by the heal zone click and the slot click; targetCell is null for the zone click.
    /// Only a wounded actor (hp below base hp) is sent, and only when the zone reports an empty
    /// slot cell. The actor's train cell is released before the planner call.
    /// </summary>
    private void HandleHealZone(HealZoneController healZone, Cell targetCell = null)
    {
        if (Actor != null && Actor.Model.Hp < Actor.Model.BaseHp)
        {
            Cell emptySlotCell = healZone.Model.EmptySlotCell;
            if (emptySlotCell != null)
            {
                var actorId = Actor.Model.Id;
                ActionCursorManager.instance.SetCursor(healZone.Model, actorId, healZone.Model.Position);
                Train.userTrain.ReleaseOccupiedCell(Actor.Model);
                Singleton<GOAP.Planner>.instance.UseHealZone(
                    Actor.Model,
                    healZone.Model,
                    targetCell,
                    onComplete =>
                    {
                        ActionCursorManager.instance.HideCursor(actorId);
                    });
            }
        }
        Deselect();
        return;
    }

    /// <summary>
    /// A wounded actor goes to the clicked slot, while a healthy one treats the slot as an ordinary
    /// cell move. No Deselect happens when there is no actor, or when a healthy actor cannot move
    /// to the cell.
    /// </summary>
    public override void Visit(HealZoneSlotCellInfo cellInfo)
    {
        if (Actor != null)
        {
            if (Actor.Model.Hp < Actor.Model.BaseHp)
            {
                HandleHealZone(cellInfo.healZoneController, cellInfo.cell);
            }
            else if (Actor.Model.IsConnectedToCarriage && (cellInfo.cell.cellType & ECellType.Disabled) == ECellType.None)
            {
                var actorId = Actor.Model.Id;
                ActionCursorManager.instance.SetCursor(cellInfo.cell, actorId, Vector3.zero, true);
                Carriage carriage = CarriageManager.instance.GetById(cellInfo.carriageId);
                Singleton<GOAP.Planner>.instance.MoveToCell(
                    Actor.Model,
                    carriage,
                    cellInfo.cell,
                    onComplete =>
                    {
                        ActionCursorManager.instance.HideCursor(actorId);
                    });
                Deselect();
            }
        }
    }

    /// <summary>
    /// With an actor, a free slot sends it to man the turret, and the turret is stored on the actor
    /// before the planner runs. With no actor, the click selects the turret itself. If that
    /// turret's weapon can shoot, a turret visitor replaces this one.
    /// </summary>
    public override void Visit(TurretController turret)
    {
        if (Actor != null)
        {
            Cell freeSlotCell = turret.Model.EmptySlotCell;
            if (freeSlotCell != null)
            {
                var actorId = Actor.Model.Id;
                ActionCursorManager.instance.SetCursor(turret.Model, actorId, freeSlotCell.Position);
                Actor.Model.Turret = turret.Model;
                Singleton<GOAP.Planner>.instance.UseTurret(
                    Actor.Model,
                    turret.Model,
                    onComplete =>
                    {
                        ActionCursorManager.instance.HideCursor(actorId);
                    });
            }
            Deselect();
        }
        else
        {
            if (Turret != null)
            {
                Turret.Selected = false;
            }
            if (turret.Model.EnabledInternal)
            {
                turret.Selected = true;
                turret.Model.ActualTarget = null;
                if (turret.Model.Weapon.CanShot)
                {
                    // Actor is null in this branch, so the factory gets a null actor along with
                    // the turret.
                    ClickVisitorHolder.CurrentClickVisitor = InputVisitorFactory.GetClickVisitor(Actor, turret);
                }
                Turret = turret;
            }
            else
            {
                turret.Selected = false;
                Deselect();
            }
        }
    }

    public override void Visit(Ground ground)
    {
        Deselect();
    }

    /// <summary>
    /// Clears the enemy highlight first, then the base selection, then the action panel. Turret and
    /// TacticalPoint only have their Selected flags cleared in this method.
    /// </summary>
    public override void Deselect(bool onlyDead = false)
    {
        if (_enemy != null)
        {
            _enemy.Selected = false;
        }
        _enemy = null;
        base.Deselect(onlyDead);
        if (UIManager.IsAlive)
        {
            UIManager.instance.ActionPanelView.Hide();
        }
        if (Turret != null)
        {
            Turret.Selected = false;
        }
        if (TacticalPoint != null)
        {
            TacticalPoint.Selected = false;
        }
    }
}
