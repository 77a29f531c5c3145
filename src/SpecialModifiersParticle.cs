/// <summary>
/// Closes the generic base over the particle holder and context types and supplies its database
/// storage path.
/// </summary>
public class SpecialModifiersParticle : BaseSpecialModifiers<SpecialModifiersParticle, SpecialModifiersParticleContextHolder, SpecialModifiersParticleContext>
{
    protected override string DbPath
    {
        get
        {
            return "Database/System/SpecialModifiersParticleStorage";
        }
    }
}
