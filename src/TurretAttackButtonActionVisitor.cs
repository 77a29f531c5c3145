/// <summary>
/// Turret attack button mode. Reset exits, clears the actor's panel action command, restores the
/// default visitors and reselects the actor.
/// </summary>
public class TurretAttackButtonActionVisitor : BaseButtonActionVisitor
{
	public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.TurretAttackHoverVisitor; } }

	protected override void Reset()
	{
		OnExit();
		UIManager.instance.ActionPanelView.SetActionCommand(Actor, null);
		ActionVisitorHolder.ResetToDefault();
		SelectionVisitorHolder.ResetToDefault();
		SelectionVisitorHolder.CurrentSelectionVisitor.Select(Actor, true);
	}
}
