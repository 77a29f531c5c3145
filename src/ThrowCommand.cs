/*
 * Throw command for one throwable item. It is locked while the actor controls a turret and enabled
 * while the item itself is not locked. Execute prepares the throw and installs the visitors only
 * when something has changed, then always marks itself as the panel's command. Cancel clears the
 * prepared throwable, resets the visitors and clears the panel command.
 */
using UnityEngine;

public class ThrowCommand : BaseActionPanelCommand
{
    private PersonController _actor;

    public ThrowCommand(IThrowable throwable)
        {
            Throwable = throwable;
        }

    public IThrowable Throwable { get; private set; }

    public override bool IsLocked
    {
        get { return _actor.ControlledTurret != null; }
    }

    public override bool IsEnabled
    {
        get { return !Throwable.IsLocked; }
    }

    public override void SetActor(PersonController actor)
    {
        _actor = actor;
    }

    public override Sprite Icon
    {
        get { return Throwable.Icon; }
    }

    public override void Execute()
    {
        if (_actor != null)
        {
            var visitor = SelectionVisitorProvider.GetSelectionVisitor(_actor, this);

            // The throwable check lets a press switch between two throwables even when the
            // provider returns the same visitor.
            if (SelectionVisitorHolder.CurrentSelectionVisitor != visitor || 
                visitor.ThrowableItem != Throwable)
            {
                _actor.Model.PrepareThrow(Throwable);
                ActionVisitorHolder.SetActionVisitor(ActionVisitorProvider.GetActionVisitor(_actor, this));
                SelectionVisitorHolder.SetSelectionVisitor(visitor);
            }

            UIManager.instance.ActionPanelView.SetActionCommand(_actor, this);
        }
    }

    public override void Cancel()
    {
        _actor.Model.PrepareThrow(null);
        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
        UIManager.instance.ActionPanelView.SetActionCommand(_actor, null);
    }
}
