/// <summary>
/// Boost ability whose level modifier sets no values. Its info panel always shows one fixed effect
/// row about hard-turn damage reduction, and comparing two levels adds no rows.
/// </summary>
public class DrivingAbility : BaseAbility<DrivingSkillLevelModifier>
{
    protected override void InternalUpdateAbility(DrivingSkillLevelModifier modifier)
    {
        
    }

    public override EAbilityType AbilityType
    {
        get
        {
            return EAbilityType.BoostAbility;
        }
    }

    protected override System.Collections.Generic.List<ItemInfo> GetInfoInternal(DrivingSkillLevelModifier modifier)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        storeInfo.Add(new ItemInfo("EFFECT".Localize(ELCategory.Person), "Hard turns damage reduction".Localize(ELCategory.Person).SetColor(captionColor)));

        return storeInfo;
    }

    protected override System.Collections.Generic.List<ItemInfo> CompareInternal(DrivingSkillLevelModifier lhs, DrivingSkillLevelModifier rhs, bool forceEquals = false)
    {
        // An empty list is returned, so level comparisons never show a change for this ability.
        return new System.Collections.Generic.List<ItemInfo>();
    }
}
