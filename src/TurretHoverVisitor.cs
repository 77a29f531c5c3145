/*
 * Previews where a turret controlled by the selected actor would hit. Each Hover override first
 * runs the base action-scene hover. Then, if a selection exists and its actor controls a turret,
 * it draws a target sphere at the hovered person, transport, ground point or tactical point.
 * Out-of-range targets clear the preview, and the attack cursor is replaced with TurretTarget.
 */
using UnityEngine;

public class TurretHoverVisitor : ActionSceneHoverVisitor
{
    private static TargetingViewData _targetData;
    /// <summary>
    /// Created lazily on first access and shared by all instances; DrawTarget clears and refills it
    /// each call.
    /// </summary>
    private static TargetingViewData TargetData { get { return _targetData ?? (_targetData = new TargetingViewData()); } }

    protected override void SetAttackCursor()
    {
        CursorManager.instance.SetCursor( ECursorType.TurretTarget, false );
    }

    public override void Hover( PersonController person )
    {
        // The base hover runs before the turret preview so both take effect for the same pointer
        // position.
        base.Hover( person );

        if ( SelectionVisitorHolder.CurrentSelectionVisitor != null )
        {
            var actorVisitor = SelectionVisitorHolder.CurrentSelectionVisitor;
            var actor = actorVisitor.Actor;
            if ( actor.ControlledTurret != null )
            {
                DrawTarget( actor.ControlledTurret, person.Model.Position );
            }
        }
    }

    public override void Hover( TransportController transport )
    {
        base.Hover( transport );

        if ( SelectionVisitorHolder.CurrentSelectionVisitor != null )
        {
            var actorVisitor = SelectionVisitorHolder.CurrentSelectionVisitor;
            var actor = actorVisitor.Actor;

            if ( actor.ControlledTurret != null )
            {
                DrawTarget( actor.ControlledTurret, transport.Model.Position );
            }
        }
    }

    public override void Hover( Ground ground )
    {
        base.Hover( ground );

        if ( SelectionVisitorHolder.CurrentSelectionVisitor != null )
        {
            var actorVisitor = SelectionVisitorHolder.CurrentSelectionVisitor;
            var actor = actorVisitor.Actor;
            if ( actor.ControlledTurret != null )
            {
                DrawTarget( actor.ControlledTurret, ground.HitPoint );
            }
        }

    }

    public override void Hover( TacticalPointController tacticalPoint )
    {
        base.Hover( tacticalPoint );

        if ( SelectionVisitorHolder.CurrentSelectionVisitor != null )
        {
            var actorVisitor = SelectionVisitorHolder.CurrentSelectionVisitor;
            var actor = actorVisitor.Actor;
            if ( actor.ControlledTurret != null )
            {
                DrawTarget( actor.ControlledTurret, tacticalPoint.Model.Position );
            }
        }
    }

    private static void DrawTarget( TurretController turret, Vector3 targetPosition )
    {
        var turretLogic = turret.Model;
        var target = targetPosition;

        TargetData.Clear();
        // Range is decided by the turret model. Out of range, the shared data stays cleared and
        // the helper receives null.
        bool inRange = turretLogic.IsInRange( targetPosition );
        if ( !inRange )
        {
            TargetingHelper.Instance.SetData(null);
            return;
        }

        TargetData.spherePosition = target;
        // Marker scale is a two-way choice: an effect radius above 0.5 gives 2.5, anything else
        // 0.75, so a radius of exactly 0.5 yields 0.75.
        TargetData.scaleFactor = turret.Model.Weapon.ProjectileContext.mainEffectContext.effectRadius > 0.5f ? 2.5f : 0.75f;
        TargetData.inRange = inRange;

        TargetingHelper.Instance.SetData( TargetData );
    }
}
