/*
 * Completes a melee-attack command. Any click on an enemy character, tactical point or transport
 * ends the command and restores the default mouse cursor. Only an enemy on a carriage, attacked by
 * an actor with a melee weapon, gets a planner melee attack. A transport or an off-carriage enemy
 * shows not-entrained feedback. Clicks on non-enemy characters are ignored.
 */
using GOAP;

public class MeleeAttackButtonSelectionVisitor : BaseButtonSelectionVisitor {
    public MeleeAttackButtonSelectionVisitor() {
    }
    public override void Select( PersonController person, bool handleDoubleClick = true ) {
        if ( person.Model.IsEnemy ) {
            if ( person.Model.IsConnectedToCarriage ) {
                if ( Actor.Model.MeleeWeapon != null ) {
                    Planner.instance.MeleeAttack(
                        character: Actor.Model,
                        enemy: person.Model
						);
                    OnComplete();
                } else {
                    Actor.View.OnCantMeleeAttack();
                    OnComplete();
                }
            } else {
                Actor.View.OnEnemyNotEntrained();
                OnComplete();
            }
        }
    }

    public override void Select( TacticalPointController tacticalPoint ) {
        OnComplete();
    }

    public override void Select( TransportController transport ) {
        Actor.View.OnEnemyNotEntrained();
        OnComplete();
    }

    /// <summary>
    /// Restores the default mouse cursor before the base class clears the command.
    /// </summary>
    protected override void OnComplete() {
        CursorManager.instance.SetCursor( ECursorType.Default );
        base.OnComplete();
    }
}
