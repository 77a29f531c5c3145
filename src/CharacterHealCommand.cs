/*
 * Heal command driven by the actor's medkit. It is enabled only when the heal skill is above zero
 * and medkit HP remains, and it shows the remaining HP both as text and as a fill fraction.
 * Execute and Cancel follow the same visitor switch and reset as the other targeting commands.
 */
using UnityEngine;

public class CharacterHealCommand : BaseActionPanelCommand
{
    private PersonController _actor;

    public override void SetActor(PersonController actor)
    {
        _actor = actor;
    }

    public override bool IsEnabled
    {
        get { return _actor.Model.HealSkill.SkillLevel > 0 && _actor.Model.MedkitHp > 0; }
    }

    public override string TextValue
    {
        // Rounds up so any partial HP shows as at least 1; for example, 0.2 HP shows as 1 rather
        // than 0.
        get { return Mathf.CeilToInt(_actor.Model.MedkitHp).ToString(); }
    }

    public override float FillAmount
    {
        // Fraction of the base medkit HP; for example, 25 of 100 gives a fill of 0.25.
        get { return _actor.Model.MedkitHp / _actor.Model.MedkitBaseHp; }
    }

    public override Sprite Icon
    {
        get { return SpecialModifiersGUI.Context.healActionButtonIcon; }
    }

    public override string TooltipText
    {
        get { return "Heal button tooltip".Localize(ELCategory.Tooltip); }
    }

    public override void Execute()
    {
        if (_actor != null)
        {
            var visitor = SelectionVisitorProvider.GetSelectionVisitor(_actor, this);

            // Switches only when a different visitor is current, so repeated presses while
            // targeting keep the current selection.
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
        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
    }
}
