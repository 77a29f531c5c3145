/*
 * Completes a turret-attack command for the Turret model held in TurretController. When that
 * turret is internally enabled and its weapon has bullets, a click on an enemy character, tactical
 * point, transport or ground point sets the turret's target and ends the command. Otherwise the
 * click is ignored and the command stays active.
 */
using UnityEngine;

public class TurretAttackButtonSelectionVisitor : BaseSelectionVisitor {
    public TurretAttackButtonSelectionVisitor() {
    }
    public Turret TurretController { get; set; }

    public override void Select( PersonController person, bool handleDoubleClick = true ) {
        if ( TurretController != null && person.Model.IsEnemy && TurretController.EnabledInternal && TurretController.Weapon.HasBullets ) {
            TurretController.SetTarget( person.Model, Vector3.zero, true );
            OnComplete();
        }
    }

    public override void Select( TacticalPointController tacticalPoint ) {
        if ( TurretController != null && TurretController.EnabledInternal && TurretController.Weapon.HasBullets ) {
            TurretController.SetTarget( tacticalPoint.Model, Vector3.zero, true );
            OnComplete();
        }
    }

    public override void Select( TransportController transport ) {
        if ( TurretController != null && TurretController.EnabledInternal && TurretController.Weapon.HasBullets ) {
            TurretController.SetTarget( transport.Model, Vector3.zero, true );
            OnComplete();
        }
    }

    public override void Select( Ground ground ) {
        if ( TurretController != null && TurretController.EnabledInternal && TurretController.Weapon.HasBullets ) {
            // Ground has no attackable, so the turret gets a null target and the clicked hit point
            // as the position.
            TurretController.SetTarget( null, ground.HitPoint );
            OnComplete();
        }
    }

    protected virtual void OnComplete() {
        UIManager.instance.ActionPanelView.SetActionCommand(Actor, null);
        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
        // After the holders revert to the default visitor, the actor is passed to it again so that
        // the turret operator is reselected.
        SelectionVisitorHolder.CurrentSelectionVisitor.Select( Actor );
    }
}
