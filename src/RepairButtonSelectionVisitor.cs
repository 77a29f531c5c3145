/*
 * Completes a repair command on a clicked fix point. It looks up the point's parent carriage,
 * checks the actor's repair limit and repair kit, and then asks the planner for a fix with a
 * cursor at the point.
 */
using GOAP;

public class RepairButtonSelectionVisitor : BaseButtonSelectionVisitor {
    public RepairButtonSelectionVisitor() {
    }
    public override void Select( FixPointController fixPoint ) {
        if ( Actor != null ) {
            Carriage carriage = Singleton<CarriageManager>.instance.GetById( fixPoint.Model.ParentId );

            // Repair proceeds only while the carriage's relative hp is below the actor's fix-skill
            // cap. For example, a cap of 0.8 allows fixing at 0.5 but not at 0.9. At or above the
            // cap the view shows can't-fix feedback, and a kit with no hp shows a warning.
            if ( Actor.Model.FixSkill.MaxFixHpCoefficient > carriage.RelativeHp ) {
                if ( Actor.Model.RepairKitHp <= 0f ) {
                    Actor.View.OnNotEnoughtRepKit();
                } else {
                    int ownerInstanceID = Actor.Model.Id;
                    ActionCursorManager.instance.SetCursor( carriage, ownerInstanceID, fixPoint.Model.Position );
                    Planner.instance.Fix(
                        Actor.Model, carriage, fixPoint.Model,
						(o) => {
                            HideCursor( ownerInstanceID );
                        }
					);
                }
            } else {
                Actor.View.OnCantFix();
            }
        }
        // The command ends after any fix point click, even when no repair was ordered.
        OnComplete();
    }
}
