/*
 * Base for action-panel button modes: entering and leaving drive the subclass's hover visitor, and
 * clicking ground, a carriage cell, a turret, a person or a tactical point cancels the mode
 * through Reset.
 */
using UnityEngine;

public abstract class BaseButtonActionVisitor : BaseActionVisitor
{
    public override void OnEnter()
    {
        HoverVisitor.OnEnter();
    }

    public override void OnExit()
    {
        HoverVisitor.OnExit();
    }

    #region HANDLERS

    public override void Interact(Ground ground)
    {
        Reset();
    }

    public override void Interact(CarriageCellInfo cellInfo)
    {
        Reset();
    }

    public override void Interact(TurretController turret)
    {
        Reset();
    }

    public override void Interact(PersonController turret)
    {
        Reset();
    }

	public override void Interact(TacticalPointController turret)
	{
		Reset();
	}

    /// <summary>
    /// OnExit runs first so hover feedback ends before the action command is cleared and both
    /// visitor holders return to defaults.
    /// </summary>
    protected virtual void Reset()
    {
        OnExit();
        UIManager.instance.ActionPanelView.SetActionCommand(Actor, null);
        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
    }

    #endregion
}
