/// <summary>
/// Handles clicks while the melee ability is armed. An AI-controlled character that is on a
/// carriage, or any AI-controlled character when the actor has a ranged weapon, becomes the target
/// of an ability melee attack, with a cursor shown until it completes. Every handled click then
/// deselects. StopAction turns the melee ability off on the actor and restores the default visitor.
/// </summary>
internal class MeleeAbilityClickVisitor : BaseClickVisitor
{
    public MeleeAbilityClickVisitor()
    {
    }

    public override void Visit(PersonController character)
    {
        if (Actor != null && character.Model.IsAIControlled && (character.Model.IsConnectedToCarriage || Actor.Model.RangedWeapon != null))
        {
            var actorId = Actor.Model.Id;
            ActionCursorManager.instance.SetCursor(character.Model, actorId);
            Singleton<GOAP.Planner>.instance.AbilityMeleeAttack(
                Actor.Model,
                character.Model,
                onComplete =>
                {
                    ActionCursorManager.instance.HideCursor(actorId);
                });
        }
        Deselect();
    }

    public override void Visit(TacticalPointController tacticalPoint)
    {
        Deselect();
    }

    public override void Visit(Ground ground)
    {
        Deselect();
    }

    public override void Visit(CarriageCellInfo cellInfo)
    {
        Deselect();
    }

    public override void Visit(TransportController transport)
    {
        Deselect();
    }

    protected override void StopAction()
    {
        PersonController actor = GetActor();
        if (actor != null)
        {
            actor.Model.MeleeSkill.Ability.IsAbilityEnabled = false;
        }
        ClickVisitorHolder.SetDefault();
    }
}
