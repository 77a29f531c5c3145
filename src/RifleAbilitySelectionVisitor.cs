/*
 * Targets the rifle ability. Enemy characters, tactical points and transports with a rider become
 * targets of a planner ability ranged attack. A cursor keyed by the actor's id marks the target
 * until the attack completes, and the ability mode is switched off.
 */
using GOAP;

public class RifleAbilitySelectionVisitor : BaseAbilitySelectionVisitor {
    public RifleAbilitySelectionVisitor() {
    }
    public override void Select( PersonController character, bool handleDoubleClick = true ) {
        if ( Actor != null && character.Model.IsEnemy ) {
            // The id is copied to a local so the completion callback hides the right cursor even
            // if Actor is later cleared or replaced.
            int ownerInstanceID = Actor.Model.Id;
            ActionCursorManager.instance.SetCursor( character.Model, ownerInstanceID );
            Planner.instance.AbilityRangeAttack(
                actor: Actor.Model,
				targetAttackable: character.Model,
                onComplete: (Character o) => {
                    HideCursor( ownerInstanceID );
                }
			);
            // Non-enemy clicks skip this branch and leave the ability mode on.
            StopAction();
        }
    }

    public override void Select( TacticalPointController tacticalPoint ) {
        if ( Actor != null ) {
            int ownerInstanceID = Actor.Model.Id;
            ActionCursorManager.instance.SetCursor( tacticalPoint.Model, ownerInstanceID );
            Planner.instance.AbilityRangeAttack(
                actor: Actor.Model,
				targetAttackable: tacticalPoint.Model,
                onComplete: ( o ) => {
                    HideCursor( ownerInstanceID );
                }
			);
        }

        // Runs even without an actor, so any tactical point click ends the mode.
        StopAction();
    }

    public override void Select( TransportController transport ) {
        if ( Actor != null ) {
            // The rider is attacked, but the cursor marks the transport. With no rider the mode
            // stays on.
            var rider = transport.Model.GetRider();
            if ( rider != null ) {
                int ownerInstanceID = Actor.Model.Id;
                ActionCursorManager.instance.SetCursor( transport.Model, ownerInstanceID );
                Planner.instance.AbilityRangeAttack(
                    actor: Actor.Model,
                    targetAttackable: rider,
                    onComplete: (o) => {
                        HideCursor( ownerInstanceID );
                    }
                );
                StopAction();
            }
        }
    }
}
