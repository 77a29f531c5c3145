/// <summary>
/// Handles clicks while the actor's MainAbility is armed. Enemies, tactical points, the first
/// character of a transport and also the ground can be the target of an ability range attack. Every
/// click ends in Deselect. StopAction turns MainAbility off and restores the default visitor
/// directly, without calling the base StopAction.
/// </summary>
internal class TNTAbilityClickVisitor : BaseClickVisitor
{
    public TNTAbilityClickVisitor()
    {
    }

    public override void Visit(PersonController character)
    {
        if (Actor != null && character.Model.IsEnemy)
        {
            var actorId = Actor.Model.Id;
            ActionCursorManager.instance.SetCursor(character.Model, actorId);
            Singleton<GOAP.Planner>.instance.AbilityRangeAttack(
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
        if (Actor != null)
        {
            var actorId = Actor.Model.Id;
            ActionCursorManager.instance.SetCursor(tacticalPoint.Model, actorId);
            Singleton<GOAP.Planner>.instance.AbilityRangeAttack(
                Actor.Model,
                tacticalPoint.Model,
                onComplete =>
                {
                    ActionCursorManager.instance.HideCursor(actorId);
                });
        }
        Deselect();
    }

    public override void Visit(Ground ground)
    {
        if (Actor != null)
        {
            // A ground click makes a dummy target at the hit point. No cursor is set and no
            // completion callback is passed, so there is no cursor to hide later.
            var groundTarget = ground.CreateDummyTarget(ground.HitPoint);
            Singleton<GOAP.Planner>.instance.AbilityRangeAttack(
                Actor.Model,
                groundTarget,
                null);
        }
        Deselect();
    }

    public override void Visit(CarriageCellInfo cellInfo)
    {
        Deselect();
    }

    public override void Visit(TransportController transport)
    {
        if (Actor != null)
        {
            // Only the first character listed for the transport is targeted; an empty list gives
            // no order.
            var list = CharacterManager.instance.Entities(transport.Model.Id);
            if (list.Count > 0)
            {
                var actorId = Actor.Model.Id;
                ActionCursorManager.instance.SetCursor(transport.Model, actorId);
                Singleton<GOAP.Planner>.instance.AbilityRangeAttack(
                    Actor.Model,
                    list[0],
                    onComplete =>
                    {
                        ActionCursorManager.instance.HideCursor(actorId);
                    });
            }
        }
        Deselect();
    }

    protected override void StopAction()
    {
        PersonController actor = GetActor();
        if (actor != null)
        {
            actor.Model.MainAbility.IsAbilityEnabled = false;
        }
        ClickVisitorHolder.SetDefault();
    }
}
