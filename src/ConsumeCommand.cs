/*
 * Always-enabled command that consumes the given item through ItemHelper when pressed and shows
 * the item's own icon. Execute does nothing until SetActor has supplied an actor, although the
 * actor is not passed to the consume call.
 */
using UnityEngine;

public class ConsumeCommand : BaseActionPanelCommand
{
    private readonly IConsumable _consumable;
    private PersonController _actor;

    public ConsumeCommand(IConsumable consumable)
    {
        _consumable = consumable;
    }

    public override void Execute()
    {
        if (_actor != null)
        {
            ItemHelper.ConsumeItem(_consumable);
        }
    }

    public override bool IsEnabled
    {
        get { return true; }
    }

    public override void SetActor(PersonController actor)
    {
        _actor = actor;
    }

    public override Sprite Icon
    {
        get { return _consumable.Icon; }
    }
}
