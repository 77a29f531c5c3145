/*
 * Shared base for ability targeting visitors. StopAction switches off the actor's main ability,
 * clears its panel command and restores both default visitors, even when no actor is set.
 */
using GOAP;

public abstract class BaseAbilitySelectionVisitor : BaseSelectionVisitor {
    protected BaseAbilitySelectionVisitor() {
    }
    protected void StopAction() {
        PersonController actor = Actor;
        if ( actor != null ) {
            Character model = actor.Model;
            IAbility mainAbility = model.MainAbility;
            mainAbility.IsAbilityEnabled = false;
            UIManager.instance.ActionPanelView.SetActionCommand( actor, null );
        }

        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
    }
}
