/*
 * Completes an extinguish command. The clicked fire's parent carriage gets a cursor at the fire's
 * position, and the planner is asked to put out that fire as a user-defined order. The command
 * then ends whether or not an actor was set.
 */
using GOAP;

public class ExtinguishButtonSelectionVisitor : BaseButtonSelectionVisitor {
    public ExtinguishButtonSelectionVisitor() {
    }
    public override void Select( FireController fire ) {
        if ( Actor != null ) {
            int ownerInstanceID = Actor.Model.Id;
            Carriage carriage = Singleton<CarriageManager>.instance.GetById( fire.Model.ParentId );
            ActionCursorManager.instance.SetCursor( carriage, ownerInstanceID, fire.Model.Position );
            Planner.instance.ExtinguishFire(
                character: Actor.Model,
                carriage: carriage,
                fire: fire.Model,
				onComplete: (o) => {
                    HideCursor( ownerInstanceID );
                },
                userDefined: true
			);
        }

        OnComplete();
    }
}
