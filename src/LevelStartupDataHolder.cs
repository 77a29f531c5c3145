/*
 * Singleton holding the Resources path of the level to start, which LevelInitialLoader and
 * ActionSceneController read on scene start. The path is reset to a sample level on init, cleared
 * on destroy, and written to and read from save data.
 */
using UnityEngine;

using JetBrains.Annotations;

/// <summary>
/// Holds startup data containing the Uri of the starting level, (e.g. for loading a level scene from a save file etc.)
/// </summary>
public class LevelStartupDataHolder : Singleton<LevelStartupDataHolder>
{
    #region Constants

    /// <summary>
    /// Used both on singleton init and in fresh save data.
    /// </summary>
    private const string DefaultLevelData = @"Database/System/Levels/SceneControllers/SampleSceneController";

    #endregion

    #region Data

    [System.Serializable]
    public class Data
    {
        public string startUpDataURI;
    }

    #endregion

    #region State

    public string StartUpDataURI { get; set; }

    protected override void InnerInit()
    {
        StartUpDataURI = DefaultLevelData;
    }

    /// <summary>
    /// Reads the player's level, so Game.player must exist when it is read.
    /// </summary>
    public int Difficulty
    {
        get { return Game.player.Level; }
    }

    protected override void DestroyInstance()
    {
        StartUpDataURI = null;
    }

    protected override void RegisterInLifeTimeManager()
    {
    }

    public static Data GetInitData()
    {
        return new Data { startUpDataURI = DefaultLevelData };
    }

    public Data GetSaveData()
    {
        return new Data { startUpDataURI = this.StartUpDataURI };
    }

    /// <summary>
    /// A save with no level startup data leaves the current URI unchanged.
    /// </summary>
    public void Load(SaveGameData saveData)
    {
        Data data = saveData.levelStartupData;
        if (data == null) return;
        this.StartUpDataURI = data.startUpDataURI;
    }

    #endregion
}
/// <summary>
/// Marks a level prefab as belonging to one landscape; LevelComponentLoader skips it when area
/// checking is on and the landscape differs.
/// </summary>
public class ObjectArealFlag : MonoBehaviour
{
    public ENpcAreaLandscape landscapeType;

}
