/// <summary>
/// Holder of an item context, as kept in the item database.
/// </summary>
public abstract class ItemHolder<TContext> : BaseHolder<TContext> where TContext : ItemContext
{
}
