/// <summary>
/// Serializable heal-zone modifier holding a repair-kit amount factor. It is 1 by default, taken
/// from a HealZone's RelativeRepairKitHp, or copied from another context.
/// </summary>
[System.Serializable]
public class HealZoneModifiersContext : BaseModifiersContext {
    public float relativeRepairKitAmount = 1f;

    public HealZoneModifiersContext() { }

    public HealZoneModifiersContext( HealZone healZone ) {
        relativeRepairKitAmount = healZone.RelativeRepairKitHp;
    }

    public HealZoneModifiersContext( HealZoneModifiersContext reference ) {
        relativeRepairKitAmount = reference.relativeRepairKitAmount;
    }
}
