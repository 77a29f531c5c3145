/*
 * Repair command tied to the actor's repair kit. It is enabled only when the fix skill is above
 * zero and kit HP remains. It shows the remaining HP rounded up as text and the fraction of base
 * HP as fill. Execute and Cancel use the shared visitor switch and reset.
 */
using UnityEngine;

public class RepairCommand : BaseActionPanelCommand
{
    private PersonController _actor;

    public override string TextValue
    {
        // Rounding up keeps fractional HP visible; 0.4 HP shows as 1.
        get { return Mathf.CeilToInt(_actor.Model.RepairKitHp).ToString(); }
    }

    public override float FillAmount
    {
        // For example, 30 of 120 base HP gives a fill of 0.25.
        get { return _actor.Model.RepairKitHp / _actor.Model.RepairKitBaseHp; }
    }

    public override bool IsEnabled
    {
        get { return _actor.Model.FixSkill.SkillLevel > 0 && _actor.Model.RepairKitHp > 0; }
    }

    public override void SetActor(PersonController actor)
    {
        _actor = actor;
    }

    public override string TooltipText
    {
        get { return "Repair button tooltip".Localize(ELCategory.Tooltip); }
    }

    public override Sprite Icon
    {
        get { return SpecialModifiersGUI.Context.repairActionButtonIcon; }
    }

    public override void Execute()
    {
        // There is no _actor null check, so SetActor must have run first.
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
