/// <summary>
/// Holds the active drag visitor; Fini also clears the factory's provider.
/// </summary>
public static class DragVisitorHolder
{
	public static IDragVisitor CurrentDragVisitor { get; set; }

	public static void Fini()
	{
		DragVisitorFactory.Fini();
		CurrentDragVisitor = null;
	}
}
