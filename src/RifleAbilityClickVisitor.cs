/// <summary>
/// Handles clicks while the actor's main ability is armed. An enemy character, a tactical point or
/// the first character of a clicked transport becomes the target of an ability range attack, with a
/// cursor pinned under the actor's id until it completes. Every click ends in Deselect, and ground
/// or carriage-cell clicks do nothing more. StopAction hides the action panel and turns MainAbility
/// off before the base class stops the action.
/// </summary>
internal class RifleAbilityClickVisitor : BaseClickVisitor
{
    public RifleAbilityClickVisitor()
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
        // Tactical points are attacked with no further check, while characters must be enemies.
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
            // An empty list for the transport leaves nobody to target, so no order is given.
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
        UIManager.instance.ActionPanelView.Hide();
        PersonController actor = GetActor();
        if (actor != null)
        {
            actor.Model.MainAbility.IsAbilityEnabled = false;
        }
        base.StopAction();
    }
}
