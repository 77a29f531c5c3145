/*
 * Turns the next click into a ranged ability attack by the selected actor. Enemies, tactical
 * points and transports that have a body become targets for the GOAP planner, with an action
 * cursor shown until the completion callback hides it. Every click handled here ends with
 * Deselect. The overridden StopAction also switches off the actor's main ability before restoring
 * the default visitor.
 */
using UnityEngine;

public class BowAbilityClickVisitor : BaseClickVisitor
{
	public override void Visit(PersonController character)
	{
		if (Actor != null && character.Model.IsEnemy)
		{
			// The id is copied to a local because Deselect below clears the shared actor, and the
			// callback hides the cursor by this id.
			int actorID = Actor.Model.Id;
			Singleton<ActionCursorManager>.instance.SetCursor(character.Model, actorID, Vector3.zero);
			Singleton<GOAP.Planner>.instance.AbilityRangeAttack(Actor.Model, character.Model, (Character o) =>
			{
				Singleton<ActionCursorManager>.instance.HideCursor(actorID);
			});
		}
		Deselect();
	}

	public override void Visit(TacticalPointController tacticalPoint)
	{
		if (Actor != null)
		{
			int actorID = Actor.Model.Id;
            Singleton<ActionCursorManager>.instance.SetCursor(tacticalPoint.Model, actorID, Vector3.zero);
            Singleton<GOAP.Planner>.instance.AbilityRangeAttack(Actor.Model, tacticalPoint.Model, (Character o) =>
            {
                Singleton<ActionCursorManager>.instance.HideCursor(actorID);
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
		    var bodies = Singleton<CharacterManager>.instance.Entities(transport.Model.Id);
		    if (bodies.Count > 0)
		    {
                int actorID = Actor.Model.Id;

                Singleton<ActionCursorManager>.instance.SetCursor(transport.Model, actorID, Vector3.zero);
                // The attack targets the first entity that CharacterManager lists under the
                // transport's id. A transport with no entities is ignored, apart from the
                // deselect.
                Singleton<GOAP.Planner>.instance.AbilityRangeAttack(Actor.Model, bodies[0], (Character o) =>
                {
		            Singleton<ActionCursorManager>.instance.HideCursor(actorID);
		        });
		    }
		}
		Deselect();
	}
    protected override void StopAction()
    {
        // GetActor avoids the Actor getter, which would call StopAction again for an invalid
        // actor.
        PersonController character = GetActor();
        if (character != null)
            character.Model.MainAbility.IsAbilityEnabled = false;
        ClickVisitorHolder.SetDefault();
    }
}
