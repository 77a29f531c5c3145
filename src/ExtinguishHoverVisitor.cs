/// <summary>
/// Shows the Fire cursor, as both default and current, while active, and restores the Default
/// cursor on exit.
/// </summary>
public class ExtinguishHoverVisitor : BaseHoverVisitor
{
	public override void OnEnter()
	{
		CursorManager.instance.SetAsDefault( ECursorType.Fire );
		CursorManager.instance.SetCursor( ECursorType.Fire );
	}

	public override void OnExit()
	{
		CursorManager.instance.SetAsDefault( ECursorType.Default );
		CursorManager.instance.SetCursor( ECursorType.Default );
	}
}
