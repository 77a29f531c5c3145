/*
 * Feeds the per-level morale growth boost and a fixed update interval into a LeadEffect owned by
 * the skill, and passes each level's modifier to SkillAbility. The interval is read from the
 * context once at init, and level changes reuse it. No tooltip rows are produced for any level.
 */
using System.Collections.Generic;

public class LeadSkill : BaseSkill<LeadSkillContext, LeadSkillLevelModifier, LeadSkillContextHolder, LeadAbility>
{
    public LeadEffect LeadershipEffect { get; private set; }
    public float EffectUpdateTime { get; private set; }
    public float MoraleGrowBoostCoefficient { get; private set; }

    public LeadSkill()
    {
        // The effect is created in the constructor, ahead of init, because UpdateVariables calls
        // into it.
        LeadershipEffect = new LeadEffect(this);
    }

    public override string StorageUri => "LeadSkill";
    public override ESkillGroup SkillGroup => ESkillGroup.WillPower;
    public override ESkillKind SkillKind => ESkillKind.Lead;
    
    protected override void InternalSkillInit(LeadSkillContext context)
    {
        // This must come before UpdateVariables, which hands EffectUpdateTime to the effect;
        // otherwise the effect would first receive 0.
        EffectUpdateTime = context.effectUpdateTime;
        UpdateVariables(SkillLevel);
    }

    protected override void InternalOnLevelChanged(int value)
    {
        UpdateVariables(value);
		base.InternalOnLevelChanged(value);
    }

    private void UpdateVariables(int skillLevel)
    {
        var value = Modifiers[skillLevel];
        MoraleGrowBoostCoefficient = value.moraleGrowBoostCoefficient;
        LeadershipEffect.UpdateEffectVariables(MoraleGrowBoostCoefficient, EffectUpdateTime);
        SkillAbility.UpdateAbility(value);
    }

    public override List<ItemInfo> GetSkillInfo(int skillLevel)
    {
        var list = new List<ItemInfo>();

        return list;
    }

    public override List<ItemInfo> CompareSkills(int lhs, int rhs, bool forceEquals = false)
    {
        var list = new List<ItemInfo>();

        return list;
    }
}
