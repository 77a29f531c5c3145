/*
 * Default base for action panel commands: active, unlocked, no text, no tooltip, zero fill, and
 * no-op SetActor and Cancel, so subclasses override only what they use. Each subclass must supply
 * Execute, IsEnabled and Icon.
 */
using UnityEngine;

public abstract class BaseActionPanelCommand : IBaseCommand, IActionPanelCommand
{
    public virtual bool IsActive
    {
        get { return true; }
    }

    public virtual bool IsLocked
    {
        get { return false; }
    }

    public virtual void SetActor(PersonController actor) { }

    public virtual string TextValue
    {
        get { return string.Empty; }
    }

    public virtual string TooltipText
    {
        get { return string.Empty; }
    }

    public virtual float FillAmount
    {
        get { return 0f; }
    }

    public virtual void Cancel() { }

    public abstract void Execute();
    public abstract bool IsEnabled { get; }
    public abstract Sprite Icon { get; }
}
