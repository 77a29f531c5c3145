/// <summary>
/// Effect visitor that acts only on characters: it hands each one the same MoraleBooster, created
/// with the provider's EffectUpdateTime as its lifetime, and grants Lead experience when the
/// character accepts it. Every other visit target is ignored.
/// </summary>
public class LeadEffect : IEffectVisitor
{
    private readonly LeadSkill _effectProvider;

    public LeadEffect(LeadSkill effectProvider)
    {
        _effectProvider = effectProvider;
        Booster         = new MoraleBooster(_effectProvider.EffectUpdateTime);
    }

    public MoraleBooster Booster { get; private set; }

    /// <summary>
    /// Changes the shared booster in place instead of creating a new one.
    /// </summary>
    public void UpdateEffectVariables(float moraleGrowBoostCoefficient, float effectUpdateTime)
    {
        Booster.UpdateBooster(moraleGrowBoostCoefficient, effectUpdateTime);
    }

    public void EffectVisit(Character character)
    {
        // Experience is granted only when AddMoraleBooster reports that the booster was added.
        if (character.AddMoraleBooster(Booster))
        {
            character.GainExperience(SpecialModifiersSkills.Context.leadSkillExperiencePerEffectComplete, ESkillKind.Lead, true);
        }
    }

    public void EffectVisit(Transport transport)
    {
    }

    public void EffectVisit(Wall wall)
    {
    }

    public void EffectVisit(Floor floor)
    {
    }

    public void EffectVisit(TacticalPoint tacticalPoint)
    {
    }

    public void EffectVisit(Wheel wheel)
    {
    }

    public void EffectVisit(Boiler boiler)
    {
    }

    public void EffectVisit(Ground ground)
    {
    }

    public void EffectVisit(EconomyItem item)
    {
    }

    public void EffectVisit(Chest item)
    {
    }
}
