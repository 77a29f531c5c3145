/*
 * Puts the actor on tender support through the GOAP planner when the player's train has coal. It
 * stays disabled while the actor's behaviour is already tender support.
 */
using UnityEngine;

public class DriveCommand : BaseActionPanelCommand
{
    private PersonController _actor;

    public override void SetActor(PersonController actor)
    {
        _actor = actor;
    }

    public override string TooltipText
    {
        get { return "Driving button tooltip".Localize(ELCategory.Tooltip); }
    }

    public override void Execute()
    {
        // With no coal the press is silently ignored, and the button stays enabled.
        if (_actor != null && Train.userTrain.CoalMass > 0f)
        {
            GOAP.Planner.instance.TenderSupport(_actor.Model);
        }
    }

    public override bool IsEnabled
    {
        get { return _actor.Model.Behavior != ECharacterBehavior.TenderSupport; }
    }

    public override Sprite Icon
    {
        get { return SpecialModifiersGUI.Context.driverActionButtonIcon; }
    }
}
