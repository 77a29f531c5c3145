/// <summary>
/// Scene holder for the designer-set MiniGameDatabaseContext.
/// </summary>
public class MiniGameDatabaseContextHolder : BaseHolder<MiniGameDatabaseContext>
{
}
