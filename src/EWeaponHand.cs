/// <summary>
/// Right and left hands with NumberOf as their count (2); RightHand and LeftHand alias Right and
/// Left, sharing 0 and 1.
/// </summary>
public enum EWeaponHand
{
    Right,
    Left,
    NumberOf,
    RightHand = Right,
    LeftHand = Left,
}
