/*
 * Contract for per-point behaviour plugged into TacticalPoint. The point calls
 * InitLogicWithTacticalPoint once its geometry is built, UpdateLogic each tick while it is active,
 * the slot and movement hooks as they happen, and OnDestroy after its slots are torn down.
 */
using UnityEngine;

public abstract class TacticalPointBaseLogicExtension
{
    public abstract void UpdateLogic(float dt, TacticalPoint owner);
    public abstract void InitLogicWithTacticalPoint(TacticalPoint owner);
    public abstract void OnDestroy(TacticalPoint owner);
    public abstract void OnEnterSlot(TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner);
    public abstract void OnLeaveSlot(TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner);
    public abstract void OnPositionChange(Vector3 position, TacticalPoint owner);
    public abstract void OnDirectionChange(Vector3 direction, TacticalPoint owner);
    public abstract bool IsOperable { get; protected set; }
}
