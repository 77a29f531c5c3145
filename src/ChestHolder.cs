/// <summary>
/// Item holder for the designer-set ChestContext.
/// </summary>
public class ChestHolder : ItemHolder<ChestContext>
{
}
