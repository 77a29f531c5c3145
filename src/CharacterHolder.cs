/// <summary>
/// Scene holder for the designer-set CharacterContext.
/// </summary>
public class CharacterHolder : BaseHolder<CharacterContext>
{
}
