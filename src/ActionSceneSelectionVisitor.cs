/*
 * Handles clicks in the action scene when no special command is active. Selecting a
 * player-controlled character shows its action panel, marks it selected and lights the train grid.
 * A character operating a turret is handed to the turret overload, which can install
 * turret-specific action and selection visitors. Deselect undoes all of this and restores both
 * default visitor holders, and both character and turret selection call it before setting the new
 * actor. Ground clicks clear the selection, button clicks are forwarded to the button, and the
 * remaining target kinds are ignored.
 */
using GOAP;

using UnityEngine;

public class ActionSceneSelectionVisitor : BaseSelectionVisitor {
    private PersonController _actor;

    public ActionSceneSelectionVisitor() {
    }
    public override PersonController Actor {
        get {
            return _actor;
        }
        set {
            _actor = value;
        }
    }

    public override void Reset() { }

    public override void Select( PersonController person, bool handleDoubleClick = true ) {
        // Selection is blocked only when a character manager exists and forbids it; with no
        // manager the click goes through.
        if ( Singleton<CharacterManager>.instance != null && !Singleton<CharacterManager>.instance.CanSelectCharacters ) {
			return;
		}
        // Enemies and AI-controlled characters cannot become the actor, so the current selection
        // stays as it was.
        if ( person.Model.IsEnemy || person.Model.IsAIControlled ) return;

        // Deselect must run before the new actor is stored, because it clears Actor and resets
        // both visitor holders.
        Deselect();
        SetActionPanelActor( person );
        Actor = person;
        // turn on the grid
        if ( Singleton<CarriageManager>.instance != null ) {
            // A negative ParentId means the character is not on a carriage, so no grid is shown;
            // the grid also stays off when the parent carriage has no hit points left.
            if ( person.Model.ParentId >= 0 ) {
                Carriage carriage = Singleton<CarriageManager>.instance.GetById( person.Model.ParentId );
                if ( carriage.Hp > 0f ) {
                    ShowTrainGrid( person );
                }
            }
        }

        // For a turret operator, the turret overload redoes deselection and panel setup using the
        // turret's operator, and Selected is set there instead of here.
        if ( person.ControlledTurret != null ) {
            person.ControlledTurret.PushTop( person );
            Select( person.ControlledTurret );
        } else {
            Actor.Selected = true;
        }
    }

    /// <summary>
    /// Only a turret with a human-controlled operator can be selected, and that operator becomes
    /// the actor. When the turret model is internally enabled, the holders are switched to the
    /// visitors the providers return for this turret, so later clicks go to turret handling until
    /// something resets them.
    /// </summary>
    public override void Select( TurretController turretController ) {
        var person = turretController.Operator;
        if ( person == null || person.Model.IsAIControlled ) {
            return;
        }

        Deselect();
        SetActionPanelActor( person );
        Actor = person;
        Actor.Selected = true;
        // turn on the grid
        if ( Singleton<CarriageManager>.instance != null ) {
            if ( Actor.Model.ParentId >= 0 ) {
                Carriage carriage = Singleton<CarriageManager>.instance.GetById( Actor.Model.ParentId );
                if ( carriage.Hp > 0f ) {
                    ShowTrainGrid( Actor );
                }
            }
        }

        Turret model = turretController.Model;
        if ( model.EnabledInternal ) {
            ActionVisitorHolder.SetActionVisitor( ActionVisitorProvider.GetActionVisitor(turretController) );
            SelectionVisitorHolder.SetSelectionVisitor( SelectionVisitorProvider.GetSelectionVisitor(person, turretController ) );
        }
    }

    public override void Select( Ground ground ) {
        // Deselect drops the current actor, so clicking empty ground clears the selection.
        base.Select( ground );
        Deselect();
    }

    public override void Select( ButtonController button ) {
        button.Click();
    }

    /// <summary>
    /// Shows the action panel for a living, non-enemy, non-passenger actor at the offset the
    /// character panel gives for it. Any other actor, including null, hides the panel. Does nothing
    /// while the UI manager is not alive.
    /// </summary>
    public static void SetActionPanelActor( PersonController actor ) {
        if ( UIManager.IsAlive ) {
            if ( actor != null && actor.Model.Hp > 0 && !actor.Model.IsEnemy && !actor.Model.IsPassenger ) {
                var position = UIManager.instance.CharacterPanel.GetOffsetFor( actor );
                UIManager.instance.ActionPanelView.Show( actor, position );
            } else {
                UIManager.instance.ActionPanelView.Hide();
            }
        }
    }

    /// <summary>
    /// Fires, fix points, tactical points and tenders are ignored in this mode; the extinguish and
    /// repair command visitors handle fires and fix points.
    /// </summary>
    public override void Select( FireController fire ) {
    }

    public override void Select( FixPointController fixPoint ) {
    }

    public override void Select( TacticalPointController tacticalPoint ) {
    }

    public override void Select( TenderController tender ) {
    }

    /// <summary>
    /// Unmarks the actor, hides the action panel, hides the warehouse and train grids, clears Actor
    /// and resets both holders. Works when no actor is set.
    /// </summary>
    public override void Deselect( bool onlyDead = false ) {
        if ( Actor != null )
            Actor.Selected = false;
        if ( UIManager.IsAlive ) {
            UIManager.instance.ActionPanelView.Hide();
        }
        TurnGridOff();
        Actor = null;

        // Resetting the holders also drops any turret visitors the turret overload installed.
        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
    }

}
