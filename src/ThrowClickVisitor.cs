/*
 * Throws a prepared item. Prepare stores the IThrowable, and a click on the ground, a tactical
 * point or an enemy person passes a target to ProceedThrow; StopAction then ends the mode in every
 * case. A throw is ordered only when the actor stands in a carriage cell whose sector covers the
 * target. On completion the item is removed from its holder and from the item manager, and the
 * action panel is rebuilt.
 */
using System;

public class ThrowClickVisitor : BaseClickVisitor
{
    public IThrowable ThrowableItem { get; private set; }

    public void Prepare(IThrowable throwable)
    {
        ThrowableItem = throwable;
    }

    public override void Visit(Ground ground)
    {
        // The dummy ground target is released through the callback, after a completed throw or at
        // once when it lies outside the sector.
        if (Actor != null && ThrowableItem != null)
        {
            var target = ground.CreateDummyTarget(ground.HitPoint);
            ProceedThrow(target, () => ground.ReleaseTarget(target));
        }
        StopAction();
    }

    public override void Visit(TacticalPointController tacticalPoint)
    {
        if (Actor != null && ThrowableItem != null)
        {
            ProceedThrow(tacticalPoint.Model);
        }
        StopAction();
    }

    public override void Visit(PersonController person)
    {
        if (Actor != null && ThrowableItem != null && person.Model.IsEnemy)
        {
            ProceedThrow(person.Model);
        }
        StopAction();
    }

    /// <summary>
    /// ParentId above -1 means the actor is in a carriage. An actor outside any carriage, or on no
    /// cell, counts as out of sector, and only onCompleteAction runs.
    /// </summary>
    private void ProceedThrow(IAttackable target, System.Action onCompleteAction = null)
    {
        bool isInSector = false;
        if (Actor.Model.ParentId > -1)
        {
            var parentCarriage = CarriageManager.instance.GetById(Actor.Model.ParentId);
            var parentCell = parentCarriage.GetCellForPos(Actor.Model.Position);
            isInSector = parentCell != null && parentCell.IsInSector(target.Position);
        }
        if (isInSector)
        {
            Singleton<GOAP.Planner>.instance.Throw(Actor.Model, ThrowableItem, target,
        onComplete: _ =>
        {
            // RemoveItem with -1 runs only while the actor still has a model. The item manager
            // removal and the panel rebuild are each skipped when their owner is gone.
            if (Actor != null && Actor.Model != null)
            {
                ThrowableItem.Holder.RemoveItem(ThrowableItem, -1);
            }
            if (Game.itemManager != null)
            {
                Game.itemManager.Remove(ThrowableItem);
            }
            if (UIManager.IsAlive)
            {
                UIManager.instance.ActionPanelView.ForceRebuild();
            }
            if (onCompleteAction != null)
            {
                onCompleteAction();
            }
        });
        }
        else
        {
            if (onCompleteAction != null)
            {
                onCompleteAction();
            }
        }
    }

    /// <summary>
    /// Resets the throw state through the _actor field, hides the panel and clears the targeting
    /// data before the base StopAction runs.
    /// </summary>
    protected override void StopAction()
    {
        if (_actor != null && _actor.Model != null)
        {
            _actor.Model.ResetThrow();
        }
        if (UIManager.IsAlive)
        {
            UIManager.instance.ActionPanelView.Hide();
        }
        TargetingHelper.Instance.SetData(null);
        base.StopAction();
    }
}
