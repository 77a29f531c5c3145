/*
 * Targets the bow ability. A click on an enemy character, a tactical point or a transport with a
 * rider queues an ability ranged attack by the actor. It shows a target cursor keyed by the
 * actor's id and switches the ability mode off. The cursor is hidden when the planner reports
 * completion.
 */
using GOAP;

public class BowAbilitySelectionVisitor : BaseAbilitySelectionVisitor {
    public BowAbilitySelectionVisitor() {
    }
    public override void Select( PersonController character, bool handleDoubleClick = true ) {
        if ( Actor != null && character.Model.IsEnemy ) {
            // The id is copied to a local so the callback hides this actor's cursor even if Actor
            // changes or is cleared before the attack finishes.
            int ownerInstanceID = Actor.Model.Id;
            ActionCursorManager.instance.SetCursor( character.Model, ownerInstanceID );
            Planner.instance.AbilityRangeAttack(
                actor: Actor.Model,
				targetAttackable: character.Model,
                onComplete: (Character o) => {
                    HideCursor( ownerInstanceID );
                }
			);
            // Clicks on non-enemies leave the ability mode on.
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

        // This call sits outside the null check, so a tactical point click ends the mode even
        // without an actor.
        StopAction();
    }

    public override void Select( TransportController transport ) {
        if ( Actor != null ) {
            // The attack targets the rider, but the cursor marks the transport. Without a rider
            // nothing happens and the mode stays on.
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
