/*
 * Always-enabled extinguish command. On execute it switches the selection and action visitors to
 * ones for this actor and command and marks itself as the action panel's command. Cancel clears
 * the panel command and resets both visitors.
 */
using UnityEngine;

public class ExtinguishCommand : BaseActionPanelCommand
{
    private PersonController _actor;

    public override bool IsEnabled
    {
        get { return true; }
    }

    public override void SetActor(PersonController actor)
    {
        _actor = actor;
    }

    public override string TooltipText
    {
        get { return "Extinguish button tooltip".Localize(ELCategory.Tooltip); }
    }

    public override Sprite Icon
    {
        get { return SpecialModifiersGUI.Context.extinguishActionButtonIcon; }
    }

    public override void Execute()
    {
        // Unlike the attack commands, this has no _actor null check, so SetActor must run first.
        var visitor = SelectionVisitorProvider.GetSelectionVisitor(_actor, this);

        if (SelectionVisitorHolder.CurrentSelectionVisitor != visitor)
        {
            UIManager.instance.ActionPanelView.SetActionCommand(_actor, this);
            SelectionVisitorHolder.SetSelectionVisitor(visitor);
            ActionVisitorHolder.SetActionVisitor(ActionVisitorProvider.GetActionVisitor(_actor, this));
        }
    }

    public override void Cancel()
    {
        UIManager.instance.ActionPanelView.SetActionCommand(_actor, null);
        SelectionVisitorHolder.ResetToDefault();
        ActionVisitorHolder.ResetToDefault();
    }
}
