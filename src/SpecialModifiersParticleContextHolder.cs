/// <summary>
/// Closes the generic context holder over the particle context type.
/// </summary>
public class SpecialModifiersParticleContextHolder : BaseSpecialModifiersContextHolder<SpecialModifiersParticleContext>
{

}
