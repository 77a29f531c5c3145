/// <summary>
/// Scene holder for the designer-set MiniGameContext.
/// </summary>
public class MiniGameHolder : BaseHolder<MiniGameContext>
{
}
