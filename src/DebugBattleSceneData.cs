/*
 * Static debug switches set by LevelInitialLoader and read by LevelComponentLoader.
 */
using UnityEngine;
using JetBrains.Annotations;

public static class DebugBattleSceneData
{
    #region Fields

    public static bool IsDebug { get; set; }
    public static ENpcAreaLandscape AreaLandscape { get; set; }

    #endregion
}
