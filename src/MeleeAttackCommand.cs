/*
 * Melee counterpart of the ranged attack command. It is enabled only while the actor has a melee
 * weapon, switches the selection and action visitors on execute, and resets them on cancel.
 */
using UnityEngine;

public class MeleeAttackCommand : BaseActionPanelCommand
{
    private PersonController _actor;

    public override bool IsEnabled
    {
        // Dereferences _actor directly, so SetActor must run before Update polls IsEnabled.
        get { return _actor.Model.MeleeWeapon != null; }
    }

    public override void SetActor(PersonController actor)
    {
        _actor = actor;
    }

    public override string TooltipText
    {
        get { return "Melee button tooltip".Localize(ELCategory.Tooltip); }
    }

    public override Sprite Icon
    {
        get { return SpecialModifiersGUI.Context.meleeAttackActionButtonIcon; }
    }

    public override void Execute()
    {
        if (_actor != null)
        {
            var visitor = SelectionVisitorProvider.GetSelectionVisitor(_actor, this);

            // The same-visitor check makes repeated presses a no-op instead of installing the
            // visitors again.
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
