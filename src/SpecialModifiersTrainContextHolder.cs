/// <summary>
/// Holder type that binds BaseSpecialModifiersContextHolder to the train context.
/// </summary>
public class SpecialModifiersTrainContextHolder : BaseSpecialModifiersContextHolder<SpecialModifiersTrainContext>
{
}
