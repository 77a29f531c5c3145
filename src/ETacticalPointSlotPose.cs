/// <summary>
/// Slot poses as powers of two, with All = 15 covering None, Stand, Sit and Lie (1+2+4+8).
/// </summary>
public enum ETacticalPointSlotPose
{
    None = 1,
    Stand = 2,
    Sit = 4,
    Lie = 8,
    All = 15,
}
