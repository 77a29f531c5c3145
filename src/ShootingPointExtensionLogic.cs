/// <summary>
/// Logic extension for a shooting point. When the owning point initialises it, it marks itself
/// operable, sets the point's Kind to ShootingPoint and makes the point destructible. The other
/// hooks have empty bodies, so update, destroy, slot and movement events change nothing here.
/// </summary>
public class ShootingPointExtensionLogic : TacticalPointBaseLogicExtension
{
    public ShootingPointExtensionLogic(ShootingPointExtensionContext context)
    {

    }

    public override void UpdateLogic(float dt, TacticalPoint owner)
    {
        
    }

    public override void InitLogicWithTacticalPoint(TacticalPoint owner)
    {
        IsOperable = true;
        owner.Kind = ETacticalPointKind.ShootingPoint;
        owner.Destructible = true;
    }

    public override void OnDestroy(TacticalPoint owner)
    {

    }

    public override void OnEnterSlot(TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
    {

    }

    public override void OnLeaveSlot(TacticalPointSlot slot, IAttachable attachable, TacticalPoint owner)
    {

    }

    public override void OnPositionChange(UnityEngine.Vector3 position, TacticalPoint owner)
    {
    }

    public override void OnDirectionChange(UnityEngine.Vector3 direction, TacticalPoint owner)
    {
    }

    public override bool IsOperable
    {
        get;
        protected set;
    }
}
