/*
 * Slot kinds as bit flags: PrimaryOrSecondary is 1|2 = 3 and Any is 1|2|4 = 7; Free, OnWall and
 * Visiting alias Primary, Secondary and PrimaryOrSecondary.
 */
using System;

[Flags]
public enum ETacticalPointSlotKind
{
    Primary = 1,
    Secondary = 2,
    Fix = 4,
    PrimaryOrSecondary = 3,
    Any = 7,
    Free = Primary,
    OnWall = Secondary,
    Visiting = PrimaryOrSecondary,
}
