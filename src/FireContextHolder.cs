/// <summary>
/// Scene holder for the designer-set FireContext.
/// </summary>
public class FireContextHolder : BaseHolder<FireContext>
{
}
