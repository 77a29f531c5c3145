/*
 * Previews a throw while aiming. Prepare must be called first to store the throwing actor and the
 * throwable, because the arc-drawing Hover paths read them. Hovering enemies, ground and tactical
 * points recomputes a ballistic arc from the actor to the target and hands it to the shared
 * TargetingHelper. A target beyond reach clears the preview instead. Enemy persons also get the
 * Bomb cursor and a red outline. Fix points, fires, tenders, turrets and heal-zone slots have
 * empty handlers, so hovering them does nothing here.
 */
using UnityEngine;

public class ThrowHoverVisitor : ActionSceneHoverVisitor
{
    /// <summary>
    /// Created lazily on first access and shared by all instances; each draw clears and refills
    /// this one object before handing it over.
    /// </summary>
    private static TargetingViewData _throwData;
    private static TargetingViewData ThrowData { get { return _throwData ?? (_throwData = new TargetingViewData()); } }

    private PersonController _actor;
    private IThrowable _throwable;

    public void Prepare( PersonController actor, IThrowable throwable )
    {
        _actor = actor;
        _throwable = throwable;
    }

    public override void OnEnter()
    {
        CursorManager.instance.SetAsDefault( ECursorType.Bomb );
        CursorManager.instance.SetCursor( ECursorType.Default, true );
        // Clearing targeting data on enter and exit keeps an arc from a previous session from
        // lingering.
        TargetingHelper.Instance.SetData(null);
    }

    public override void OnExit()
    {
        CursorManager.instance.SetAsDefault( ECursorType.Default );
        CursorManager.instance.SetCursor( ECursorType.Default, true );
        TargetingHelper.Instance.SetData(null);
    }

    public override void HoverStart( PersonController hoveredActor )
    {
        hoveredActor.View.OnHoverStart();

        if ( hoveredActor.Model.IsEnemy )
        {
            CursorManager.instance.SetCursor( ECursorType.Bomb, false );

            DrawThrowablePath( _actor, _throwable, hoveredActor.Model.Position );

            var data = new HoverOptions
            {
                mainColor = Color.white,
                outlineColor = Color.red * 0.8f,
                shader = _outlineInvFillShader,
                outlineSize = OutlineFillSize
            };

            OnHoverStart( hoveredActor.View.gameObject, data );
        }
        else
        {
            CursorManager.instance.SetCursor( ECursorType.Default, false );
        }
    }

    public override void Hover( PersonController hoveredActor )
    {
        if ( hoveredActor.Model.IsEnemy )
        {
            DrawThrowablePath( _actor, _throwable, hoveredActor.Model.Position );
        }
    }

    public override void Hover( Ground ground )
    {
        DrawThrowablePath( _actor, _throwable, ground.HitPoint );
    }

    public override void HoverEnd( PersonController person )
    {
        // The null guard lets HoverEnd be called without a person. Only enemies were outlined in
        // HoverStart, so only enemies are reset here.
        if ( person == null )
            return;
        if ( person.Model.IsEnemy )
        {
            person.View.OnHoverEnd();
            // Passing two nulls hides the hit panel, matching the parameterless call in
            // AttackHoverVisitor.
            DrawHitPanel( null, null );
            CursorManager.instance.SetCursor( ECursorType.Default, false );
            OnHoverEnd( person.View.gameObject );
        }
    }

    public override void Hover( TacticalPointController tacticalPoint )
    {
        DrawThrowablePath( _actor, _throwable, tacticalPoint.Model.Position );
    }

    public override void HoverStart( FixPointController fixPointController )
    {

    }

    public override void HoverEnd( FixPointController fixPointController )
    {
        
    }

    public override void HoverStart( FireController fixPointController )
    {
        
    }

    public override void HoverEnd( FireController fixPointController )
    {
        
    }

    public override void HoverStart( TenderController fixPointController )
    {
        
    }

    public override void HoverEnd( TenderController fixPointController )
    {
        
    }

    public override void HoverStart( TurretController turretController )
    {
        
    }

    public override void HoverEnd( TurretController turretController )
    {
        
    }

    public override void HoverStart( HealZoneSlotCellInfo cellInfo )
    {
        

    }

    public override void HoverEnd( HealZoneSlotCellInfo cellInfo )
    {
        
    }

    private static void DrawThrowablePath( PersonController actor, IThrowable throwable, Vector3 targetPosition )
    {
        // Drops the previous arc's points. On the out-of-reach path null is sent instead of this
        // emptied object.
        ThrowData.Clear();

        var throwableLogic = actor.Model;
        var target = targetPosition;

        var count = 30;
        var direction = targetPosition - throwableLogic.Position;
        var heightDifferent = throwableLogic.Position.y - targetPosition.y;

        // Reach allows for height as a hypotenuse. For example, MaxDistance 8 with a 6 unit drop
        // gives 10, which is compared with the straight-line distance including its vertical part.
        var possibleDist = Mathf.Sqrt(throwable.MaxDistance * throwable.MaxDistance + heightDifferent * heightDifferent);
        if ( direction.magnitude > possibleDist )
        {
            TargetingHelper.Instance.SetData(null);
            return;
        }
        // Debug.DrawRay draws a 4 unit cyan line up from the target as an editor debug marker
        // only.
        Debug.DrawRay( target,        Vector3.up*4, Color.cyan );

        var speed = MathHelper.GetMaxSpeedForDistance( direction.magnitude );

        var start = throwableLogic.Position + throwableLogic.ThrowOffsetPosition;
        var external = false;
        // The aim point is shifted by the character-wide default ballistic target offset before
        // the launch direction is solved.
        var dir = MathHelper.GetThrowDirection( start, target + BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.defaultBallisticWeaponTargetOffset, speed, out external, false );
        // Gives the signed elevation of the launch direction in degrees, negative when aiming
        // downward. For example, dir (1,1,0) gives +45 and (1,-1,0) gives -45.
        var angelForY = Vector3.Angle( new Vector3( dir.x, 0, dir.z ), dir ) * ( Vector3.Dot( dir, Vector3.up ) >= 0 ? 1 : -1 );
        // The extra 0.05 s stretches the sampled arc slightly past the computed flight time.
        var time = MathHelper.GetFlowTime( throwableLogic.Position, target, angelForY, speed ) + 0.05f;

        // Samples 30 steps but skips the first three, so points cover time fractions 3/30 to
        // 29/30. With time 1.05 the first point is at 0.105 s. Positions are relative to start, so
        // start is added to each.
        for ( int j = 3; j < count; j++ )
        {
            var position = MathHelper.GetPositionByTime( speed, j * 1f / count * time, dir, angelForY );
            ThrowData.points.Add( position + start );
        }

        ThrowData.spherePosition = targetPosition;
        ThrowData.scaleFactor = throwable.Radius;

        var startCarriageCarriageController = CarriageManager.instance.GetById( actor.Model.ParentId );
        Cell startCell = startCarriageCarriageController.GetCellForPos( actor.Model.Position );
        // Distance alone admits the preview. inRange also asks the actor's current cell whether
        // the target lies in its sector, and is false when the actor's position maps to no cell.
        ThrowData.inRange = startCell != null && startCell.IsInSector( targetPosition, false );

        TargetingHelper.Instance.SetData(ThrowData);
    }

}
