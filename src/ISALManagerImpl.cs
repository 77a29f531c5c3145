/*
 * Stats and achievements backend: SetCallbacks registers three handlers, and Store, Request and
 * Reset return bool results.
 */
using System;
public interface ISALManagerImpl
{
    void SetCallbacks(Action onStatsReceived, Action onStatsStored, Action<string, uint, uint> onAchievmentsStored);

    //StatsAndAchievements
    bool Store();
    bool Request();
    /// <summary>
    /// Achievements are reset too unless false is passed.
    /// </summary>
    bool Reset(bool includingAchievments = true);
}
