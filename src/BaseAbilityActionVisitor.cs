/// <summary>
/// Ability targeting mode: entering and leaving forward to the hover visitor, and clicking a
/// character, tactical point, ground, carriage cell or transport ends the ability. Ending first
/// clears the current actor's main ability flag and its action-panel command when an actor exists.
/// It then resets the action and selection visitor holders to their defaults, in that order.
/// </summary>
public class BaseAbilityActionVisitor : BaseActionVisitor
{
    #region CLASS_PROPERTIES

    public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.ActionSceneHoverVisitor; } }

    #endregion

    public override void OnEnter()
    {
        HoverVisitor.OnEnter();
    }

    public override void OnExit()
    {
        HoverVisitor.OnExit();
    }

    protected void StopAction()
    {
        var actor = Actor;
        if (actor != null)
        {
            actor.Model.MainAbility.IsAbilityEnabled = false;
            UIManager.instance.ActionPanelView.SetActionCommand(actor, null);
        }

        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
    }

    #region Interact

    public override void Interact(PersonController character)
    {
        StopAction();
    }

    public override void Interact(TacticalPointController tacticalPoint)
    {
        StopAction();
    }

    public override void Interact(Ground ground)
    {
        StopAction();
    }

    public override void Interact(CarriageCellInfo cellInfo)
    {
        StopAction();
    }

    public override void Interact(TransportController transport)
    {
        StopAction();
    }

    #endregion
}
