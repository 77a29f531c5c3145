/*
 * Wraps another command as a cancel button. It shows the wrapped command's icon and is always
 * enabled. On execute it cancels the wrapped command and then asks the action panel to rebuild.
 */
using UnityEngine;

public class CancelCommand : BaseActionPanelCommand
{
    private readonly IActionPanelCommand _command;

    public CancelCommand(IActionPanelCommand referenceCommand)
    {
        _command = referenceCommand;
    }

    public override string TooltipText
    {
        get { return "Cancel current command".Localize(ELCategory.Tooltip); }
    }

    public override void Execute()
    {
        _command.Cancel();
        UIManager.instance.ActionPanelView.ForceRebuild();
    }

    public override bool IsEnabled
    {
        get { return true; }
    }

    public override Sprite Icon
    {
        get { return _command.Icon; }
    }
}
