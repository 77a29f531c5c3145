/*
 * Passive ability with nothing to copy from its level modifier; every level shows the same single
 * invulnerability line.
 */
using System.Collections.Generic;

public class SurviveAbility : BaseAbility<SurviveSkillLevelModifier>
{
    public SurviveAbility()
    {
    }

    protected override void InternalUpdateAbility(SurviveSkillLevelModifier modifier)
    {
    }

    public override EAbilityType AbilityType
    {
        get { return EAbilityType.PassiveAbility; }
    }

    protected override List<ItemInfo> GetInfoInternal(SurviveSkillLevelModifier modifier)
    {
        List<ItemInfo> result = new List<ItemInfo>();
        result.Add(new ItemInfo("EFFECT".Localize(ELCategory.UGUI), "Invulnerability".Localize(ELCategory.UGUI).SetColor(captionColor), ItemInfo.Type.Basic));
        return result;
    }

    protected override List<ItemInfo> CompareInternal(SurviveSkillLevelModifier lhs, SurviveSkillLevelModifier rhs, bool forceEquals = false)
    {
        // Returns an empty list for any pair of levels.
        return new List<ItemInfo>();
    }
}
