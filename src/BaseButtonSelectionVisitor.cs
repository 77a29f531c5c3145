/// <summary>
/// Base for command-button visitors; OnComplete clears the actor's pending panel command and
/// restores both default visitors.
/// </summary>
public abstract class BaseButtonSelectionVisitor : BaseSelectionVisitor {
    protected BaseButtonSelectionVisitor() {
    }
    protected virtual void OnComplete() {
        UIManager.instance.ActionPanelView.SetActionCommand( Actor, null );

        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
    }
}
