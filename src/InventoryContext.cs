/// <summary>
/// Context type for Inventory; adds nothing to ContainerContext.
/// </summary>
public class InventoryContext : ContainerContext
{
}
