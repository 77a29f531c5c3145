/*
 * Ranged-attack command that is enabled only when the actor holds a ranged weapon. On execute it
 * switches the selection and action visitors to ones built for this actor and command. Cancel
 * clears the panel's active command and restores both visitors to their defaults.
 */
using UnityEngine;

public class AttackCommand : BaseActionPanelCommand
{
    private PersonController _actor;

    public override bool IsEnabled
    {
        // Dereferences _actor without a check, so SetActor must run before the button polls this.
        get { return _actor.Model.RangedWeapon != null;}
    }

    public override void SetActor(PersonController actor)
    {
        _actor = actor;
    }

    public override string TooltipText
    {
        get { return "Shoot button tooltip".Localize(ELCategory.Tooltip); }
    }

    public override Sprite Icon
    {
        get { return SpecialModifiersGUI.Context.attackActionButtonIcon; }
    }

    public override void Execute()
    {
        if (_actor != null)
        {
            var visitor = SelectionVisitorProvider.GetSelectionVisitor(_actor, this);

            // The switch is skipped when the same visitor is already current, so a repeated press
            // leaves the state unchanged.
            if (SelectionVisitorHolder.CurrentSelectionVisitor != visitor)
            {
                UIManager.instance.ActionPanelView.SetActionCommand(_actor, this);
                SelectionVisitorHolder.SetSelectionVisitor(visitor);
                ActionVisitorHolder.SetActionVisitor(ActionVisitorProvider.GetActionVisitor(_actor, this));
            }
        }
    }

    public override void Cancel()
    {
        UIManager.instance.ActionPanelView.SetActionCommand(_actor, null);
        SelectionVisitorHolder.ResetToDefault();
        ActionVisitorHolder.ResetToDefault();
    }
}
