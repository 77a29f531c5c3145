/*
 * Adapts an IAbility to the action panel. The command is enabled when the ability can be used and
 * is allowed for the actor's model, and it is locked while the actor controls a turret unless the
 * ability is passive. SetActor also picks the icon from the actor's ability skill kind, so it must
 * run before Icon is read. The text shows the remaining reload seconds and the fill shows active
 * progress.
 */
using UnityEngine;

public class UseAbilityCommand : BaseActionPanelCommand
{
    private readonly IAbility _ability;
    private PersonController _actor;
    private Sprite _icon;

    public UseAbilityCommand(IAbility ability)
    {
        _ability = ability;
    }

    public override bool IsLocked
    {
        get { return _actor.ControlledTurret != null && _ability.AbilityType != EAbilityType.PassiveAbility; }
    }

    public override bool IsEnabled
    {
        get { return _ability.CanUseAbility && _ability.IsAllowed(_actor.Model); }
    }

    public override bool IsActive
    {
        get { return _ability.IsAbilityActive; }
    }

    public override void SetActor(PersonController actor)
    {
        _actor = actor;

        var spriteHolder = SpecialModifiersSkills.Context.GetSkillSpriteByType(actor.Model.AbilitySkillKind);
        _icon = spriteHolder.abilitySprite;
    }

    public override Sprite Icon
    {
        get { return _icon; }
    }

    public override string TooltipText
    {
        get
        {
            if (_ability.IsAllowed(_actor.Model))
            {
                return ItemHelper.ItemInfoToString(_ability.GetAbilityInfo());
            }
            else
            {
                // When the ability is not allowed, the {WeaponType} placeholder in the localized
                // warning is replaced by the localized, highlighted requirement.
                var warning = "This ability requires {WeaponType} in the hand".Localize(ELCategory.Tooltip);
                var weaponType = _ability.GetRequirementString().Localize(ELCategory.Tooltip).SetColor(UIHelper.ClrHighlight);

                warning = warning.Replace("{WeaponType}", weaponType);

                return warning;
            }
        }
    }

    public override string TextValue
    {
        get
        {
            // Text appears only while the ability is neither active nor enabled and the relative
            // reload is below about 1. For example, a reload time of 10 and a relative reload of
            // 0.35 leave 6.5, which the "###" format shows as 7; a remainder below 0.5 formats as
            // an empty string.
            return _ability.IsAbilityActive || _ability.IsAbilityEnabled
                ? string.Empty
                : _ability.RelativeAbilityReload + 0.0001f < 1f
                    ? (_ability.AbilityReloadTime - _ability.RelativeAbilityReload*_ability.AbilityReloadTime).ToString("###")
                    : string.Empty;

        }
    }

    public override float FillAmount
    {
        get
        {
            // One-shot abilities show a full fill while active or enabled, other abilities show
            // their active fraction, and otherwise the fill is empty.
            return _ability.IsAbilityActive || _ability.IsAbilityEnabled
                ? _ability.IsOneShotAbility ? 1f : _ability.RelativeAbilityActive
                : 0f;
        }
    }

    public override void Execute()
    {
        if (_ability.AbilityType == EAbilityType.TargetAbility)
        {
            // Only target abilities mark themselves as the panel's command before executing.
            UIManager.instance.ActionPanelView.SetActionCommand(_actor, this);
        }
        _ability.Execute(_actor);
    }

    public override void Cancel()
    {
        _ability.Cancel();
        UIManager.instance.ActionPanelView.SetActionCommand(_actor, null);
    }
}
