/*
 * Instantiates the level's main prefab when the scene wakes up and destroys it with this object.
 * In debug mode it uses the prefab set in the inspector and can force difficulty and landscape.
 * Otherwise it loads from Resources the prefab named by the startup URI in LevelStartupDataHolder.
 */
using UnityEngine;

public class LevelInitialLoader : MonoBehaviour 
{
    #region Fields

    public bool IsDebug;
    public GameObject LevelPrefabToLoad;
    public string LastLoadedLevelURI;
    public bool UseDifficulty;
    public int difficulty;
    public bool UseLandscapeKind;
    public ENpcAreaLandscape landscape;
    private GameObject _mainObject;

    #endregion

    #region Unity

    private void Awake()
    {
        // The debug landscape applies only when debug mode and the landscape override are both on;
        // otherwise the loaders use the real area.
        DebugBattleSceneData.IsDebug = IsDebug && UseLandscapeKind;
        
        if (IsDebug && LevelPrefabToLoad != null)
        {
            if (UseDifficulty)
                GameLevel.SetDebugLevel(difficulty);

            if (UseLandscapeKind)
                DebugBattleSceneData.AreaLandscape = landscape;

            _mainObject = Instantiate(LevelPrefabToLoad);
        }
        else
        {
            // Reached when debug mode is off or no debug prefab is set; an empty URI or a missing
            // resource leaves the level without a main object.
            var levelUri = Singleton<LevelStartupDataHolder>.instance.StartUpDataURI;
            if (!string.IsNullOrEmpty(levelUri))
            {
                LastLoadedLevelURI = levelUri;
                var go = Resources.Load<GameObject>(levelUri);
                if (go != null)
                {
                    _mainObject = Instantiate(go);
                    _mainObject.name = go.name;
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (_mainObject != null)
        {
            // DestroyImmediate is used in the editor and Destroy in a player build.
            if (Application.isEditor)
                DestroyImmediate(_mainObject);
            else
                Destroy(_mainObject);
        }
    }

    #endregion
}
