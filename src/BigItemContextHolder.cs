/// <summary>
/// Item holder for the designer-set BigItemContext.
/// </summary>
public class BigItemContextHolder : ItemHolder<BigItemContext>
{
}
