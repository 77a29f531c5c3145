/// <summary>
/// Gives cursor feedback for repairing fix points, keeping the fix-point cursor as default while
/// active. Hovering keeps that cursor only if a selected actor exists, its FixSkill can fix the
/// point and RepairKitHp is above zero. Otherwise, and on HoverEnd or exit, Default shows.
/// </summary>
public class RepairHoverVisitor : BaseHoverVisitor
{
	public override void OnEnter()
	{
		CursorManager.instance.SetAsDefault( ECursorType.FixPoint );
		CursorManager.instance.SetCursor( ECursorType.FixPoint, false );
	}

	public override void HoverStart( FixPointController fixPointController )
	{
		var person = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
		if ( person != null && person.Model.FixSkill.CanFix( fixPointController.Model ) && person.Model.RepairKitHp > 0 )
		{
			CursorManager.instance.SetCursor( ECursorType.FixPoint, false );
		}
		else
		{
			CursorManager.instance.SetCursor( ECursorType.Default, false );
		}
	}

	public override void HoverEnd( FixPointController fixPointController )
	{
		CursorManager.instance.SetCursor( ECursorType.Default, false );
	}

	public override void OnExit()
	{
		CursorManager.instance.SetAsDefault( ECursorType.Default );
		CursorManager.instance.SetCursor( ECursorType.Default );
	}
}
