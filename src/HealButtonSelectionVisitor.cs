/*
 * Completes a heal command that uses the actor's medkit; the cursor marks the patient until the
 * planner reports completion.
 */
using GOAP;

using UnityEngine;

public class HealButtonSelectionVisitor : BaseButtonSelectionVisitor {
    public HealButtonSelectionVisitor() {
    }
    public override void Select( PersonController person, bool handleDoubleClick = true ) {
        if ( Actor != null && person != null && Actor != person ) {
            // The patient must be on a carriage and accepted by the heal skill. Otherwise the
            // click is ignored and the command stays pending.
            if ( Actor.Model.HealSkill.CanHeal( person.Model ) && person.Model.IsConnectedToCarriage ) {
                // An empty medkit shows a warning and keeps the command pending. With any medkit
                // hp left, the planner is asked to heal and the command ends.
                if ( Actor.Model.MedkitHp > 0f ) {
                    int ownerInstanceID = Actor.Model.Id;
                    ActionCursorManager.instance.SetCursor( person.Model, ownerInstanceID );
                    Planner.instance.Heal(
                        character: Actor.Model,
                        patient: person.Model,
                        onComplete: (onComplete) => {
                            HideCursor( ownerInstanceID );
                        },
                        onCancel: null
                    );
                    OnComplete();
                } else {
                    Actor.View.OnNotEnoughtMedKit();
                }
            }
        } else {
            // Clicking the actor itself, passing a null person, or clicking with no actor cancels
            // the command.
            OnComplete();
        }
    }
}
