/*
 * Completes a pending ranged-attack command. The next click on an enemy, a tactical point or a
 * transport with riders asks the planner for a ranged attack by the current actor. It then clears
 * the command and restores the default visitors.
 */
using GOAP;

using System.Collections.Generic;

public class AttackButtonSelectionVisitor : BaseButtonSelectionVisitor {
    public AttackButtonSelectionVisitor() {
    }
    public override void Select( PersonController person, bool handleDoubleClick = true ) {
        // Clicks on non-enemies do nothing, and the command stays pending.
        if ( person.Model.IsEnemy ) {
            // An enemy on a carriage can be attacked even without a ranged weapon. Otherwise the
            // actor needs one, or the view shows can't-attack feedback and the command stays
            // active.
            if ( person.Model.IsConnectedToCarriage || Actor.Model.RangedWeapon != null ) {
                Planner.instance.AttackRange(
                    character: Actor.Model,
                    enemy: person.Model
                );
                OnComplete();
            } else {
                Actor.View.OnCantRangeAttack();
            }
        }
    }

    public override void Select( TacticalPointController tacticalPoint ) {
        if ( Actor != null && tacticalPoint.Model.Hp > 0f ) {
            Planner.instance.AttackRange(
                character: Actor.Model,
                enemy: tacticalPoint.Model
			);
        }

        // Called even when no attack is issued, so a click on a destroyed tactical point still
        // cancels the command.
        OnComplete();
    }

    public override void Select( TransportController transport ) {
        if ( Actor != null && Actor.Model.RangedWeapon != null ) {
            List<Character> riders = Singleton<CharacterManager>.instance.Entities( transport.Model.Id );
            // Only the first rider returned for the transport is targeted. With no riders the
            // command stays pending.
            if ( riders.Count > 0 ) {
                Planner.instance.AttackRange(
                    character: Actor.Model,
                    enemy: riders[0]
				);
                OnComplete();
            }
        }
    }
}
