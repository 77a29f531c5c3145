/*
 * Targets the melee ability. A click on an AI-controlled character queues an ability melee attack,
 * marks the target with a cursor and ends the ability mode.
 */
using GOAP;

public class MeleeAbilitySelectionVisitor : BaseAbilitySelectionVisitor {
    public MeleeAbilitySelectionVisitor() {
    }
    public override void Select( PersonController character, bool handleDoubleClick = true ) {
        if ( Actor != null && character.Model.IsAIControlled ) {
            // The target must be on a carriage unless the actor carries a ranged weapon. Any other
            // click leaves the mode on.
            if ( character.Model.IsConnectedToCarriage || Actor.Model.RangedWeapon != null ) {
                int ownerInstanceID = Actor.Model.Id;
                ActionCursorManager.instance.SetCursor( character.Model, ownerInstanceID );
                Planner.instance.AbilityMeleeAttack(
                    character: Actor.Model,
                    enemy: character.Model,
                    onComplete: (o) => {
                        HideCursor( ownerInstanceID );
                    }
                );

                StopAction();
            }
        }
    }
}
