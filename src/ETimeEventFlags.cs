/*
 * Bit flags for timed game events, so several can be set in one value; None is 0, and
 * GameOverEvent (256) is declared after None but still takes its own bit.
 */
using System;

[Flags]
public enum ETimeEventFlags
{
    EveryHour = 1,
    Every8Hours = 2,
    DayNightStarted = 4,
    EveryDay = 8,
    HealingOrRepairComplete = 16,
    QuestChanged = 32,
    EventStarted = 64,
    OfficeOpenedOrClosed = 128,
    None = 0,
    GameOverEvent = 256,
}
