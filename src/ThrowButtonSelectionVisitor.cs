/*
 * Completes a throw command for the item passed to Prepare. A click on an enemy, tactical point,
 * ground spot or transport tries to throw it. Every such click then ends the command by resetting
 * the actor's throw state, the panel command, targeting data and both visitor holders. A click on
 * an ally after that selects the ally through the default visitor.
 */
using GOAP;

using System;

public class ThrowButtonSelectionVisitor : BaseSelectionVisitor {
    public ThrowButtonSelectionVisitor() {
    }
    public IThrowable ThrowableItem { get; private set; }

    public void Prepare(IThrowable throwable) {
        ThrowableItem = throwable;
    }
    /// <summary>
    /// StopAction clears the command first and leaves Actor set, so CheckAllySelectedActor can
    /// still compare against it and reselect an ally.
    /// </summary>
    public override void Select( PersonController person, bool handleDoubleClick = true ) {
        if ( Actor != null && ThrowableItem != null && person.Model.IsEnemy ) {
            ProceedThrow( person.Model );
        }
        StopAction();
        CheckAllySelectedActor( person );
    }

    public override void Select( TacticalPointController tacticalPoint ) {
        if ( Actor != null && ThrowableItem != null ) {
            ProceedThrow( tacticalPoint.Model );
        }
        StopAction();
    }

    public override void Select( Ground ground ) {
        if ( Actor != null && ThrowableItem != null ) {
            // A dummy ground target is created at the hit point. It is released after a completed
            // throw, or at once when no throw is issued, but the cancel path does not release it.
            GroundTarget target = ground.CreateDummyTarget( ground.HitPoint );
            ProceedThrow(target, () => { ground.ReleaseTarget( target ); } );
        }
        StopAction();
    }

    public override void Select( TransportController transport ) {
        if ( Actor != null && ThrowableItem != null ) {
            ProceedThrow( transport.Model );
        }
        StopAction();
    }

    private void ProceedThrow(IAttackable target, Action onCompleteAction = null) {
        // A throw is issued only when the actor is on a carriage (ParentId above -1) and the
        // target lies in the sector of the actor's carriage cell. Otherwise only the completion
        // action runs.
        var applyForce = false;
        if (Actor.Model.ParentId > -1)
        {
            var carriage = Singleton<CarriageManager>.instance.GetById(Actor.Model.ParentId);
            var cell = carriage.GetCellForPos(Actor.Model.Position);
            applyForce = cell != null && cell.IsInSector(target.Position, false);
        }

        if (applyForce)
        {
            // The item is copied to a local so both callbacks act on this item even if Prepare is
            // called again. It stays locked while the planner runs and is unlocked on completion
            // or cancellation.
            var throwable = ThrowableItem;
            throwable.Lock(true);
            Planner.instance.Throw(
                character: Actor.Model,
                throwable: throwable,
                target: target,
                onComplete: (onComplete) =>
                {
                    // On completion the thrown item is removed from its holder and from the item
                    // manager, and the action panel is rebuilt to drop it.
                    throwable.Holder.RemoveItem(throwable);
                    throwable.Lock(false);
                    if (Game.itemManager != null)
                    {
                        Game.itemManager.Remove(throwable);
                    }
                    if (UIManager.IsAlive)
                    {
                        UIManager.instance.ActionPanelView.ForceRebuild();
                    }
                    onCompleteAction?.Invoke();
                },
                onCancel: (onComplete) =>
                {
                    throwable.Lock(false);
                }
            );
        }
        else
        {
            onCompleteAction?.Invoke();
        }
    }
    protected void StopAction()
    {
        if ( Actor != null && Actor.Model != null )
        {
            Actor.Model.ResetThrow();
        }
        UIManager.instance.ActionPanelView.SetActionCommand( Actor, null );
        TargetingHelper.Instance.SetData(null);
        SelectionVisitorHolder.ResetToDefault();
        ActionVisitorHolder.ResetToDefault();
    }
}
