/*
 * Active TNT ability that copies a throw range bonus, an effect radius and an enemy attack range
 * modifier from each level's modifier. Using it installs an action visitor for this ability and
 * leaves selection untouched. The info list shows each value only past its threshold, and the
 * comparison list is always empty.
 */
using System.Collections.Generic;

public class TNTAbility : BaseAbility<TntSkillLevelMovifier>
{
    public TNTAbility()
    {
    }

    public float AbilityThrowDistanceAmplifier { get; private set; }
    public float AbilityEffectRadius { get; private set; }
    public float AbilityEnemyAttackRangeModifier { get; private set; }

    protected override List<ItemInfo> CompareInternal(TntSkillLevelMovifier lhs, TntSkillLevelMovifier rhs, bool forceEquals = false)
    {
        return new List<ItemInfo>();
    }
        
    public override EAbilityType AbilityType
    {
        get { return EAbilityType.ActiveAbility; }
    }
	
    protected override void InternalUpdateAbility(TntSkillLevelMovifier modifier)
    {
        AbilityThrowDistanceAmplifier          = modifier.abilityThrowingRangeAmplifier;
        AbilityEffectRadius                    = modifier.abilityEffectRadiusAmplifier;
        AbilityEnemyAttackRangeModifier        = modifier.abilityEnemyAttackRangeModifier;
    }

    protected override void OnUseAbility()
    {
        // Clears the active flag before the base handling, so one use does not leave the ability
        // active.
        isAbilityActive = false;
        base.OnUseAbility();
    }

    public override void Execute(PersonController characterActor)
    {
        IActionVisitor newVisitor = ActionVisitorProvider.GetActionVisitor(characterActor, this);
        // Calling again with this ability's visitor already installed does nothing.
        if (ActionVisitorHolder.ActionVisitor != newVisitor)
        {
            IsAbilityEnabled = true;
            ActionVisitorHolder.SetActionVisitor(newVisitor);
        }
    }

    public override void Cancel()
    {
        IsAbilityEnabled = false;
        // Only the action visitor is reset, matching what Execute installs.
        ActionVisitorHolder.ResetToDefault();
    }

    protected override List<ItemInfo> GetInfoInternal(TntSkillLevelMovifier modifier)
    {
        List<ItemInfo> result = new List<ItemInfo>();

        if (modifier.abilityThrowingRangeAmplifier > 0)
        {
            // Range is shown as an added distance, while radius is shown as a plain distance.
            result.Add(new ItemInfo("RANGE".Localize(ELCategory.Person), "+" + UIHelper.DistanceToString(modifier.abilityThrowingRangeAmplifier), ItemInfo.Type.Basic));
        }

        if (modifier.abilityEffectRadiusAmplifier > 0)
        {
            result.Add(new ItemInfo("RADIUS".Localize(ELCategory.Person), UIHelper.DistanceToString(modifier.abilityEffectRadiusAmplifier), ItemInfo.Type.Basic));
        }

        // Shown only above 1, as the percent of the whole modifier rather than of the part above
        // 1.
        if (modifier.abilityEnemyAttackRangeModifier > 1f)
        {
            result.Add(new ItemInfo("ENEMY ATTACK RANGE".Localize(ELCategory.Person), UIHelper.PercentToString(modifier.abilityEnemyAttackRangeModifier), ItemInfo.Type.Basic));
        }

        return result;
    }
}
